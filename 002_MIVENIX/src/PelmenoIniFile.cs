/*
 * Finds the application's ini file and writes single values into it.
 */
using QUAMERA;
using System.IO;
using Microsoft.Win32;

namespace MIVENIX
{
    class PelmenoIniFile
    {
        public static string getFileName()
        {
            string iniFile = "";
            iniFile = QUAMERAFileNameFunctions.AddToApplicationPath("PelmenoCSv2.ini");
            // Lookup order: next to the application, then the folder named by InstallPath under a
            // current-user registry key, then a fixed path. A missing key makes OpenSubKey return
            // null; the resulting exception is caught and the fixed path is used. The fixed path
            // is returned even if that file does not exist.
            if (!System.IO.File.Exists(iniFile))
            {
                // Recherche dans le regidtre
                try
                {
                    string keyname = "Software\\PelmenoCSv2";
                    RegistryKey key = Registry.CurrentUser.OpenSubKey(keyname, true);

                    iniFile = (string)key.GetValue("InstallPath") + @"\PelmenoCSv2.ini";
                    key.Close();
                    if (!System.IO.File.Exists(iniFile))
                    {
                        iniFile = @"C:\PelmenoCSv2\PelmenoCSv2.ini";
                    }

                }
                catch 
                {
                    iniFile = @"C:\PelmenoCSv2\PelmenoCSv2.ini";
                }
            }

            return iniFile;
        }

        public static void saveValue(string section, string key, string value)
        {
            IniFile ini = new IniFile(getFileName());
            // A value is written and saved only when its section already exists; otherwise nothing
            // is done.
            if (ini.SectionExists(section))
            {
                ini.SetValue(section, key, value);
                ini.Save();
            }
        }
    }
}
