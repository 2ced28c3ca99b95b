/*
 * Asks the user for one value in a small modal, topmost dialog with a label, a text box and
 * OK/Cancel buttons. Every public helper goes through ask, which shows the form and copies the
 * text back only when OK closes it. The helpers then compare the text with a password, parse it as
 * an integer or return it as text, and keep the caller's value or a default on cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QUAMERA
{
    /// <summary>Petites fenêtres modales de saisie d'une valeur (texte, entier, mot de passe).</summary>
    public class GetValueForm : Form
    {
        private readonly TextBox _textBox = new TextBox();

        private GetValueForm(string titre, string prompt, string valeur, bool motDePasse)
        {
            Text = titre;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            TopMost = true;
            ClientSize = new Size(360, 110);

            Label label = new Label { Text = prompt, Location = new Point(10, 10), Size = new Size(340, 20) };
            _textBox.Location = new Point(10, 35);
            _textBox.Size = new Size(340, 20);
            _textBox.Text = valeur;
            // When motDePasse is true, typed characters are masked with the system password
            // character, as checkPass asks.
            _textBox.UseSystemPasswordChar = motDePasse;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(190, 72), Size = new Size(75, 25) };
            Button annuler = new Button { Text = "Annuler", DialogResult = DialogResult.Cancel, Location = new Point(275, 72), Size = new Size(75, 25) };
            Controls.AddRange(new Control[] { label, _textBox, ok, annuler });
            // Enter presses OK and Escape presses Annuler, so the keyboard alone can close the
            // dialog with OK or Cancel.
            AcceptButton = ok;
            CancelButton = annuler;
        }

        /// <summary>Demande une valeur ; false si l'utilisateur annule.</summary>
        private static bool ask(string titre, string prompt, ref string valeur, bool motDePasse)
        {
            using (GetValueForm f = new GetValueForm(titre, prompt, valeur, motDePasse))
            {
                // Any close other than OK, including the title-bar close button, leaves valeur as
                // the caller passed it.
                if (f.ShowDialog() != DialogResult.OK) return false;
                valeur = f._textBox.Text;
                return true;
            }
        }

        /// <summary>Demande le mot de passe et le compare à pass.</summary>
        public static bool checkPass(string pass)
        {
            return checkPass(pass, "Mot de passe");
        }

        public static bool checkPass(string pass, string titre)
        {
            string saisie = "";
            // The field starts empty so no password is shown; && skips the comparison on cancel,
            // which returns false.
            return ask(titre, "Mot de passe :", ref saisie, true) && saisie == pass;
        }

        /// <summary>Saisie d'un entier ; false si annulé ou si ce n'est pas un entier (valeur inchangée).</summary>
        public static bool getInt(ref int valeur, string prompt)
        {
            string s = valeur.ToString();
            int v;
            // The input is trimmed before parsing: " 42 " gives 42, while "4x" or a cancel return
            // false and leave valeur unchanged.
            if (!ask(Application.ProductName, prompt, ref s, false) || !int.TryParse(s.Trim(), out v)) return false;
            valeur = v;
            return true;
        }

        /// <summary>Saisie d'un entier ; defaut si annulé.</summary>
        public static int getInt(int defaut, string prompt)
        {
            int v = defaut;
            // The result is ignored because v keeps defaut when getInt fails, so a non-integer
            // entry also yields defaut.
            getInt(ref v, prompt);
            return v;
        }

        public static bool getString(ref string valeur)
        {
            return getString(ref valeur, "Valeur :");
        }

        public static bool getString(ref string valeur, string prompt)
        {
            return ask(Application.ProductName, prompt, ref valeur, false);
        }

        /// <summary>Saisie d'un texte ; "" si annulé.</summary>
        public static string get_String(string prompt)
        {
            string s = "";
            ask(Application.ProductName, prompt, ref s, false);
            return s;
        }
    }
}
