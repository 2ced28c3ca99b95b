using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace QUAMERA
{
    public static class QUAMERAFunctions
    {
        public static string IfThen(bool condition, string siVrai, string siFaux)
        {
            return condition ? siVrai : siFaux;
        }
    }

    public static class QUAMERAConvert
    {
        public static int boolToInt(bool b)
        {
            return b ? 1 : 0;
        }

        /// <summary>Montant avec deux décimales et un point (ex : 12.50).</summary>
        public static string currencyToString(decimal d)
        {
            return d.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>Montant écrit avec un point ou une virgule ; vide donne 0.</summary>
        public static decimal stringToDecimal(string s)
        {
            if (string.IsNullOrEmpty(s)) return 0;
            return decimal.Parse(s.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Booléen à trois états : pas encore lu en base, vrai, faux.</summary>
    public enum QUAMERABool
    {
        InBase = 0, none = InBase,
        True = 1, TRUE = True, yes = True,
        False = 2, FALSE = False, no = False
    }

    public static class QUAMERABoolConvert
    {
        public static QUAMERABool fromBool(bool b)
        {
            return b ? QUAMERABool.True : QUAMERABool.False;
        }
    }

    public static class QUAMERACompare
    {
        /// <summary>Vrai si la valeur est dans la liste.</summary>
        public static bool In(int val, int[] liste)
        {
            if (liste == null) return false;
            return Array.IndexOf(liste, val) >= 0;
        }

        /// <summary>Vrai si la valeur (entière, ex : colonne d'un DataRow) est dans la liste ; DBNull n'y est jamais.</summary>
        public static bool In(object val, params int[] liste)
        {
            if (val == null || val == DBNull.Value) return false;
            return In(Convert.ToInt32(val), liste);
        }
    }

    public static class QUAMERACurrency
    {
        /// <summary>Arrondi au centime (0,005 vers le haut).</summary>
        public static decimal RoundCentime(decimal d)
        {
            return Math.Round(d, 2, MidpointRounding.AwayFromZero);
        }
    }

    public static class QUAMERAString
    {
        /// <summary>Comme Substring, sans erreur pour null ou une chaîne trop courte.</summary>
        public static string SubString(string s, int debut, int longueur)
        {
            if (s == null || debut >= s.Length) return "";
            if (debut + longueur > s.Length) longueur = s.Length - debut;
            return s.Substring(debut, longueur);
        }
    }

    public static class QUAMERAFileNameFunctions
    {
        /// <summary>Chemin du fichier dans le dossier de l'application.</summary>
        public static string AddToApplicationPath(string fichier)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fichier);
        }

        /// <summary>Nom du programme avec son extension (ex : OCSSynchro.exe).</summary>
        public static string GetApplicationName()
        {
            Assembly a = Assembly.GetEntryAssembly();
            if (a != null) return Path.GetFileName(a.Location);
            return AppDomain.CurrentDomain.FriendlyName;
        }

        public static string GetApplicationNameNoExt()
        {
            return Path.GetFileNameWithoutExtension(GetApplicationName());
        }

        public static string Concat(string dossier, string fichier)
        {
            return Path.Combine(dossier, fichier);
        }

        public static string GetDirectory(string chemin)
        {
            return Path.GetDirectoryName(chemin);
        }
    }

    /// <summary>Objet écrit et relu en binaire, avec un numéro de version du format.</summary>
    public interface SerializableQUAMERA
    {
        int getVersionSerialisation();
        void setVersionSerialisation(int value);
        void Serialize(Stream stream);
        void Deserialize(Stream stream);
    }

    /// <summary>Avancement d'un traitement long.</summary>
    public delegate void ProgressDelegate(int position, int total);

    /// <summary>Requêtes de lecture d'une base.</summary>
    public interface DMISQLInterface
    {
        DataTable Select(string sql);
        int SelectInt(string sql);
        string SelectString(string sql);
    }
}
