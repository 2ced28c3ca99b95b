/*
 * Registers, checks and removes a per-user Run entry that launches the running program at logon.
 * All three methods name the value after the entry (or executing) assembly's file name without
 * extension, so registering twice overwrites the one value instead of adding a second.
 */
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace QUAMERA
{
    /// <summary>
    /// Lancement du programme au démarrage de Windows : entrée NOM_DU_PROGRAMME de
    /// HKCU\Software\Microsoft\Windows\CurrentVersion\Run. Les erreurs remontent à l'appelant.
    /// </summary>
    public static class QUAMERARegistryStartOnWindows
    {
        const string RUN_KEY = @"Software\Microsoft\Windows\CurrentVersion\Run";

        static Assembly application
        {
            get { return Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly(); }
        }

        static string applicationName
        {
            get { return Path.GetFileNameWithoutExtension(application.Location); }
        }

        public static void StartOnWindowsStart()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RUN_KEY))
            {
                // The path is quoted so that a location containing spaces is read as a single
                // command.
                key.SetValue(applicationName, "\"" + application.Location + "\"");
            }
        }

        public static bool IsStartedOnWindowsStart()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RUN_KEY))
            {
                return key != null && key.GetValue(applicationName) != null;
            }
        }

        public static void DeleteStartOnWindowsStart()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RUN_KEY))
            {
                // Passing false makes removing an absent value do nothing instead of throwing.
                key.DeleteValue(applicationName, false);
            }
        }
    }
}
