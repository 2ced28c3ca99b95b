/*
 * Lets the user edit the object returned by ConfigSynchro.config in a PropertyGrid, which changes
 * its properties in place. Saving writes it with saveToXMLFile and closes with OK; any other close
 * calls createSingleton(true) in OnFormClosed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OCSSynchro
{
    /// <summary>
    /// Modification de la configuration (ConfigSynchro.config) et enregistrement dans config.xml.
    /// DialogResult.OK quand la configuration est enregistrée ; Annuler recharge le fichier.
    /// </summary>
    public class ConfigSynchroForm : Form
    {
        PropertyGrid propertyGrid;
        Button buttonSave;
        Button buttonCancel;

        public ConfigSynchroForm()
        {
            Text = "Configuration OCSSynchro";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(520, 560);
            propertyGrid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = ConfigSynchro.config, ToolbarVisible = false };
            Panel panel = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            buttonSave = new Button { Text = "Enregistrer", Bounds = new Rectangle(300, 8, 100, 26) };
            buttonCancel = new Button { Text = "Annuler", Bounds = new Rectangle(410, 8, 100, 26), DialogResult = DialogResult.Cancel };
            buttonSave.Click += buttonSave_Click;
            panel.Controls.Add(buttonSave);
            panel.Controls.Add(buttonCancel);
            // The grid is added before the bottom panel because docking runs in reverse z-order:
            // the panel takes its 40 pixels first and the grid fills the rest.
            Controls.Add(propertyGrid);
            Controls.Add(panel);
            // Enter saves; Escape closes through buttonCancel with DialogResult.Cancel, which
            // OnFormClosed handles like a title-bar close.
            AcceptButton = buttonSave;
            CancelButton = buttonCancel;
        }

        void buttonSave_Click(object sender, EventArgs e)
        {
            try
            {
                ConfigSynchro.config.saveToXMLFile();
                // Reached only when saveToXMLFile did not throw; this closes the modal form.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                // DialogResult is left unchanged, so the form stays open with the edits for a
                // retry or a cancel.
                MessageBox.Show("Erreur à l'enregistrement de la configuration : " + ex.Message);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // les modifications non enregistrées sont abandonnées
            if (DialogResult != DialogResult.OK) ConfigSynchro.createSingleton(true);
            base.OnFormClosed(e);
        }
    }
}
