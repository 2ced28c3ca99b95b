// DataConnectionMIVENIX et DataConnectedMIVENIX sont les mêmes classes que DataConnectionOCS et DataConnectedOCS :
// le code passe les unes là où les autres sont déclarées.
global using DataConnectionMIVENIX = MIVENIX.DataConnectionOCS;
global using DataConnectedMIVENIX = MIVENIX.DataConnectedOCS;
