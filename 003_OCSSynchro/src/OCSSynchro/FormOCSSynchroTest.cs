/*
 * A small window with one button that calls SynchroDataLoader.checkConnection and shows the
 * outcome in a label below it. The same text is also written to the QUAMERAConsole log.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using QUAMERA;

namespace OCSSynchro
{
    /// <summary>Petite fenêtre de test : connexion à la base de données.</summary>
    public class FormOCSSynchroTest : Form
    {
        Button buttonTestBase;
        Label labelResult;

        public FormOCSSynchroTest()
        {
            Text = "Test OCSSynchro";
            ClientSize = new Size(420, 90);
            buttonTestBase = new Button { Text = "Tester la connexion à la base", Bounds = new Rectangle(10, 10, 400, 30) };
            labelResult = new Label { Bounds = new Rectangle(10, 50, 400, 30) };
            buttonTestBase.Click += buttonTestBase_Click;
            Controls.Add(buttonTestBase);
            Controls.Add(labelResult);
        }

        void buttonTestBase_Click(object sender, EventArgs e)
        {
            // The label is set first so that the log line reuses exactly the text shown to the
            // user.
            labelResult.Text = SynchroDataLoader.checkConnection() ? "Connexion à la base : OK" : "Connexion à la base impossible";
            QUAMERAConsole.WriteLine("Test fenêtre : " + labelResult.Text);
        }
    }
}
