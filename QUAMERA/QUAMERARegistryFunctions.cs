using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace QUAMERA
{
    /// <summary>
    /// Valeurs propres au programme dans la base de registre : HKCU\Software\NOM_DU_PROGRAMME
    /// (sous Mono, la base de registre est dans ~/.mono/registry).
    /// </summary>
    public static class QUAMERARegistryFunctions
    {
        static string applicationKey
        {
            get
            {
                Assembly a = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                return @"Software\" + Path.GetFileNameWithoutExtension(a.Location);
            }
        }

        /// <summary>Valeur lue (int pour une valeur enregistrée en int), null si absente.</summary>
        public static object loadValueFromHKCUApplication(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(applicationKey))
            {
                if (key == null) return null;
                return key.GetValue(name);
            }
        }

        /// <summary>Valeur lue en texte, valeurDefaut si absente.</summary>
        public static string loadValueFromHKCUApplication(string name, string valeurDefaut)
        {
            object o = loadValueFromHKCUApplication(name);
            if (o == null) return valeurDefaut;
            return o.ToString();
        }

        public static void saveValueToHKCUApplication(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(applicationKey))
            {
                key.SetValue(name, value);
            }
        }

        public static void saveValueToHKCUApplication(string name, int value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(applicationKey))
            {
                key.SetValue(name, value);
            }
        }
    }
}
