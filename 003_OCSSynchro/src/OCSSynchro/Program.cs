/*
 * Starts the program. It reads debug settings from the arguments, opens the log console and loads
 * the configuration, then applies the arguments, refuses a second instance and opens the main
 * form. The order matters, because the log level, the nostart flag and the single-instance test
 * all read ConfigSynchro.config, which exists only after createSingleton. Any exception that
 * escapes, including a failed configuration load, ends in a message box, and the program exits
 * without opening the form.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using QUAMERA;

namespace OCSSynchro
{
    /// <summary>
    /// Point d'entrée principal de l'application.
    /// </summary>
    static class Program
        {
            /// <summary>
            /// Point d'entrée principal de l'application.
            /// </summary>
            [STAThread]
            static void Main(string[] args)
            {
                try
                {
                    //configuration de QUAMERADebug à partir des arguments de la ligne de commande
                QUAMERADebug.setValuesFromArgs(args);

                //création de la console
                QUAMERAConsole.Create(ConfigSynchro.getLogFileName(), true, true, QUAMERAConsole.LogLevel.Info, 300, true);

                    QUAMERAConsole.WriteLine("======================================");
                    QUAMERAConsole.WriteLine("     Démarrage du serveur");
                    QUAMERAConsole.WriteLine("======================================");

                    //on lance le fichier de configuration
                try
                {
                    // Loading errors are logged, then shown by the last-resort handler below,
                    // which stops the start.
                    ConfigSynchro.createSingleton(true);

                }
                catch (Exception e)
                {
                    QUAMERAConsole.WriteLine("Erreur au chargement du fichier de configuration : " + e.Message);
                    throw;
                }

                QUAMERAConsole.logLevel = ConfigSynchro.config.loglevel;

                //traitement des arguments
                foreach (string a in args)
                    {
                        // Exact match ignoring case, unlike start_with_windows below, which is a
                        // substring test on the trimmed argument.
                        if (a.ToLower() == "nostart") ConfigSynchro.config.noStart = true;
                        
                    }

                var ia = new InstanceUnique("OCSSynchro");
                // In debug mode a second copy is allowed to run.
                if (!ConfigSynchro.config.debugMode && ia.IsRunning())
                    {
                        MessageBox.Show("Une application OCSSynchro (OCSSynchro.exe) est déjà lancée", "Erreur", MessageBoxButtons.OK,
                            MessageBoxIcon.Stop);
                        return;
                    }
                
                //lancement de la fenetre principale
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                bool startFormPrincipale = true;
                foreach (string a in args)
                {
                    // This argument only registers start with Windows and shows the outcome; the
                    // main form is skipped whether or not registration worked.
                    if (a.Trim().ToLower().Contains("start_with_windows"))
                    {

                        try
                        {
                            QUAMERARegistryStartOnWindows.StartOnWindowsStart();
                            MessageBox.Show("Le démarrage du programme OCSSynchro au lancement de windows est activé");
                            startFormPrincipale = false;

                        }
                        catch (Exception e)
                        {
                            MessageBox.Show("Impossible de modifier la valeur 'lancement au démarrage de Windows' : " +
                                            e.Message);
                            startFormPrincipale = false;

                        }


                    }
                }

                // Application.Run blocks until the main form closes.
                if (startFormPrincipale) Application.Run(new OCSSynchroForm());
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
    }
}
