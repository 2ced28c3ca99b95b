// Espaces de noms importés par le code existant sans qu'aucun de leurs types y soit utilisé :
// un espace de noms n'existe que s'il contient un type.
namespace QUAMERADataConnection
{
    internal static class EspaceQUAMERADataConnection { }
}

namespace QUAMERA.DMID
{
    internal static class EspaceDMID { }
}

namespace QUAMERA.QUAMERAResources.Resources_QUAMERA
{
    internal static class EspaceResources_QUAMERA { }
}

namespace DMIDB
{
    internal static class EspaceDMIDB { }
}

namespace OCSCommon.XML_Synchro
{
    internal static class EspaceXML_Synchro { }
}
