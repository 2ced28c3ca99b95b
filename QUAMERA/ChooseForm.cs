/*
 * Shows a fixed-size modal dialog with two full-width buttons, one per option, and turns the
 * pressed button into a number. choose builds and shows the form: the first button closes it with
 * Yes, giving 1, the second with No, giving 2, and any other close gives 0.
 */
using System.Drawing;
using System.Windows.Forms;

namespace QUAMERA
{
    /// <summary>Choix entre deux options, une par bouton.</summary>
    public class ChooseForm : Form
    {
        Button button1;
        Button button2;

        public ChooseForm(string option1, string option2)
        {
            Text = "Choisir";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(460, 110);
            // Each button's DialogResult closes the modal form with that value on click, so no
            // click handler is needed.
            button1 = new Button { Text = option1, DialogResult = DialogResult.Yes, Bounds = new Rectangle(10, 10, 440, 40) };
            button2 = new Button { Text = option2, DialogResult = DialogResult.No, Bounds = new Rectangle(10, 60, 440, 40) };
            Controls.Add(button1);
            Controls.Add(button2);
        }

        /// <summary>1 pour la première option, 2 pour la seconde, 0 si la fenêtre est fermée sans choix.</summary>
        public static int choose(string option1, string option2)
        {
            using (ChooseForm f = new ChooseForm(option1, option2))
            {
                switch (f.ShowDialog())
                {
                    case DialogResult.Yes: return 1;
                    case DialogResult.No: return 2;
                    default: return 0;
                }
            }
        }
    }
}
