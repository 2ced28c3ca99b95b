using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace QUAMERA
{
    /// <summary>
    /// Fenêtre qui affiche une page HTML (ex. le manuel d'aide du programme). Sous Mono, dont le WebBrowser n'a
    /// pas de moteur HTML, la fenêtre montre le texte de la page.
    /// </summary>
    public class FormWebBrowser : Form
    {
        public FormWebBrowser(string file, string title)
        {
            Text = title;
            ClientSize = new Size(800, 600);
            if (Type.GetType("Mono.Runtime") == null)
            {
                WebBrowser webBrowser = new WebBrowser { Dock = DockStyle.Fill };
                Controls.Add(webBrowser);
                webBrowser.Navigate(new Uri(file));
            }
            else
            {
                TextBox textBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Text = texte(File.ReadAllText(file)) };
                Controls.Add(textBox);
                Shown += delegate { textBox.Select(0, 0); };
            }
        }

        /// <summary>Texte d'une page HTML : sans l'en-tête ni les balises, un élément de liste par ligne.</summary>
        static string texte(string html)
        {
            html = Regex.Replace(html, "<head>.*?</head>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, "\\s+", " ");
            html = Regex.Replace(html, "\\s*<li>", "\r\n - ", RegexOptions.IgnoreCase);
            html = Regex.Replace(html, "</(h[1-6]|p|ul)>\\s*", "\r\n\r\n", RegexOptions.IgnoreCase);
            return WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]+>", "")).Trim();
        }

        /// <summary>Ouvre la page file (relative au dossier du programme) dans une fenêtre.</summary>
        public static void open(string file, string title)
        {
            if (!Path.IsPathRooted(file)) file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
            new FormWebBrowser(file, title).Show();
        }
    }
}
