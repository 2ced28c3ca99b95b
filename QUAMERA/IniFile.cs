using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace QUAMERA
{
    /// <summary>
    /// Fichier ini : [section] puis lignes clé=valeur ; les lignes commençant par ; ou # sont des commentaires.
    /// Sections et clés sans distinction de casse ; Save réécrit le fichier dans l'ordre lu.
    /// </summary>
    public class IniFile
    {
        private readonly string _fileName;
        // sections dans l'ordre du fichier ; chaque section garde ses lignes (clé=valeur ou commentaires)
        private readonly List<string> _sections = new List<string>();
        private readonly Dictionary<string, List<string>> _lignes = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public IniFile(string fileName)
        {
            _fileName = fileName;
            string section = "";
            _sections.Add(section);
            _lignes[section] = new List<string>();
            if (!File.Exists(fileName)) return;
            foreach (string l in File.ReadAllLines(fileName, Encoding.Default))
            {
                string t = l.Trim();
                if (t.StartsWith("[") && t.EndsWith("]"))
                {
                    section = t.Substring(1, t.Length - 2).Trim();
                    if (!_lignes.ContainsKey(section))
                    {
                        _sections.Add(section);
                        _lignes[section] = new List<string>();
                    }
                }
                else if (t != "")
                    _lignes[section].Add(l);
            }
        }

        public bool SectionExists(string section)
        {
            return section != "" && _lignes.ContainsKey(section);
        }

        private int indexOfKey(List<string> lignes, string key)
        {
            for (int i = 0; i < lignes.Count; i++)
            {
                string t = lignes[i].Trim();
                if (t.StartsWith(";") || t.StartsWith("#")) continue;
                int p = t.IndexOf('=');
                if (p > 0 && string.Equals(t.Substring(0, p).Trim(), key, StringComparison.OrdinalIgnoreCase)) return i;
            }
            return -1;
        }

        /// <summary>Valeur de la clé, ou defaut si la section ou la clé manque.</summary>
        public string GetValue(string section, string key, string defaut)
        {
            List<string> lignes;
            if (!_lignes.TryGetValue(section, out lignes)) return defaut;
            int i = indexOfKey(lignes, key);
            if (i < 0) return defaut;
            string l = lignes[i];
            return l.Substring(l.IndexOf('=') + 1).Trim();
        }

        /// <summary>Écrit la valeur (en mémoire : Save l'enregistre) ; crée la section ou la clé au besoin.</summary>
        public void SetValue(string section, string key, string value)
        {
            List<string> lignes;
            if (!_lignes.TryGetValue(section, out lignes))
            {
                lignes = new List<string>();
                _sections.Add(section);
                _lignes[section] = lignes;
            }
            int i = indexOfKey(lignes, key);
            if (i < 0) lignes.Add(key + "=" + value);
            else lignes[i] = key + "=" + value;
        }

        public void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string s in _sections)
            {
                if (s != "") sb.AppendLine("[" + s + "]");
                foreach (string l in _lignes[s]) sb.AppendLine(l);
                if (s != "" || _lignes[s].Count > 0) sb.AppendLine();
            }
            File.WriteAllText(_fileName, sb.ToString(), Encoding.Default);
        }
    }
}
