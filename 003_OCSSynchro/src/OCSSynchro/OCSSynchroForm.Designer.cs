using System;
using System.Windows.Forms;
namespace OCSSynchro
{
	partial class OCSSynchroForm
	{
		/// <summary>
		/// Variable nécessaire au concepteur.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Nettoyage des ressources utilisées.
		/// </summary>
		/// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Code généré par le Concepteur Windows Form

		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OCSSynchroForm));
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.StatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
			this.StatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
			this.StatusLabelIDEtab = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.checkBoxNoDisplayLog = new System.Windows.Forms.CheckBox();
			this.panelWarning = new System.Windows.Forms.Panel();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.labelWarning = new System.Windows.Forms.Label();
			this.buttonStartStop = new System.Windows.Forms.Button();
			this.buttonClear = new System.Windows.Forms.Button();
			this.buttonClose = new System.Windows.Forms.Button();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.configurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.lancerProcessOnWindowsStartMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.menu_openConfiguration = new System.Windows.Forms.ToolStripMenuItem();
			this.fermerMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.restartMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ouvrirLeFichierLogToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.ActionsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.sendElevesLogin = new System.Windows.Forms.ToolStripMenuItem();
			this.menusendElevesConnected = new System.Windows.Forms.ToolStripMenuItem();
			this.menuSendOneEleve = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.getEncaissements = new System.Windows.Forms.ToolStripMenuItem();
			this.getReservations = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.nouvellesConnectionsAuSiteWEBToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.envoyerLeFichierLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.menuSendLogins = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuCheckGeneralParams2 = new System.Windows.Forms.ToolStripMenuItem();
			this.menuSendPelmenogeneralParams = new System.Windows.Forms.ToolStripMenuItem();
			this.congésToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.pelmenoparamsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.résasJoursToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.récupérerDepuisSiteWEBToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
			this.toutLesParamètresToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripSeparator();
			this.vérifierLesChangementsDeLoginToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.debugMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.menuDisplayWebBrowser = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem10 = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuSessionDebug = new System.Windows.Forms.ToolStripMenuItem();
			this.menuMaintenanceSet = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.MenuSynchroStarted = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.menuControleur_stopreponseOK = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem9 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
			this.menuItemDisplaySolde = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem11 = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuCheckGeneralParams = new System.Windows.Forms.ToolStripMenuItem();
			this.menugetEtabInfos = new System.Windows.Forms.ToolStripMenuItem();
			this.menuSendPelmenoParams = new System.Windows.Forms.ToolStripMenuItem();
			this.menuSendErreurHttpTest = new System.Windows.Forms.ToolStripMenuItem();
			this.getNewEtabID = new System.Windows.Forms.ToolStripMenuItem();
			this.menu_test = new System.Windows.Forms.ToolStripMenuItem();
			this.testFenêtreToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.getEncaissementasynchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.newLoginAsynchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.sendEleveAsynchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.arreterControleurToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.stopReponseOKToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.startControleurToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.newConnectionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuTest_sendElevePassagesEncaissementsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.uploadFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.getACopyOfFileLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.sendLogFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.sendCongésToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.askIndividuChangeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem8 = new System.Windows.Forms.ToolStripMenuItem();
			this.sendTestToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.checkGeneralParamsAsynchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.setEtabIDTo1ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.sedElevesSynchwhereToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.enregistrerUneResaWEBToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripMenuItem();
			this.manuelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.niveauDeLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.allerAuSiteWebToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.debugToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.startXDebugToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.webBrowser = new System.Windows.Forms.WebBrowser();
			this.timerStart = new System.Windows.Forms.Timer(this.components);
			this.contextMenuStripIcon = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.menu_ouvrirInterface = new System.Windows.Forms.ToolStripMenuItem();
			this.menuStopServeur = new System.Windows.Forms.ToolStripMenuItem();
			this.restartPopupMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.timerChangeDay = new System.Windows.Forms.Timer(this.components);
			this.textBox = new System.Windows.Forms.TextBox();
			this.menuWithTempoAndSansRegime = new System.Windows.Forms.ToolStripMenuItem();
			this.statusStrip1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.panelWarning.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.menuStrip1.SuspendLayout();
			this.contextMenuStripIcon.SuspendLayout();
			this.SuspendLayout();
			// 
			// statusStrip1
			// 
			this.statusStrip1.AllowMerge = false;
			this.statusStrip1.BackColor = System.Drawing.Color.DarkGray;
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.StatusLabel1,
            this.StatusLabel2,
            this.StatusLabelIDEtab,
            this.toolStripStatusLabel1});
			this.statusStrip1.Location = new System.Drawing.Point(0, 508);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(771, 22);
			this.statusStrip1.TabIndex = 2;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// StatusLabel1
			// 
			this.StatusLabel1.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
			this.StatusLabel1.Name = "StatusLabel1";
			this.StatusLabel1.Size = new System.Drawing.Size(4, 17);
			// 
			// StatusLabel2
			// 
			this.StatusLabel2.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
			this.StatusLabel2.Name = "StatusLabel2";
			this.StatusLabel2.Size = new System.Drawing.Size(4, 17);
			// 
			// StatusLabelIDEtab
			// 
			this.StatusLabelIDEtab.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
			this.StatusLabelIDEtab.Name = "StatusLabelIDEtab";
			this.StatusLabelIDEtab.Size = new System.Drawing.Size(4, 17);
			// 
			// toolStripStatusLabel1
			// 
			this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 17);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.checkBoxNoDisplayLog);
			this.panel1.Controls.Add(this.panelWarning);
			this.panel1.Controls.Add(this.buttonStartStop);
			this.panel1.Controls.Add(this.buttonClear);
			this.panel1.Controls.Add(this.buttonClose);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 457);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(771, 51);
			this.panel1.TabIndex = 3;
			// 
			// checkBoxNoDisplayLog
			// 
			this.checkBoxNoDisplayLog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.checkBoxNoDisplayLog.AutoSize = true;
			this.checkBoxNoDisplayLog.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.checkBoxNoDisplayLog.Location = new System.Drawing.Point(441, 20);
			this.checkBoxNoDisplayLog.Name = "checkBoxNoDisplayLog";
			this.checkBoxNoDisplayLog.Size = new System.Drawing.Size(153, 20);
			this.checkBoxNoDisplayLog.TabIndex = 10;
			this.checkBoxNoDisplayLog.Text = "Ne pas afficher le log";
			this.checkBoxNoDisplayLog.UseVisualStyleBackColor = true;
			// 
			// panelWarning
			// 
			this.panelWarning.Controls.Add(this.pictureBox1);
			this.panelWarning.Controls.Add(this.labelWarning);
			this.panelWarning.Location = new System.Drawing.Point(63, 6);
			this.panelWarning.Name = "panelWarning";
			this.panelWarning.Size = new System.Drawing.Size(299, 40);
			this.panelWarning.TabIndex = 9;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = global::OCSSynchro.Properties.Resources.kitwarning;
			this.pictureBox1.Location = new System.Drawing.Point(3, 3);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(34, 39);
			this.pictureBox1.TabIndex = 7;
			this.pictureBox1.TabStop = false;
			// 
			// labelWarning
			// 
			this.labelWarning.AutoSize = true;
			this.labelWarning.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelWarning.ForeColor = System.Drawing.Color.Red;
			this.labelWarning.Location = new System.Drawing.Point(43, 12);
			this.labelWarning.Name = "labelWarning";
			this.labelWarning.Size = new System.Drawing.Size(252, 20);
			this.labelWarning.TabIndex = 8;
			this.labelWarning.Text = "La synchronisation est arrêtée";
			// 
			// buttonStartStop
			// 
			this.buttonStartStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonStartStop.BackColor = System.Drawing.Color.MediumSeaGreen;
			this.buttonStartStop.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.buttonStartStop.Location = new System.Drawing.Point(596, 18);
			this.buttonStartStop.Name = "buttonStartStop";
			this.buttonStartStop.Size = new System.Drawing.Size(91, 28);
			this.buttonStartStop.TabIndex = 6;
			this.buttonStartStop.Text = "Démarrer";
			this.buttonStartStop.UseVisualStyleBackColor = false;
			this.buttonStartStop.Click += new System.EventHandler(this.buttonStartStop_Click);
			// 
			// buttonClear
			// 
			this.buttonClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonClear.Location = new System.Drawing.Point(3, 3);
			this.buttonClear.Name = "buttonClear";
			this.buttonClear.Size = new System.Drawing.Size(54, 22);
			this.buttonClear.TabIndex = 5;
			this.buttonClear.Text = "Effacer";
			this.buttonClear.UseVisualStyleBackColor = true;
			this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonClose.Location = new System.Drawing.Point(693, 18);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(75, 28);
			this.buttonClose.TabIndex = 0;
			this.buttonClose.Text = "Fermer";
			this.buttonClose.UseVisualStyleBackColor = true;
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_click);
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.configurationToolStripMenuItem,
            this.ActionsMenuItem,
            this.debugMenuItem,
            this.toolStripMenuItem6,
            this.debugToolStripMenuItem});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size(771, 24);
			this.menuStrip1.TabIndex = 5;
			this.menuStrip1.Text = "menuStrip1";
			this.menuStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.menuStrip1_ItemClicked);
			// 
			// configurationToolStripMenuItem
			// 
			this.configurationToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lancerProcessOnWindowsStartMenuItem,
            this.menu_openConfiguration,
            this.fermerMenuItem,
            this.restartMenuItem,
            this.ouvrirLeFichierLogToolStripMenuItem1});
			this.configurationToolStripMenuItem.Name = "configurationToolStripMenuItem";
			this.configurationToolStripMenuItem.Size = new System.Drawing.Size(59, 20);
			this.configurationToolStripMenuItem.Text = "General";
			// 
			// lancerProcessOnWindowsStartMenuItem
			// 
			this.lancerProcessOnWindowsStartMenuItem.Name = "lancerProcessOnWindowsStartMenuItem";
			this.lancerProcessOnWindowsStartMenuItem.Size = new System.Drawing.Size(331, 22);
			this.lancerProcessOnWindowsStartMenuItem.Text = "Lancer le programme au démarrage de Windows";
			this.lancerProcessOnWindowsStartMenuItem.Click += new System.EventHandler(this.lancerProcessOnWindowsStartMenuItem_Click);
			// 
			// menu_openConfiguration
			// 
			this.menu_openConfiguration.Image = ((System.Drawing.Image)(resources.GetObject("menu_openConfiguration.Image")));
			this.menu_openConfiguration.Name = "menu_openConfiguration";
			this.menu_openConfiguration.Size = new System.Drawing.Size(331, 22);
			this.menu_openConfiguration.Text = "Configurer";
			this.menu_openConfiguration.Click += new System.EventHandler(this.configurationMenu_Click);
			// 
			// fermerMenuItem
			// 
			this.fermerMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("fermerMenuItem.Image")));
			this.fermerMenuItem.Name = "fermerMenuItem";
			this.fermerMenuItem.Size = new System.Drawing.Size(331, 22);
			this.fermerMenuItem.Text = "Fermer";
			this.fermerMenuItem.Click += new System.EventHandler(this.fermerMenuItem_Click);
			// 
			// restartMenuItem
			// 
			this.restartMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("restartMenuItem.Image")));
			this.restartMenuItem.Name = "restartMenuItem";
			this.restartMenuItem.Size = new System.Drawing.Size(331, 22);
			this.restartMenuItem.Tag = "1";
			this.restartMenuItem.Text = "Redémarrer";
			this.restartMenuItem.Click += new System.EventHandler(this.buttonClose_click);
			// 
			// ouvrirLeFichierLogToolStripMenuItem1
			// 
			this.ouvrirLeFichierLogToolStripMenuItem1.Name = "ouvrirLeFichierLogToolStripMenuItem1";
			this.ouvrirLeFichierLogToolStripMenuItem1.Size = new System.Drawing.Size(331, 22);
			this.ouvrirLeFichierLogToolStripMenuItem1.Text = "Ouvrir le fichier log";
			this.ouvrirLeFichierLogToolStripMenuItem1.Click += new System.EventHandler(this.ouvrirLeFichierLogToolStripMenuItem_Click);
			// 
			// ActionsMenuItem
			// 
			this.ActionsMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sendElevesLogin,
            this.menusendElevesConnected,
            this.menuWithTempoAndSansRegime,
            this.menuSendOneEleve,
            this.toolStripSeparator4,
            this.getEncaissements,
            this.getReservations,
            this.toolStripMenuItem4,
            this.toolStripSeparator5,
            this.nouvellesConnectionsAuSiteWEBToolStripMenuItem,
            this.envoyerLeFichierLogToolStripMenuItem,
            this.menuSendLogins,
            this.toolStripMenuItem5,
            this.toolStripMenuItem3,
            this.MenuCheckGeneralParams2,
            this.menuSendPelmenogeneralParams,
            this.toolStripMenuItem7,
            this.vérifierLesChangementsDeLoginToolStripMenuItem});
			this.ActionsMenuItem.Enabled = false;
			this.ActionsMenuItem.Name = "ActionsMenuItem";
			this.ActionsMenuItem.Size = new System.Drawing.Size(59, 20);
			this.ActionsMenuItem.Text = "Actions";
			// 
			// sendElevesLogin
			// 
			this.sendElevesLogin.Image = ((System.Drawing.Image)(resources.GetObject("sendElevesLogin.Image")));
			this.sendElevesLogin.Name = "sendElevesLogin";
			this.sendElevesLogin.Size = new System.Drawing.Size(459, 22);
			this.sendElevesLogin.Text = "Envoyer tous les individus qui ont un login";
			this.sendElevesLogin.Click += new System.EventHandler(this.sendEleveAsynch);
			// 
			// menusendElevesConnected
			// 
			this.menusendElevesConnected.Image = ((System.Drawing.Image)(resources.GetObject("menusendElevesConnected.Image")));
			this.menusendElevesConnected.Name = "menusendElevesConnected";
			this.menusendElevesConnected.Size = new System.Drawing.Size(459, 22);
			this.menusendElevesConnected.Text = "Envoyer tous les individus qui se sont déjà connectés ";
			this.menusendElevesConnected.Click += new System.EventHandler(this.menusendElevesConnected_Click);
			// 
			// menuSendOneEleve
			// 
			this.menuSendOneEleve.Image = ((System.Drawing.Image)(resources.GetObject("menuSendOneEleve.Image")));
			this.menuSendOneEleve.Name = "menuSendOneEleve";
			this.menuSendOneEleve.Size = new System.Drawing.Size(459, 22);
			this.menuSendOneEleve.Text = "Envoyer un individu - f6";
			this.menuSendOneEleve.Click += new System.EventHandler(this.menuSendOneEleve_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(456, 6);
			// 
			// getEncaissements
			// 
			this.getEncaissements.Image = ((System.Drawing.Image)(resources.GetObject("getEncaissements.Image")));
			this.getEncaissements.Name = "getEncaissements";
			this.getEncaissements.Size = new System.Drawing.Size(459, 22);
			this.getEncaissements.Text = "Récupérer les encaissements ";
			this.getEncaissements.Click += new System.EventHandler(this.getEncaissementasynch);
			// 
			// getReservations
			// 
			this.getReservations.Name = "getReservations";
			this.getReservations.Size = new System.Drawing.Size(459, 22);
			this.getReservations.Text = "Récupérer les réservations ";
			this.getReservations.Click += new System.EventHandler(this.getReservationsasynch);
			// 
			// toolStripMenuItem4
			// 
			this.toolStripMenuItem4.Name = "toolStripMenuItem4";
			this.toolStripMenuItem4.Size = new System.Drawing.Size(459, 22);
			this.toolStripMenuItem4.Text = "Récupérer les données (Encaissements et réservations) - f9";
			this.toolStripMenuItem4.Click += new System.EventHandler(this.toolStripMenuItem4_Click);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new System.Drawing.Size(456, 6);
			// 
			// nouvellesConnectionsAuSiteWEBToolStripMenuItem
			// 
			this.nouvellesConnectionsAuSiteWEBToolStripMenuItem.Name = "nouvellesConnectionsAuSiteWEBToolStripMenuItem";
			this.nouvellesConnectionsAuSiteWEBToolStripMenuItem.Size = new System.Drawing.Size(459, 22);
			this.nouvellesConnectionsAuSiteWEBToolStripMenuItem.Text = "Quelles sont les connections en cours au site WEB ?";
			this.nouvellesConnectionsAuSiteWEBToolStripMenuItem.Click += new System.EventHandler(this.nouvellesConnectionsAuSiteWEBToolStripMenuItem_Click);
			// 
			// envoyerLeFichierLogToolStripMenuItem
			// 
			this.envoyerLeFichierLogToolStripMenuItem.Name = "envoyerLeFichierLogToolStripMenuItem";
			this.envoyerLeFichierLogToolStripMenuItem.Size = new System.Drawing.Size(459, 22);
			this.envoyerLeFichierLogToolStripMenuItem.Text = "Envoyer le fichier log";
			this.envoyerLeFichierLogToolStripMenuItem.Click += new System.EventHandler(this.sendLogFileToolStripMenuItem_Click);
			// 
			// menuSendLogins
			// 
			this.menuSendLogins.Name = "menuSendLogins";
			this.menuSendLogins.Size = new System.Drawing.Size(459, 22);
			this.menuSendLogins.Text = "Envoyer tous les individus (logins et solde seul)";
			this.menuSendLogins.Click += new System.EventHandler(this.sendEleveAllLoginAsynch);
			// 
			// toolStripMenuItem5
			// 
			this.toolStripMenuItem5.Name = "toolStripMenuItem5";
			this.toolStripMenuItem5.Size = new System.Drawing.Size(456, 6);
			// 
			// toolStripMenuItem3
			// 
			this.toolStripMenuItem3.Name = "toolStripMenuItem3";
			this.toolStripMenuItem3.Size = new System.Drawing.Size(459, 22);
			this.toolStripMenuItem3.Text = "Paramètres généraux : recharger et envoyer tout";
			this.toolStripMenuItem3.Click += new System.EventHandler(this.toutLesParamètresToolStripMenuItem_Click);
			// 
			// MenuCheckGeneralParams2
			// 
			this.MenuCheckGeneralParams2.Name = "MenuCheckGeneralParams2";
			this.MenuCheckGeneralParams2.Size = new System.Drawing.Size(459, 22);
			this.MenuCheckGeneralParams2.Text = "Paramètres généraux : Vérifier le changement  (congés, résas jours, ect ...)";
			this.MenuCheckGeneralParams2.Click += new System.EventHandler(this.checkGeneralParams);
			// 
			// menuSendPelmenogeneralParams
			// 
			this.menuSendPelmenogeneralParams.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.congésToolStripMenuItem,
            this.pelmenoparamsToolStripMenuItem,
            this.résasJoursToolStripMenuItem,
            this.récupérerDepuisSiteWEBToolStripMenuItem,
            this.toolStripMenuItem2,
            this.toutLesParamètresToolStripMenuItem});
			this.menuSendPelmenogeneralParams.Name = "menuSendPelmenogeneralParams";
			this.menuSendPelmenogeneralParams.Size = new System.Drawing.Size(459, 22);
			this.menuSendPelmenogeneralParams.Text = "Paramètres généraux : Recharger - Envoyer";
			// 
			// congésToolStripMenuItem
			// 
			this.congésToolStripMenuItem.Name = "congésToolStripMenuItem";
			this.congésToolStripMenuItem.Size = new System.Drawing.Size(281, 22);
			this.congésToolStripMenuItem.Text = "Congés";
			this.congésToolStripMenuItem.Click += new System.EventHandler(this.sendCongésToolStripMenuItem_Click);
			// 
			// pelmenoparamsToolStripMenuItem
			// 
			this.pelmenoparamsToolStripMenuItem.Name = "pelmenoparamsToolStripMenuItem";
			this.pelmenoparamsToolStripMenuItem.Size = new System.Drawing.Size(281, 22);
			this.pelmenoparamsToolStripMenuItem.Text = "Pelmeno params";
			this.pelmenoparamsToolStripMenuItem.Click += new System.EventHandler(this.menuSendPelmenoParams_Click);
			// 
			// résasJoursToolStripMenuItem
			// 
			this.résasJoursToolStripMenuItem.Name = "résasJoursToolStripMenuItem";
			this.résasJoursToolStripMenuItem.Size = new System.Drawing.Size(281, 22);
			this.résasJoursToolStripMenuItem.Text = "résas jours";
			this.résasJoursToolStripMenuItem.Click += new System.EventHandler(this.envoyerLesjoursDeRésevationsToolStripMenuItem_Click);
			// 
			// récupérerDepuisSiteWEBToolStripMenuItem
			// 
			this.récupérerDepuisSiteWEBToolStripMenuItem.Name = "récupérerDepuisSiteWEBToolStripMenuItem";
			this.récupérerDepuisSiteWEBToolStripMenuItem.Size = new System.Drawing.Size(281, 22);
			this.récupérerDepuisSiteWEBToolStripMenuItem.Text = "Récupérer \"Etab infos\" depuis site WEB ";
			this.récupérerDepuisSiteWEBToolStripMenuItem.Click += new System.EventHandler(this.récupérerDepuisSiteWEBToolStripMenuItem_Click);
			// 
			// toolStripMenuItem2
			// 
			this.toolStripMenuItem2.Name = "toolStripMenuItem2";
			this.toolStripMenuItem2.Size = new System.Drawing.Size(278, 6);
			// 
			// toutLesParamètresToolStripMenuItem
			// 
			this.toutLesParamètresToolStripMenuItem.Name = "toutLesParamètresToolStripMenuItem";
			this.toutLesParamètresToolStripMenuItem.Size = new System.Drawing.Size(281, 22);
			this.toutLesParamètresToolStripMenuItem.Text = "Toutes les actions ci au dessus";
			this.toutLesParamètresToolStripMenuItem.Click += new System.EventHandler(this.toutLesParamètresToolStripMenuItem_Click);
			// 
			// toolStripMenuItem7
			// 
			this.toolStripMenuItem7.Name = "toolStripMenuItem7";
			this.toolStripMenuItem7.Size = new System.Drawing.Size(456, 6);
			// 
			// vérifierLesChangementsDeLoginToolStripMenuItem
			// 
			this.vérifierLesChangementsDeLoginToolStripMenuItem.Name = "vérifierLesChangementsDeLoginToolStripMenuItem";
			this.vérifierLesChangementsDeLoginToolStripMenuItem.Size = new System.Drawing.Size(459, 22);
			this.vérifierLesChangementsDeLoginToolStripMenuItem.Text = "Vérifier les changements de login";
			// 
			// debugMenuItem
			// 
			this.debugMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuDisplayWebBrowser,
            this.toolStripSeparator1,
            this.toolStripMenuItem10,
            this.MenuSessionDebug,
            this.menuMaintenanceSet,
            this.toolStripSeparator2,
            this.MenuSynchroStarted,
            this.toolStripSeparator3,
            this.menuControleur_stopreponseOK,
            this.toolStripMenuItem9,
            this.toolStripSeparator6,
            this.menuItemDisplaySolde,
            this.toolStripSeparator7,
            this.toolStripMenuItem11,
            this.MenuCheckGeneralParams,
            this.menugetEtabInfos,
            this.menuSendPelmenoParams,
            this.menuSendErreurHttpTest,
            this.getNewEtabID,
            this.menu_test,
            this.testFenêtreToolStripMenuItem,
            this.getEncaissementasynchToolStripMenuItem,
            this.newLoginAsynchToolStripMenuItem,
            this.sendEleveAsynchToolStripMenuItem,
            this.arreterControleurToolStripMenuItem,
            this.stopReponseOKToolStripMenuItem,
            this.startControleurToolStripMenuItem,
            this.newConnectionsToolStripMenuItem,
            this.MenuTest_sendElevePassagesEncaissementsToolStripMenuItem,
            this.uploadFileToolStripMenuItem,
            this.getACopyOfFileLogToolStripMenuItem,
            this.sendLogFileToolStripMenuItem,
            this.sendCongésToolStripMenuItem,
            this.askIndividuChangeToolStripMenuItem,
            this.toolStripMenuItem8,
            this.sendTestToolStripMenuItem,
            this.checkGeneralParamsAsynchToolStripMenuItem,
            this.setEtabIDTo1ToolStripMenuItem,
            this.sedElevesSynchwhereToolStripMenuItem,
            this.enregistrerUneResaWEBToolStripMenuItem});
			this.debugMenuItem.Name = "debugMenuItem";
			this.debugMenuItem.Size = new System.Drawing.Size(46, 20);
			this.debugMenuItem.Text = "Tests";
			// 
			// menuDisplayWebBrowser
			// 
			this.menuDisplayWebBrowser.Name = "menuDisplayWebBrowser";
			this.menuDisplayWebBrowser.Size = new System.Drawing.Size(459, 22);
			this.menuDisplayWebBrowser.Text = "Afficher / cacher cadre HTML";
			this.menuDisplayWebBrowser.Click += new System.EventHandler(this.toolStripMenuItem2_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(456, 6);
			// 
			// toolStripMenuItem10
			// 
			this.toolStripMenuItem10.BackColor = System.Drawing.SystemColors.InactiveCaption;
			this.toolStripMenuItem10.Name = "toolStripMenuItem10";
			this.toolStripMenuItem10.Size = new System.Drawing.Size(459, 22);
			this.toolStripMenuItem10.Text = "DEBUG - MAINTENANCE";
			// 
			// MenuSessionDebug
			// 
			this.MenuSessionDebug.Name = "MenuSessionDebug";
			this.MenuSessionDebug.Size = new System.Drawing.Size(459, 22);
			this.MenuSessionDebug.Text = "Passer session web en mode debug";
			this.MenuSessionDebug.Click += new System.EventHandler(this.toolStripMenuItem2_Click_1);
			// 
			// menuMaintenanceSet
			// 
			this.menuMaintenanceSet.Name = "menuMaintenanceSet";
			this.menuMaintenanceSet.Size = new System.Drawing.Size(459, 22);
			this.menuMaintenanceSet.Text = "Passer session WEB en mode maintenance";
			this.menuMaintenanceSet.Click += new System.EventHandler(this.menuMaintenanceSet_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.BackColor = System.Drawing.SystemColors.ActiveCaption;
			this.toolStripSeparator2.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(456, 6);
			// 
			// MenuSynchroStarted
			// 
			this.MenuSynchroStarted.Name = "MenuSynchroStarted";
			this.MenuSynchroStarted.Size = new System.Drawing.Size(459, 22);
			this.MenuSynchroStarted.Text = "SynchroDémarrée";
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(456, 6);
			// 
			// menuControleur_stopreponseOK
			// 
			this.menuControleur_stopreponseOK.Name = "menuControleur_stopreponseOK";
			this.menuControleur_stopreponseOK.Size = new System.Drawing.Size(459, 22);
			this.menuControleur_stopreponseOK.Text = "Controleur test : stop reponse OK";
			this.menuControleur_stopreponseOK.Click += new System.EventHandler(this.menuControleur_stopreponseOK_Click);
			// 
			// toolStripMenuItem9
			// 
			this.toolStripMenuItem9.Name = "toolStripMenuItem9";
			this.toolStripMenuItem9.Size = new System.Drawing.Size(459, 22);
			this.toolStripMenuItem9.Text = "Controleur :démarrer le controleur ";
			this.toolStripMenuItem9.Click += new System.EventHandler(this.toolStripMenuItem9_Click);
			// 
			// toolStripSeparator6
			// 
			this.toolStripSeparator6.Name = "toolStripSeparator6";
			this.toolStripSeparator6.Size = new System.Drawing.Size(456, 6);
			// 
			// menuItemDisplaySolde
			// 
			this.menuItemDisplaySolde.CheckOnClick = true;
			this.menuItemDisplaySolde.Name = "menuItemDisplaySolde";
			this.menuItemDisplaySolde.Size = new System.Drawing.Size(459, 22);
			this.menuItemDisplaySolde.Text = "Afficher le solde des élèves ";
			this.menuItemDisplaySolde.CheckedChanged += new System.EventHandler(this.menuItemDisplaySolde_CheckedChanged);
			// 
			// toolStripSeparator7
			// 
			this.toolStripSeparator7.Name = "toolStripSeparator7";
			this.toolStripSeparator7.Size = new System.Drawing.Size(456, 6);
			// 
			// toolStripMenuItem11
			// 
			this.toolStripMenuItem11.Name = "toolStripMenuItem11";
			this.toolStripMenuItem11.Size = new System.Drawing.Size(459, 22);
			this.toolStripMenuItem11.Text = "Send mail ";
			this.toolStripMenuItem11.Click += new System.EventHandler(this.toolStripMenuItem11_Click);
			// 
			// MenuCheckGeneralParams
			// 
			this.MenuCheckGeneralParams.Name = "MenuCheckGeneralParams";
			this.MenuCheckGeneralParams.Size = new System.Drawing.Size(459, 22);
			this.MenuCheckGeneralParams.Text = "Check generalParams asynch";
			this.MenuCheckGeneralParams.Click += new System.EventHandler(this.checkGeneralParams);
			// 
			// menugetEtabInfos
			// 
			this.menugetEtabInfos.Name = "menugetEtabInfos";
			this.menugetEtabInfos.Size = new System.Drawing.Size(459, 22);
			this.menugetEtabInfos.Text = "getEtab Infos";
			this.menugetEtabInfos.Click += new System.EventHandler(this.commande_not_asynch_Click);
			// 
			// menuSendPelmenoParams
			// 
			this.menuSendPelmenoParams.Name = "menuSendPelmenoParams";
			this.menuSendPelmenoParams.Size = new System.Drawing.Size(459, 22);
			this.menuSendPelmenoParams.Text = "Send PelmenoParams";
			this.menuSendPelmenoParams.Click += new System.EventHandler(this.menuSendPelmenoParams_Click);
			// 
			// menuSendErreurHttpTest
			// 
			this.menuSendErreurHttpTest.Name = "menuSendErreurHttpTest";
			this.menuSendErreurHttpTest.Size = new System.Drawing.Size(459, 22);
			this.menuSendErreurHttpTest.Text = "Send Erreur http test";
			this.menuSendErreurHttpTest.Click += new System.EventHandler(this.menuSendErreurHttpTest_Click);
			// 
			// getNewEtabID
			// 
			this.getNewEtabID.Name = "getNewEtabID";
			this.getNewEtabID.Size = new System.Drawing.Size(459, 22);
			this.getNewEtabID.Text = "NewEtabID";
			this.getNewEtabID.Click += new System.EventHandler(this.commande_not_asynch_Click);
			// 
			// menu_test
			// 
			this.menu_test.Name = "menu_test";
			this.menu_test.Size = new System.Drawing.Size(459, 22);
			this.menu_test.Text = "Test";
			this.menu_test.Click += new System.EventHandler(this.testMenu_Click_1);
			// 
			// testFenêtreToolStripMenuItem
			// 
			this.testFenêtreToolStripMenuItem.Name = "testFenêtreToolStripMenuItem";
			this.testFenêtreToolStripMenuItem.Size = new System.Drawing.Size(459, 22);
			this.testFenêtreToolStripMenuItem.Text = "Test fenêtre";
			this.testFenêtreToolStripMenuItem.Click += new System.EventHandler(this.testMenu_Click);
			// 
			// getEncaissementasynchToolStripMenuItem
			// 
			this.getEncaissementasynchToolStripMenuItem.Name = "getEncaissementasynchToolStripMenuItem";
			this.getEncaissementasynchToolStripMenuItem.Size = new System.Drawing.Size(459, 22);
			this.getEncaissementasynchToolStripMenuItem.Text = "GetEncaissement_asynch";
			this.getEncaissementasynchToolStripMenuItem.Click += new System.EventHandler(this.getEncaissementasynchToolStripMenuItem_Click);
			// 
			// newLoginAsynchToolStripMenuItem
			// 
			this.newLoginAsynchToolStripMenuItem.Name = "newLoginAsynchToolStripMenuItem";
			this.newLoginAsynchToolStripMenuItem.Size = new System.Drawing.Size(459, 22);
			this.newLoginAsynchToolStripMenuItem.Text = "new login asynch";
			this.newLoginAsynchToolStripMenuItem.Click += new System.EventHandler(this.newLoginAsynch);
			// 
			// sendEleveAsynchToolStripMenuItem
			// 
			this.sendEleveAsynchToolStripMenuItem.Name = "sendEleveAsynchToolStripMenuItem";
			this.sendEleveAsynchToolStripMenuItem.Size = new System.Drawing.Size(459, 22);
			this.sendEleveAsynchToolStripMenuItem.Text = "SendEleveAsynch";
			this.sendEleveAsynchToolStripMenuItem.Click += new System.EventHandler(this.sendEleveAsynchToolStripMenuItem_Click);
			// 
			// arreterControleurToolStripMenuItem
			// 
			this.arreterControleurToolStripMenuItem.Name = "arreterControleurToolStripMenuItem";
			this.arreterControleurToolStripMenuItem.Size = new System.Drawing.Size(459, 22);
			this.arreterControleurToolStripMenuItem.Text = "Stop controleur";
			this.arreterControleurToolStripMenuItem.Click += new System.EventHandler(this.arreterControleurToolStripMenuItem_Click);
			// 
			// stopReponseOKToolStripMenuItem
			// 
			this.stopReponseOKToolStripMenuItem.Name = "stopReponseOKToolStripMenuItem";
			this.stopReponseOKToolStripMenuItem.Size = new System.Drawing.Size(459, 22);
			this.stopReponseOKToolStripMenuItem.Text = "Stop reponse OK";
			this.stopReponseOKToolStripMenuItem.Click += new System.EventHandler(this.stopReponseOKToolStripMenuItem_Click);
			// 
			// startControleurToolStripMenuItem
			// 
			this.startControleurToolStripMenuItem.Name = "startControleurToolStripMenuItem";
			this.startControleurToolStripMenuItem.Size = new System.Drawing.Size(459, 22);
			this.startControleurToolStripMenuItem.Text = "Start controleur";
			this.startControleurToolStripMenuItem.Click += new System.EventHandler(this.startControleurToolStripMenuItem_Click);
			// 
			// newConnectionsToolStripMenuItem
			// 
			this.newConnectionsToolStripMenuItem.Name = "newConnectionsToolStripMenuItem";
			this.newConnectionsToolStripMenuItem.Size = new System.Drawing.Size(459, 22);
			this.newConnectionsToolStripMenuItem.Text = "New Connections ?";
			this.newConnectionsToolStripMenuItem.Click += new System.EventHandler(this.newConnectionsToolStripMenuItem_Click);
			// 
			// MenuTest_sendElevePassagesEncaissementsToolStripMenuItem
			// 
			this.MenuTest_sendElevePassagesEncaissementsToolStripMenuItem.Name = "MenuTest_sendElevePassagesEncaissementsToolStripMenuItem";
			this.MenuTest_sendElevePassagesEncaissementsToolStripMenuItem.Size = new System.Drawing.Size(459, 22);
			this.MenuTest_sendElevePassagesEncaissementsToolStripMenuItem.Text = "SendEleve + passages + encaissements";
			this.MenuTest_sendElevePassagesEncaissementsToolStripMenuItem.Click += new System.EventHandler(this.test_SendElevePassagesEncaissementsToolStripMenuItem_Click);
			// 
			// uploadFileToolStripMenuItem
			// 
			this.uploadFileToolStripMenuItem.Name = "uploadFileToolStripMenuItem";
			this.uploadFileToolStripMenuItem.Size = new System.Drawing.Size(459, 22);
			this.uploadFileToolStripMenuItem.Text = "UploadFile";
			this.uploadFileToolStripMenuItem.Click += new System.EventHandler(this.uploadFileToolStripMenuItem_Click);
			// 
			// getACopyOfFileLogToolStripMenuItem
			// 
			this.getACopyOfFileLogToolStripMenuItem.Name = "getACopyOfFileLogToolStripMenuItem";
			this.getACopyOfFileLogToolStripMenuItem.Size = new System.Drawing.Size(459, 22);
			this.getACopyOfFileLogToolStripMenuItem.Text = "getACopyOfFileLog";
			this.getACopyOfFileLogToolStripMenuItem.Click += new System.EventHandler(this.getACopyOfFileLogToolStripMenuItem_Click);
			// 
			// sendLogFileToolStripMenuItem
			// 
			this.sendLogFileToolStripMenuItem.Name = "sendLogFileToolStripMenuItem";
			this.sendLogFileToolStripMenuItem.Size = new System.Drawing.Size(459, 22);
			this.sendLogFileToolStripMenuItem.Text = "SendLogFile";
			this.sendLogFileToolStripMenuItem.Click += new System.EventHandler(this.sendLogFileToolStripMenuItem_Click);
			// 
			// sendCongésToolStripMenuItem
			// 
			this.sendCongésToolStripMenuItem.Name = "sendCongésToolStripMenuItem";
			this.sendCongésToolStripMenuItem.Size = new System.Drawing.Size(459, 22);
			this.sendCongésToolStripMenuItem.Text = "Send Congés";
			this.sendCongésToolStripMenuItem.Click += new System.EventHandler(this.sendCongésToolStripMenuItem_Click);
			// 
			// askIndividuChangeToolStripMenuItem
			// 
			this.askIndividuChangeToolStripMenuItem.Name = "askIndividuChangeToolStripMenuItem";
			this.askIndividuChangeToolStripMenuItem.Size = new System.Drawing.Size(459, 22);
			this.askIndividuChangeToolStripMenuItem.Text = "AskIndividuChange";
			this.askIndividuChangeToolStripMenuItem.Click += new System.EventHandler(this.askIndividuChangeToolStripMenuItem_Click);
			// 
			// toolStripMenuItem8
			// 
			this.toolStripMenuItem8.Name = "toolStripMenuItem8";
			this.toolStripMenuItem8.Size = new System.Drawing.Size(459, 22);
			this.toolStripMenuItem8.Text = "Send test POST";
			this.toolStripMenuItem8.Click += new System.EventHandler(this.sendPostTest1ToolStripMenuItem_Click);
			// 
			// sendTestToolStripMenuItem
			// 
			this.sendTestToolStripMenuItem.Name = "sendTestToolStripMenuItem";
			this.sendTestToolStripMenuItem.Size = new System.Drawing.Size(459, 22);
			this.sendTestToolStripMenuItem.Text = "Send Test GET";
			this.sendTestToolStripMenuItem.Click += new System.EventHandler(this.sendTestToolStripMenuItem_Click);
			// 
			// checkGeneralParamsAsynchToolStripMenuItem
			// 
			this.checkGeneralParamsAsynchToolStripMenuItem.Name = "checkGeneralParamsAsynchToolStripMenuItem";
			this.checkGeneralParamsAsynchToolStripMenuItem.Size = new System.Drawing.Size(459, 22);
			this.checkGeneralParamsAsynchToolStripMenuItem.Text = "Vérifier changement congés et résas jours (Check GeneralParams asynch)";
			this.checkGeneralParamsAsynchToolStripMenuItem.Click += new System.EventHandler(this.checkGeneralParamsAsynchToolStripMenuItem_Click);
			// 
			// setEtabIDTo1ToolStripMenuItem
			// 
			this.setEtabIDTo1ToolStripMenuItem.Name = "setEtabIDTo1ToolStripMenuItem";
			this.setEtabIDTo1ToolStripMenuItem.Size = new System.Drawing.Size(459, 22);
			this.setEtabIDTo1ToolStripMenuItem.Text = "Set Etab ID to 1";
			this.setEtabIDTo1ToolStripMenuItem.Click += new System.EventHandler(this.setEtabIDTo1ToolStripMenuItem_Click);
			// 
			// sedElevesSynchwhereToolStripMenuItem
			// 
			this.sedElevesSynchwhereToolStripMenuItem.Name = "sedElevesSynchwhereToolStripMenuItem";
			this.sedElevesSynchwhereToolStripMenuItem.Size = new System.Drawing.Size(459, 22);
			this.sedElevesSynchwhereToolStripMenuItem.Text = "Send eleves synch (where)";
			this.sedElevesSynchwhereToolStripMenuItem.Click += new System.EventHandler(this.sedElevesSynchwhereToolStripMenuItem_Click);
			// 
			// enregistrerUneResaWEBToolStripMenuItem
			// 
			this.enregistrerUneResaWEBToolStripMenuItem.Name = "enregistrerUneResaWEBToolStripMenuItem";
			this.enregistrerUneResaWEBToolStripMenuItem.Size = new System.Drawing.Size(459, 22);
			this.enregistrerUneResaWEBToolStripMenuItem.Text = "Enregistrer une Resa WEB ";
			this.enregistrerUneResaWEBToolStripMenuItem.Click += new System.EventHandler(this.enregistrerUneResaWEBToolStripMenuItem_Click);
			// 
			// toolStripMenuItem6
			// 
			this.toolStripMenuItem6.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.manuelToolStripMenuItem,
            this.niveauDeLogToolStripMenuItem,
            this.allerAuSiteWebToolStripMenuItem});
			this.toolStripMenuItem6.Name = "toolStripMenuItem6";
			this.toolStripMenuItem6.Size = new System.Drawing.Size(24, 20);
			this.toolStripMenuItem6.Text = "?";
			// 
			// manuelToolStripMenuItem
			// 
			this.manuelToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("manuelToolStripMenuItem.Image")));
			this.manuelToolStripMenuItem.Name = "manuelToolStripMenuItem";
			this.manuelToolStripMenuItem.Size = new System.Drawing.Size(162, 22);
			this.manuelToolStripMenuItem.Text = "Manuel (F1)";
			this.manuelToolStripMenuItem.Click += new System.EventHandler(this.displayHelp);
			// 
			// niveauDeLogToolStripMenuItem
			// 
			this.niveauDeLogToolStripMenuItem.Name = "niveauDeLogToolStripMenuItem";
			this.niveauDeLogToolStripMenuItem.Size = new System.Drawing.Size(162, 22);
			this.niveauDeLogToolStripMenuItem.Text = "Niveau de log";
			this.niveauDeLogToolStripMenuItem.Click += new System.EventHandler(this.niveauDeLogToolStripMenuItem_Click);
			// 
			// allerAuSiteWebToolStripMenuItem
			// 
			this.allerAuSiteWebToolStripMenuItem.Name = "allerAuSiteWebToolStripMenuItem";
			this.allerAuSiteWebToolStripMenuItem.Size = new System.Drawing.Size(162, 22);
			this.allerAuSiteWebToolStripMenuItem.Text = "Aller au site Web";
			this.allerAuSiteWebToolStripMenuItem.Click += new System.EventHandler(this.allerAuSiteWebToolStripMenuItem_Click);
			// 
			// debugToolStripMenuItem
			// 
			this.debugToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.startXDebugToolStripMenuItem});
			this.debugToolStripMenuItem.Name = "debugToolStripMenuItem";
			this.debugToolStripMenuItem.Size = new System.Drawing.Size(54, 20);
			this.debugToolStripMenuItem.Text = "Debug";
			// 
			// startXDebugToolStripMenuItem
			// 
			this.startXDebugToolStripMenuItem.Name = "startXDebugToolStripMenuItem";
			this.startXDebugToolStripMenuItem.Size = new System.Drawing.Size(143, 22);
			this.startXDebugToolStripMenuItem.Text = "Start XDebug";
			this.startXDebugToolStripMenuItem.Click += new System.EventHandler(this.startXDebugToolStripMenuItem_Click);
			// 
			// splitter1
			// 
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splitter1.Location = new System.Drawing.Point(0, 274);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(771, 3);
			this.splitter1.TabIndex = 6;
			this.splitter1.TabStop = false;
			// 
			// webBrowser
			// 
			this.webBrowser.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.webBrowser.Location = new System.Drawing.Point(0, 277);
			this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
			this.webBrowser.Name = "webBrowser";
			this.webBrowser.Size = new System.Drawing.Size(771, 180);
			this.webBrowser.TabIndex = 7;
			// 
			// timerStart
			// 
			this.timerStart.Interval = 1500;
			this.timerStart.Tick += new System.EventHandler(this.timerStart_Tick);
			// 
			// contextMenuStripIcon
			// 
			this.contextMenuStripIcon.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1,
            this.menu_ouvrirInterface,
            this.menuStopServeur,
            this.restartPopupMenu});
			this.contextMenuStripIcon.Name = "contextMenuStripIcon";
			this.contextMenuStripIcon.Size = new System.Drawing.Size(225, 92);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(224, 22);
			this.toolStripMenuItem1.Text = "--- Serveur OCSSynchro ---";
			// 
			// menu_ouvrirInterface
			// 
			this.menu_ouvrirInterface.Name = "menu_ouvrirInterface";
			this.menu_ouvrirInterface.Size = new System.Drawing.Size(224, 22);
			this.menu_ouvrirInterface.Text = "Ouvrir l\'interface du serveur";
			this.menu_ouvrirInterface.Click += new System.EventHandler(this.menu_ouvrirInterface_Click);
			// 
			// menuStopServeur
			// 
			this.menuStopServeur.Name = "menuStopServeur";
			this.menuStopServeur.Size = new System.Drawing.Size(224, 22);
			this.menuStopServeur.Text = "Arrêter le serveur de synchro";
			this.menuStopServeur.Click += new System.EventHandler(this.buttonClose_click);
			// 
			// restartPopupMenu
			// 
			this.restartPopupMenu.Name = "restartPopupMenu";
			this.restartPopupMenu.Size = new System.Drawing.Size(224, 22);
			this.restartPopupMenu.Text = "Redémarrer le serveur";
			this.restartPopupMenu.Click += new System.EventHandler(this.buttonClose_click);
			// 
			// notifyIcon
			// 
			this.notifyIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
			this.notifyIcon.BalloonTipText = "Double click pour ouvrir";
			this.notifyIcon.ContextMenuStrip = this.contextMenuStripIcon;
			this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
			this.notifyIcon.Text = "OCSWEB Synchro";
			this.notifyIcon.Visible = true;
			this.notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseDoubleClick);
			// 
			// timerChangeDay
			// 
			this.timerChangeDay.Enabled = true;
			this.timerChangeDay.Interval = 600000;
			this.timerChangeDay.Tick += new System.EventHandler(this.timerChangeDay_Tick);
			// 
			// textBox
			// 
			this.textBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBox.Location = new System.Drawing.Point(0, 24);
			this.textBox.Multiline = true;
			this.textBox.Name = "textBox";
			this.textBox.Size = new System.Drawing.Size(771, 250);
			this.textBox.TabIndex = 11;
			// 
			// menuWithTempoAndSansRegime
			// 
			this.menuWithTempoAndSansRegime.CheckOnClick = true;
			this.menuWithTempoAndSansRegime.Name = "menuWithTempoAndSansRegime";
			this.menuWithTempoAndSansRegime.Size = new System.Drawing.Size(459, 22);
			this.menuWithTempoAndSansRegime.Text = "Inclure les élèves TEMPO et sans régime (cliquer pour changer)";
			// 
			// OCSSynchroForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.ClientSize = new System.Drawing.Size(771, 530);
			this.Controls.Add(this.textBox);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.webBrowser);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.menuStrip1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "OCSSynchroForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "OCS WEB Synchro";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_FormClosing);
			this.Load += new System.EventHandler(this.OCSSynchroForm_Load);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OCSSynchroForm_KeyDown);
			this.Resize += new System.EventHandler(this.Form_Resize);
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.panelWarning.ResumeLayout(false);
			this.panelWarning.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.contextMenuStripIcon.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripStatusLabel StatusLabel1;
		private System.Windows.Forms.ToolStripStatusLabel StatusLabel2;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem configurationToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem lancerProcessOnWindowsStartMenuItem;
		private System.Windows.Forms.ToolStripMenuItem menu_openConfiguration;
		private System.Windows.Forms.ToolStripMenuItem fermerMenuItem;
		private System.Windows.Forms.ToolStripMenuItem restartMenuItem;
		private System.Windows.Forms.Button buttonClose;
		private System.Windows.Forms.Button buttonClear;
		private System.Windows.Forms.ToolStripMenuItem ActionsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem sendElevesLogin;
		private System.Windows.Forms.ToolStripMenuItem debugMenuItem;
		private System.Windows.Forms.ToolStripMenuItem getNewEtabID;
		private System.Windows.Forms.ToolStripMenuItem getEncaissements;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.WebBrowser webBrowser;
		private System.Windows.Forms.ToolStripMenuItem menuSendOneEleve;
		private System.Windows.Forms.Button buttonStartStop;
		private System.Windows.Forms.ToolStripMenuItem menu_test;
		private System.Windows.Forms.ToolStripMenuItem testFenêtreToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem getEncaissementasynchToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem sendEleveAsynchToolStripMenuItem;
		private System.Windows.Forms.Timer timerStart;
		private System.Windows.Forms.ContextMenuStrip contextMenuStripIcon;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem menu_ouvrirInterface;
		private System.Windows.Forms.ToolStripMenuItem menuStopServeur;
		private System.Windows.Forms.ToolStripMenuItem restartPopupMenu;
		private System.Windows.Forms.NotifyIcon notifyIcon;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Panel panelWarning;
		private System.Windows.Forms.Label labelWarning;
		private System.Windows.Forms.ToolStripStatusLabel StatusLabelIDEtab;
		private System.Windows.Forms.CheckBox checkBoxNoDisplayLog;
		private System.Windows.Forms.ToolStripMenuItem ouvrirLeFichierLogToolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem arreterControleurToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem startControleurToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem stopReponseOKToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem newConnectionsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem nouvellesConnectionsAuSiteWEBToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem newLoginAsynchToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem MenuTest_sendElevePassagesEncaissementsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem menuDisplayWebBrowser;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.Timer timerChangeDay;
		private System.Windows.Forms.ToolStripMenuItem uploadFileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem getACopyOfFileLogToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem sendLogFileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem envoyerLeFichierLogToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem menuSendLogins;
		private System.Windows.Forms.ToolStripMenuItem getReservations;
		private System.Windows.Forms.ToolStripMenuItem MenuSessionDebug;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem4;
		private System.Windows.Forms.ToolStripMenuItem MenuSynchroStarted;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
		private System.Windows.Forms.TextBox textBox;
		private System.Windows.Forms.ToolStripMenuItem menusendElevesConnected;
		private System.Windows.Forms.ToolStripMenuItem sendCongésToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
		private System.Windows.Forms.ToolStripMenuItem askIndividuChangeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem vérifierLesChangementsDeLoginToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem sendTestToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem6;
		private System.Windows.Forms.ToolStripMenuItem manuelToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem checkGeneralParamsAsynchToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem7;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
		private System.Windows.Forms.ToolStripMenuItem setEtabIDTo1ToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem8;
		private System.Windows.Forms.ToolStripMenuItem sedElevesSynchwhereToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem enregistrerUneResaWEBToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem menuControleur_stopreponseOK;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
		private System.Windows.Forms.ToolStripMenuItem niveauDeLogToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem menuMaintenanceSet;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
		private System.Windows.Forms.ToolStripMenuItem menuSendErreurHttpTest;
		private System.Windows.Forms.ToolStripMenuItem menuSendPelmenoParams;
		private System.Windows.Forms.ToolStripMenuItem menuSendPelmenogeneralParams;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem9;
		private System.Windows.Forms.ToolStripMenuItem menuItemDisplaySolde;
		private System.Windows.Forms.ToolStripMenuItem debugToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem startXDebugToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem allerAuSiteWebToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem MenuCheckGeneralParams;
		private System.Windows.Forms.ToolStripMenuItem MenuCheckGeneralParams2;
		private System.Windows.Forms.ToolStripMenuItem congésToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem pelmenoparamsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem résasJoursToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem menugetEtabInfos;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem10;
		private System.Windows.Forms.ToolStripMenuItem toutLesParamètresToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
		private System.Windows.Forms.ToolStripMenuItem récupérerDepuisSiteWEBToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem11;
		private System.Windows.Forms.ToolStripMenuItem menuWithTempoAndSansRegime;

		System.Collections.Generic.List<SynchroManager> _synchroManagers;
        SynchroManagerSendEleves _managerSendEleves;
		SynchroManagerGetDatas _managerGetDatas;
		SynchroManager _managerManuel;
        SynchroManagerSendLogFile _managerSendLogFile;
        SynchroManagerSendElevesAskLoad _managerAskLoadIndividu;
		SynchroManagerCheckGeneralParams _managerCheckGeneralParams;
		MIVENIX.DataConnectionOCS dataConnection;
		System.Drawing.Icon startedIcon;
		System.Drawing.Icon stoppedIcon;

		bool _isStarted;
		bool restart;
		bool closingProcess;
		bool confirmCloseOK;
		DateTime currentDay=DateTime.Now.AddDays(-1);
		private void initAffichage()
		{
			QUAMERA.QUAMERAConsole.WriteLine(ConfigSynchro.config.ToString(),QUAMERA.QUAMERAConsole.LogLevel.INFOS);
            QUAMERA.QUAMERAConsole.WriteLine("Site WEB : " + ConfigSynchro.config.urlWEBOCS,QUAMERA.QUAMERAConsole.LogLevel.INFOS);
			debugMenuItem.Visible=ConfigSynchro.config.loglevel>=QUAMERA.QUAMERAConsole.LogLevel.DEBUG || ConfigSynchro.config.debugMode;
			StatusLabel1.Text=ConfigSynchro.config.urlWEBOCS;
		}
		
		public OCSSynchroForm()
		{
			InitializeComponent();
			
			//matérialise la case à cocher (affiche le log ou pas)
			try{
			    checkBoxNoDisplayLog.Checked= QUAMERA.QUAMERARegistryFunctions.loadValueFromHKCUApplication("displayLog").ToString()=="1";
			}catch(Exception ex){
			    QUAMERA.QUAMERAConsole.WriteLine("Erreur loadValueFromHKCUApplication(displayLog) : "+ex.Message);
			}
			checkBoxNoDisplayLog.CheckedChanged+=new System.EventHandler(this.checkBoxNoDisplayLog_CheckedChanged);
			checkBoxNoDisplayLog_CheckedChanged(null,null);
			
			MIVENIX.DatabaseConnectionParams connectParams=MIVENIX.DataConnectionOCS.getBaseParams();
			QUAMERA.QUAMERAConsole.WriteLine("Base de données : "+connectParams.dbConnect+ " - Port : "+connectParams.portNumber,QUAMERA.QUAMERAConsole.LogLevel.INFOS);
			_synchroManagers=new System.Collections.Generic.List<SynchroManager>();
			try{
			    startedIcon=new System.Drawing.Icon(QUAMERA.QUAMERAFileNameFunctions.AddToApplicationPath("ocsweb.ico"));
			    stoppedIcon=new System.Drawing.Icon(QUAMERA.QUAMERAFileNameFunctions.AddToApplicationPath("warning.ico"));
			}catch{}
			initAffichage();
			displayStartStop();
			if(!ConfigSynchro.config.noStart){
				panel1.Enabled=false;
				timerStart.Enabled=true;
			}
			if(ConfigSynchro.config.UseProcessControleur){
				ProcessReponseSynchro.startSignalReponseOK();
			}
			try{
				QUAMERA.QUAMERAConsole.WriteLine("Version du serveur :"+QUAMERA.QUAMERASystemInfo.getApplicationVersion(),QUAMERA.QUAMERAConsole.LogLevel.INFOS);
				StatusLabel2.Text="Version serveur : "+QUAMERA.QUAMERASystemInfo.getApplicationVersion();
			}catch{}
		}
		
		//Affichage
		private void OCSSynchroForm_Load(object sender, EventArgs e)
		{
			if(ConfigSynchro.config.UseProcessControleur && !QUAMERA.QUAMERADebug.executionFromEDI){
				ProcessReponseSynchro.start(true);
			}
			//Masquer le cadre de base de l'interface si pas de debug
			if((QUAMERA.QUAMERAConsole.LogLevel)ConfigSynchro.config.loglevel<QUAMERA.QUAMERAConsole.LogLevel.DEBUG){
                WindowState=FormWindowState.Minimized;
				webBrowser.Visible=false;
			}
			
			//Ouvrir l'interface si execution liée à l'éditeur
			if(QUAMERA.QUAMERADebug.executionFromEDI){
			    WindowState=FormWindowState.Normal;
			}
			
			displaylaunchOnWindowsStart();
		}
		
		void timerStart_Tick(object sender, EventArgs e)
		{
			timerStart.Enabled=false;
			if(SynchroDataLoader.checkConnection()){
				start();
			}else{
				QUAMERA.QUAMERAConsole.WriteLine("Impossible de se connecter à la base");
				timerStart.Enabled=true;
			}
			panel1.Enabled=true;
		}
		//Fonctions de Start / Stop
		/// <summary>
		/// Création des managers et des timer pour envois et récup rapide des paiements
		/// </summary>
		private void createManagers()
		{
			if(_managerManuel==null){
				_managerManuel=new SynchroManager(true);
				
				_managerSendEleves=new SynchroManagerSendEleves(ConfigSynchro.config.periodeIndividusMin*60*1000,false,true);
                _synchroManagers.Add(_managerSendEleves);
                
                _managerSendLogFile=new SynchroManagerSendLogFile(ConfigSynchro.config.periodeSendLogFileMin*60*1000,false);
                _managerSendLogFile.launchOnStart=true;
                _synchroManagers.Add(_managerSendLogFile);
                
                _managerCheckGeneralParams=new SynchroManagerCheckGeneralParams(ConfigSynchro.config.periodeCheckGeneralParamsChangeMin*60*1000,false);
                _managerCheckGeneralParams.launchOnStart=true;
                _synchroManagers.Add(_managerCheckGeneralParams);
                
                _managerGetDatas=new SynchroManagerGetDatas(ConfigSynchro.config.periodeGetDatasSec*1000,false,true,true);
                _synchroManagers.Add(_managerGetDatas);
                
                _managerAskLoadIndividu=new SynchroManagerSendElevesAskLoad(ConfigSynchro.config.periodeCheckAskIndividuChangeSec*1000);
                _synchroManagers.Add(_managerAskLoadIndividu);
                
				ActionsMenuItem.Enabled=true;
			}
		}
		
		private void checkID()
		{
			int currentID=_managerSendEleves.getIDEtab();
			if(currentID==1)return;
			int lastID=0;
			try{
			    Object lastIdObject=QUAMERA.QUAMERARegistryFunctions.loadValueFromHKCUApplication("IDWEB_LAST");
			    if(lastIdObject!=null){
                    lastID=(int)lastIdObject;
			    }
			}catch(Exception){}
			if(lastID==0){
				QUAMERA.QUAMERARegistryFunctions.saveValueToHKCUApplication("IDWEB_LAST",currentID);
				return;
			}
			if(lastID!=currentID){
				if(MessageBox.Show("Attention, si vous faites des tests, il faut mettre IDWEB à 1."+Environment.NewLine+" L'ID WEB ("+currentID.ToString()+") est différent de 1. "+Environment.NewLine+"Voulez vous le mettre à 1",
				                   "",MessageBoxButtons.YesNo,MessageBoxIcon.Warning)==DialogResult.Yes){
					_managerSendEleves.setEtabIDTo1();
				}else
				{
					if(MessageBox.Show("Etes vous sur de vouloir garder l'ID WEB à ("+currentID.ToString()+")",
				                   "",MessageBoxButtons.YesNo,MessageBoxIcon.Warning)==DialogResult.No){
					 	  _managerSendEleves.setEtabIDTo1();
				 	}
				}
			}
			currentID=_managerSendEleves.getIDEtab();
			if(lastID != currentID){
				QUAMERA.QUAMERARegistryFunctions.saveValueToHKCUApplication("IDWEB_LAST",currentID);
			}
		}
		
		/// <summary>
		/// démarre le controleur de synchronisation
		/// </summary>
		private void start()
		{
			try{
				createManagers();
				checkID();
				foreach(SynchroManager manager in _synchroManagers){
					if(!manager.isManual){
						manager.start();
					}
				}
				_isStarted=true;
				displayStartStop();
				if(ConfigSynchro.config.UseProcessControleur){
					ProcessReponseSynchro.stopSignalReponseOK();
				}
				StatusLabelIDEtab.Text="IDWEB Etab. : "+_managerSendEleves.getIDEtab().ToString();
			}catch(Exception ex){
				WindowState = FormWindowState.Normal; //affiche la fenêtre infos (log)
				
				string messageError="OCSSynchro : Erreur au lancement du gestionnaire de synchro  ("+ex.Message+")";
				QUAMERA.QUAMERAConsole.WriteLine(messageError);
				MessageBox.Show(messageError);
				MessageBox.Show("OCSSynchro : Cliquer sur démarrer pour le relancer");
			}
		}
		/// <summary>
		/// Arrêt du controleur
		/// </summary>
		private void stop()
		{
			foreach(SynchroManager manager in _synchroManagers){
				manager.stop();
			}
			if(_managerManuel!=null){
				_managerManuel.stop();
			}
			_isStarted=false;
			displayStartStop();
			if(ConfigSynchro.config.UseProcessControleur){
				ProcessReponseSynchro.startSignalReponseOK();
			}
		}
		private void displayStartStop()
		{
			if(isStarted()){
				buttonStartStop.Text="STOP";
				buttonStartStop.BackColor=System.Drawing.Color.Coral;
				QUAMERA.QUAMERAConsole.WriteLine("Synchronisation démarrée");
				panelWarning.Visible=false;
				if(startedIcon!=null && stoppedIcon!=null){
					notifyIcon.Icon=startedIcon;
				}
			}else{
				buttonStartStop.Text="Démarrer";
				buttonStartStop.BackColor=System.Drawing.Color.MediumSeaGreen;
				QUAMERA.QUAMERAConsole.WriteLine("Synchronisation arrêtée");
				panelWarning.Visible=true;
				if(startedIcon!=null && stoppedIcon!=null){
					notifyIcon.Icon=stoppedIcon;
				}
			}
		}
		private bool isStarted()
		{
			return _isStarted;
		}
		private void buttonStartStop_Click(object sender, EventArgs e)
		{
			if(!isStarted()){
				QUAMERA.QUAMERAConsole.WriteLine("Synchronisation démarrée par click sur bouton Start");
				start();
			}else{
			    if(QUAMERA.GetValueForm.checkPass("<STOP_PASSWORD>","Mot de passe d'arrêt")){
                    QUAMERA.QUAMERAConsole.WriteLine("Synchronisation arrêtée par click sur bouton Stop");
                    stop();
			    }
			}
			
		}
		#region QUAMERAConsole_OnText
		private void QUAMERAConsole_OnText(object sender, QUAMERA.MsgEventArgs e)
		{
			try{
				MethodInvoker method = delegate {
					if(webBrowser.Document==null)
						webBrowser.Navigate("about:blank");
					//Navigate est asynchrone : le document peut ne pas exister encore
					if(webBrowser.Document!=null) webBrowser.Document.Write(e.msg);
				};
				if(webBrowser.Visible){
					if(webBrowser.InvokeRequired) {
						webBrowser.Invoke(method);
					} else
						method();
				}
				
				MethodInvoker method2 = delegate {
					textBox.AppendText(Environment.NewLine+e.msg);
					if(textBox.Lines.Length>1000){
						textBox.Text="";
					}
				};
				if(textBox.InvokeRequired) {
					textBox.Invoke(method2);
				} else
					method2();
				}catch{}
		}
		#endregion
		
		#region Menus
		#region Configuration menu
		void configurationMenu_Click(object sender, EventArgs e)
		{
			if(sender!=null){
			    if(!QUAMERA.GetValueForm.checkPass("<ADMIN_PASSWORD>"))return;
			}
			try{
				using(ConfigSynchroForm configForm=new ConfigSynchroForm()){
					if(configForm.ShowDialog()==DialogResult.OK){
						MessageBox.Show("Les paramètres vont être rechargés, et les controleurs de synchronisation relancés");
						stop();
						try{
							initAffichage();
						}finally{
							start();
						}
					}
				}
			}catch(Exception ex){
				MessageBox.Show("Erreur : "+ex.Message);
			}
		}
		#endregion
		
		void testMenu_Click(object sender, EventArgs e)
		{
			FormOCSSynchroTest frm=new FormOCSSynchroTest();
			frm.Show();
		}
		
		private void lancerProcessOnWindowsStartMenuItem_Click(object sender, EventArgs e)
		{
			if(sender==null || QUAMERA.GetValueForm.checkPass("<ADMIN_PASSWORD>")){
				try{
					if(!QUAMERA.QUAMERARegistryStartOnWindows.IsStartedOnWindowsStart()){
						QUAMERA.QUAMERARegistryStartOnWindows.StartOnWindowsStart();
					}else{
						QUAMERA.QUAMERARegistryStartOnWindows.DeleteStartOnWindowsStart();
					}
				}catch(Exception ex){
					MessageBox.Show("Impossible de modifier la valeur 'lancement au démarrage de Windows' : "+ex.Message);
				}
			}
			displaylaunchOnWindowsStart();
		}
		
		void fermerMenuItem_Click(object sender, EventArgs e)
		{
			if(confirmClose()){
				restart=sender==restartMenuItem;
				Stop(null,null);
			}
		}
		private void displaylaunchOnWindowsStart()
		{
			try{
				if(QUAMERA.QUAMERARegistryStartOnWindows.IsStartedOnWindowsStart()){
					lancerProcessOnWindowsStartMenuItem.Text="Désactiver lancement au démarrage de Windows";
				}else{
					lancerProcessOnWindowsStartMenuItem.Text="Activer lancement au démarrage de Windows";
				}
			}catch{
				lancerProcessOnWindowsStartMenuItem.Text="lancement au démarrage de Windows : Information non récupérée ";
			}
		}
		void Stop(object sender, EventArgs e)
		{
			Close();
		}
		
		void TimerStopEnded(object source, System.Timers.ElapsedEventArgs e){
			Close();
		}
        void buttonClose_click(object sender, EventArgs e)
		{
			if(confirmClose()){
				restart=sender==restartMenuItem || sender==restartPopupMenu;
				Stop(null,null);
			}
		}
		void restartAuto()
		{
			restart=true;
			confirmCloseOK=true;
		    Stop(null,null);
		}
		void Form_FormClosing(object sender, FormClosingEventArgs e)
		{
		    //enregistre la valeur de l'option
		    try{
		        QUAMERA.QUAMERARegistryFunctions.saveValueToHKCUApplication("displayLog",QUAMERA.QUAMERAConvert.boolToInt(checkBoxNoDisplayLog.Checked).ToString());
		    }catch{}
			
			if(!closingProcess){
	            if(e.CloseReason==CloseReason.UserClosing && !confirmClose()){ 
	            	e.Cancel=true;
				}else{
	            	try{
	            		confirmCloseOK=true;
	            		e.Cancel=true;
						closingProcess=true;
	            		Stop(null,null);
	            	}
	            	finally{
						forceStop();
	            	}
	            }
			}else{
				try{
					QUAMERA.QUAMERAConsole.WriteLine("Arrêt du programme OCSSynchro");
					QUAMERA.QUAMERAConsole.Unload();
					if(ConfigSynchro.config.UseProcessControleur){
						ProcessReponseSynchro.stopSignalReponseOK();
						ProcessReponseSynchro.stop(!restart);
					}
		            if(restart){
		                doRestart();
		            }
				}catch{}
			}
		}
		
		void doRestart()
		{
			QUAMERA.ProcessTools.CreateProcess("StartProcessNet.exe",QUAMERA.QUAMERAFileNameFunctions.GetApplicationName()+" delay_ms=1500");
		}
		void forceStop()
		{
			QUAMERA.ProcessTools.CreateProcess("StopProcessNet.exe",QUAMERA.QUAMERAFileNameFunctions.GetApplicationName()+" delay_ms=1500");
		}
		bool confirmClose()
		{
			if(ConfigSynchro.config.loglevel>=QUAMERA.QUAMERAConsole.LogLevel.DEBUG)return true; //pas de passe si mode debug
			if(confirmCloseOK)return true;
			try{
				if(QUAMERA.GetValueForm.checkPass("<ADMIN_PASSWORD>","Serveur PelmenoCSv2 : Renseigner le code de fermeture")){
					confirmCloseOK=true;
					return true;
				}else return false;
			}catch{
				return false;
			}
		}
		#endregion
		
		void buttonClear_Click(object sender, EventArgs e)
		{
			textBox.Text="";
			webBrowser.Navigate("about:blank");
		}
		
		///Commandes 'not asynch', càd qu'elles attendent la fin de l'envoi pour sortir du callback, sauf pour les logins... pour pouvoir quitter l'application
		void commande_not_asynch_Click(object sender, EventArgs e)
		{
			try{
				buttonClear_Click(null,null);
				
				if(sender==sendElevesLogin){
                    string sqlWhere="";
                    if(QUAMERA.ChooseForm.choose("Envoyer tous les individus qui ont un login","Envoyer tous les individus qui se sont déjà connectés au site WEB")==1){
						_managerManuel.sendEleves(sqlWhere, false);
					}else{
						_managerManuel.sendEleves(sqlWhere, true);
				
					}
				}
				else if(sender==getNewEtabID){
					int result=_managerManuel.getNewEtabID();
					QUAMERA.QUAMERAConsole.WriteLine("NewEtabID = "+result.ToString(),QUAMERA.QUAMERAConsole.LogLevel.DEBUG);
				}
				else if(sender == getEncaissements)
				{
					_managerManuel.getEncaissements(true, null);
				}
				else if(sender == getReservations)
				{
					_managerManuel.getReservations(true, null);					
				}
				else if(sender==menugetEtabInfos){
					if(_managerManuel.getEtabInfos()){
						QUAMERA.QUAMERAConsole.WriteLine(SynchroDataLoader.etablissement.ToString());
					}
				}
			}catch(Exception ex){
				QUAMERA.QUAMERAConsole.WriteLine(ex.Message);
			}
		}
		
		void testMenu_Click_1(object sender, EventArgs e)
		{
			try{
				MIVENIX.DataConnectionOCS data=new MIVENIX.DataConnectionOCS();
				MessageBox.Show(data.SelectInt64("select id from PM_FRAIS_DETAIL where PORTE_MONNAIE = 229017").ToString());
				data.SelectFloat("select 100 from rdb$database");
				data.SelectFloat_TestErrorConvert("select 100.00 from rdb$database");
			}catch(Exception ex){
				QUAMERA.QUAMERAConsole.WriteLine(ex.Message);
			}
		}
		
		void menuSendOneEleve_Click(object sender, EventArgs e)
		{
			sendOneEleve_asynch();
		}
		private void sendOneEleveSynch()
		{
			int badge=0;
			if(QUAMERA.GetValueForm.getInt(ref badge,"Badge de l'individu")){
				_managerManuel.sendEleve_byBadge(badge);
				QUAMERA.QUAMERAConsole.WriteLine("Elève badge "+badge.ToString()+" envoyé");
			}
		}
		
		private void sendOneEleve_asynch()
		{
			if(!_managerSendEleves.isBusy()){
			int badge=0;
			if(QUAMERA.GetValueForm.getInt(ref badge,"Badge de l'individu")){
				if (dataConnection==null) dataConnection=new MIVENIX.DataConnectionOCS();
				if(dataConnection.SelectInt("select count(*) from individu where badge = "+badge.ToString())==0){
					QUAMERA.QUAMERAConsole.WriteLine("Le badge "+badge.ToString()+" n'est pas attribué");
					return;
				}
				QUAMERA.QUAMERAConsole.WriteLine("Envoi de l'individu (badge : "+badge.ToString()+") en cours ...");
				
				SynchroManager.TaskOptions options=new SynchroManager.TaskOptions();
				options.taskType=SynchroManager.TaskOptions.TaskType.sendeleves;
                options.sendParams=_managerManuel.getSendParamsFromEtablissementInfos();
                options.sendParams.whereClause="individu.badge = "+badge.ToString();
                
                //PARAMS DE TEST
                options.sendParams.allDataOfCategoriesDepuis3mois=true;
				options.sendParams.alreadyConnectedOnly=false;
				
				_managerSendEleves.doTask_asynch(options);
			}
			
			}else{
				QUAMERA.QUAMERAConsole.WriteLine("Une opération est en cours");
			}
		}
		void getEncaissementasynch(object sender, EventArgs e)
		{
			if(!_managerManuel.isBusy()){
				SynchroManager.TaskOptions options=new SynchroManager.TaskOptions();
				options.taskType=SynchroManager.TaskOptions.TaskType.getEncaissements;
				_managerManuel.doTask_asynch(options);
			}else{
				QUAMERA.QUAMERAConsole.WriteLine("Une opération est en cours ...");
			}
		}
		void getReservationsasynch(object sender, EventArgs e)
		{
			if(!_managerManuel.isBusy()){
				SynchroManager.TaskOptions options=new SynchroManager.TaskOptions();
				options.taskType=SynchroManager.TaskOptions.TaskType.getResa;
				_managerManuel.doTask_asynch(options);
			}else{
				QUAMERA.QUAMERAConsole.WriteLine("Une opération est en cours ...");
			}
		}
		void toolStripMenuItem4_Click(object sender, EventArgs e)
		{
			if(!_managerGetDatas.isBusy()){
				_managerGetDatas.doTask_asynch(null);
			}else{
				QUAMERA.QUAMERAConsole.WriteLine("Une opération est en cours ...");
			}
		}
		
		void sendEleveAsynch(object sender, EventArgs e)
		{
            sendElevesAsynch(false,!menuWithTempoAndSansRegime.Checked);
		}
		
		void menusendElevesConnected_Click(object sender, EventArgs e)
		{
		   sendElevesAsynch(true,!menuWithTempoAndSansRegime.Checked);
		}
		private void sendElevesAsynch(bool alreadyConnectedOnly, bool noSendTempoAndSansRegime)
		{
			if(!_managerSendEleves.isBusy()){
			    SynchroManager.TaskOptions options=new SynchroManager.TaskOptions();
				options.sendParams=SynchroDataLoader.getSendParamsFromEtablissementInfos();
				options.sendParams.alreadyConnectedOnly=alreadyConnectedOnly;
				options.sendParams.noSendTempoAndSansRegime = noSendTempoAndSansRegime;
				_managerSendEleves.doTask_asynch(options);
			}else{
				QUAMERA.QUAMERAConsole.WriteLine("Une opération est en cours ...");
			}
		}
		
		void sendEleveAllLoginAsynch(object sender, EventArgs e)
		{
			if(!_managerSendEleves.isBusy()){
                SynchroManager.TaskOptions options=SynchroManager.TaskOptions.sendElevesAllLogins();
                options.sendParams.noSendTempoAndSansRegime=false;

				_managerSendEleves.doTask_asynch(options);
				QUAMERA.QUAMERAConsole.WriteLine("Envoi des élèves en cours ...");
			}else{
				QUAMERA.QUAMERAConsole.WriteLine("Requete 'newLogin' déjà en cours ...");
			}
		}
		void newLoginAsynch(object sender, EventArgs e)
		{
		    SynchroManager manager=_managerGetDatas;
			if(!manager.isBusy()){
				manager.doTask_asynch(null);
			}else{
				QUAMERA.QUAMERAConsole.WriteLine("Requete 'newLogin' déjà en cours ...");
			}
		}
		
        /// <summary>
        /// Affiche l'interface
        /// </summary>
        void menu_ouvrirInterface_Click(object sender, EventArgs e)
        {
            WindowState=FormWindowState.Normal;
        }
		/// <summary>
		/// Affiche l'interface
		/// </summary>
		void notifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			WindowState=FormWindowState.Normal;
		}
		/// <summary>
		/// Masquage ou affichage des infos lors d'un redimensionement
		/// </summary>
		void Form_Resize(object sender, System.EventArgs e)
		{
		    if(WindowState==FormWindowState.Minimized){
		        ShowInTaskbar=false;
		        notifyIcon.Visible=true;
			}else{
			    ShowInTaskbar=true;
		        notifyIcon.Visible=false;
			}
		}

		void menuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{	
			
		}
		
		void checkBoxNoDisplayLog_CheckedChanged(object sender, EventArgs e)
		{
			if(checkBoxNoDisplayLog.Checked){
				QUAMERA.QUAMERAConsole.WriteLine("Le log est toujours sauvegardée dans le fichiet log");
				QUAMERA.QUAMERAConsole.OnText-=QUAMERAConsole_OnText;
			}else{
				QUAMERA.QUAMERAConsole.OnText+=QUAMERAConsole_OnText;
			}
		}
		void ouvrirLeFichierLogToolStripMenuItem_Click(object sender, EventArgs e)
		{			
			QUAMERA.ProcessTools.CreateProcess(ConfigSynchro.getLogFileName(),"");
		}
		void arreterControleurToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ProcessReponseSynchro.stop(true);
		}
		void startControleurToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ProcessReponseSynchro.start(true);
		}
		void stopReponseOKToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ProcessReponseSynchro.stopReponse();
		}
		
		void sendPostTest1ToolStripMenuItem_Click(object sender, EventArgs e)
		{
			_managerManuel.sendPost_test1();
		}
		void sendPostTest2ToolStripMenuItem_Click(object sender, EventArgs e)
		{
			_managerManuel.sendPost_2("test","valeur");
		}
		void testSendHeaderToolStripMenuItem_Click(object sender, EventArgs e)
		{
			_managerManuel.test_sendHeader();
		}
		
		void testSendGetToolStripMenuItem_Click(object sender, EventArgs e)
		{
			_managerManuel.test_sendGet();
		}
		
		void Test_sendEleveBadgeGet_menu_Click(object sender, EventArgs e)
		{
			int badge=QUAMERA.GetValueForm.getInt(0,"Badge de l'individu");
			if(badge!=0){
				_managerManuel.sendEleve_byBadge_get(badge);
			}
		}
		
		void sendElevesGEtWhereToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string where=QUAMERA.GetValueForm.get_String("Clause where. Exemple : 'badge between 1 and 10'");
			_managerManuel.sendEleves(where,true);
		}
		
		void newConnectionsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			int minutesFromConnection=QUAMERA.GetValueForm.getInt(0,"Connections depuis N minutes = ");
			_managerManuel.newLogins(ConfigSynchro.config.sendIndividuOnConnect,minutesFromConnection);
		}
		
		void nouvellesConnectionsAuSiteWEBToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if(_managerManuel.newLogins(ConfigSynchro.config.sendIndividuOnConnect).Count==0){
				QUAMERA.QUAMERAConsole.WriteLine("Pas de connexions en cours ...");
			}
		}
		
		void test_SendElevePassagesEncaissementsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			int badge=QUAMERA.GetValueForm.getInt(0,"Badge de l'individu");
			if(badge!=0){
				SendParams sendParams=new SendParams();
                sendParams.whereClause=" individu.badge = "+badge.ToString();
				sendParams.alreadyConnectedOnly=false;
				sendParams.encaissements=true;
				sendParams.portemonnaies=true;
				sendParams.passages=true;
				sendParams.presences=true;
				sendParams.absences=true;
				
				_managerManuel.sendEleves(sendParams);
			}
		}
		
		void toolStripMenuItem2_Click(object sender, EventArgs e)
		{
			webBrowser.Visible=!webBrowser.Visible;
		}
		
		void timerChangeDay_Tick(object sender, EventArgs e)
		{
			if(currentDay.Date!=DateTime.Now.Date){
				currentDay=DateTime.Now;
		        QUAMERA.QUAMERAConsole.WriteLine("-----------------------------------");
		        QUAMERA.QUAMERAConsole.WriteLine("JOUR : "+currentDay.ToString("D"));
		        QUAMERA.QUAMERAConsole.WriteLine("------------------------------------");		
			}
		}
		
		void uploadFileToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using(OpenFileDialog openFileDialog=new OpenFileDialog()){
				if(openFileDialog.ShowDialog()==DialogResult.OK){
					_managerManuel.uploadFile(openFileDialog.FileName);
				}
			}
		}
		
		void getACopyOfFileLogToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string fileCopied=QUAMERA.QUAMERAConsole.copyOfFileLog();
			QUAMERA.QUAMERAConsole.WriteLine("Copie faite : "+fileCopied);
		}
        
        void sendLogFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if(!_managerSendLogFile.isBusy()){
                _managerSendLogFile.doTask_asynch(null);
			}else{
				QUAMERA.QUAMERAConsole.WriteLine("Manager occupé");
			}   
        }
    	void getEncaissementasynchToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if(!_managerGetDatas.isBusy()){
                _managerGetDatas.doTask_asynch(null);
			}else{
				QUAMERA.QUAMERAConsole.WriteLine("Manager occupé");
			}   
		}
    	
    	void sendCongésToolStripMenuItem_Click(object sender, EventArgs e)
    	{
    		_managerManuel.sendConges();
    		QUAMERA.QUAMERAConsole.WriteLine("Congés envoyés");
    	}
    	
    	void askIndividuChangeToolStripMenuItem_Click(object sender, EventArgs e)
    	{
            if(!_managerAskLoadIndividu.isBusy()){
                _managerAskLoadIndividu.doTask_asynch(null);
			}else{
				QUAMERA.QUAMERAConsole.WriteLine("Une opération est en cours ...");
			} 
    	}
    	
    	void sendTestToolStripMenuItem_Click(object sender, EventArgs e)
    	{
    		_managerManuel.sendTest_GET();
    		MessageBox.Show("Terminé");
    	}
		
		void displayHelp(object sender, EventArgs e)
		{
			QUAMERA.FormWebBrowser.open("OCSSynchro_manuel.htm","Manuel d'aide");
		}
		
		void OCSSynchroForm_KeyDown(object sender, KeyEventArgs e)
		{
		    switch (e.KeyCode)
		    {
                case Keys.F1:
                    displayHelp(null,null);
                    break;
                 case Keys.F6: //envoi eleve (managers créés au démarrage de la synchronisation)
                    if(_managerSendEleves!=null) sendOneEleve_asynch();
		            break;
		        case Keys.F9: //récupérer les données web
                    if(_managerGetDatas!=null) toolStripMenuItem4_Click(null, null);
                    break; 
		    }
		}
		
		void envoyerLesjoursDeRésevationsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			_managerManuel.sendResasJours();
			MessageBox.Show("Terminé");
		}

		/// <summary>
		/// Vérifie s'il y a des changements de congés, résas jours
		/// </summary>
		void checkGeneralParamsAsynchToolStripMenuItem_Click(object sender, EventArgs e)
		{
            if(!_managerCheckGeneralParams.isBusy()){
                _managerCheckGeneralParams.doTask_asynch(null);
			}else{
				QUAMERA.QUAMERAConsole.WriteLine("Manager occupé");
			}   
		}
		
		void setEtabIDTo1ToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try{
				if(_managerCheckGeneralParams!=null){
					_managerCheckGeneralParams.setEtabIDTo1();
				}
				StatusLabelIDEtab.Text="IDWEB Etab. : "+_managerSendEleves.getIDEtab().ToString();
			}catch(Exception ex){
				QUAMERA.QUAMERAConsole.WriteLine(ex.Message);
			}
		}
		
		void sendEleveAsynchToolStripMenuItem_Click(object sender, EventArgs e)
		{
			sendEleveAsynch(sender, e);
		}
		
		void sedElevesSynchwhereToolStripMenuItem_Click(object sender, EventArgs e)
		{
			sendElevesGEtWhereToolStripMenuItem_Click(null,null);
		}
		
		void enregistrerUneResaWEBToolStripMenuItem_Click(object sender, EventArgs e)
		{
			MIVENIX.ResaInfos info=new MIVENIX.ResaInfos(); 
			info.individu=760;
			info.jourOfResa=DateTime.Now;
			info.jourReserved=DateTime.Now;
			_managerManuel.saveResaTest(info);
		}
		
		void menuControleur_stopreponseOK_Click(object sender, EventArgs e)
		{
			if (menuControleur_stopreponseOK.Text.ToLower().Contains("stop")){
				ProcessReponseSynchro.stopReponse();
				menuControleur_stopreponseOK.Text="Controleur test : START reponse OK";
			}else{
			    ProcessReponseSynchro.startReponse();
				menuControleur_stopreponseOK.Text="Controleur test : STOP reponse OK";
			}
		}
		
		void niveauDeLogToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try{
				QUAMERA.QUAMERAConsole.logLevel=(QUAMERA.QUAMERAConsole.LogLevel)QUAMERA.GetValueForm.getInt((int)QUAMERA.QUAMERAConsole.logLevel,"Niveau de log : "+QUAMERA.QUAMERAConsole.logLevel.ToString());
				QUAMERA.QUAMERAConsole.WriteLine("Niveau de log : "+QUAMERA.QUAMERAConsole.logLevel.ToString());
			}catch{}
		}
		
		void toolStripMenuItem2_Click_1(object sender, EventArgs e)
		{
			if(!_managerManuel.isBusy()){
				if(ConfigSynchro.config.activer_debug==1){
					_managerManuel.setDebugModeForWebSession(false);
					ConfigSynchro.config.activer_debug=0;
					MenuSessionDebug.Text="Passer session en mode debug";
					QUAMERA.QUAMERAConsole.WriteLine("Mode debug session désactivé");
				}else{
					_managerManuel.setDebugModeForWebSession(true);
					ConfigSynchro.config.activer_debug=1;
					MenuSessionDebug.Text="Sortir session du mode debug";
					QUAMERA.QUAMERAConsole.WriteLine("Mode debug session activé");
				}
			}else{
				MessageBox.Show("Manager occupé");
			}
		}

		void menuMaintenanceSet_Click(object sender, EventArgs e)
		{
			if(!_managerManuel.isBusy()){
				if(ConfigSynchro.config.activer_maintenance==1){
					_managerManuel.maintenanceMode(false);
					ConfigSynchro.config.activer_maintenance=0;
					menuMaintenanceSet.Text="Passer session en mode maintenance";
					QUAMERA.QUAMERAConsole.WriteLine("Mode maintenance session désactivé");
				}else{
					_managerManuel.maintenanceMode(true);
					ConfigSynchro.config.activer_maintenance=1;
					menuMaintenanceSet.Text="Sortir session du mode maintenance";
					QUAMERA.QUAMERAConsole.WriteLine("Mode maintenance session activé");
				}
			}else{
				MessageBox.Show("Manager occupé");
			}
		}

		void menuSendErreurHttpTest_Click(object sender, EventArgs e)
		{
			string testMessage="essai erreur http";
			if(QUAMERA.GetValueForm.getString(ref testMessage)){
			    SynchroManager.sendErrorToHttpServeur_static(testMessage);
			}
		}

		void menuSendPelmenoParams_Click(object sender, EventArgs e)
		{
			if(!_managerManuel.isBusy()){
			    _managerManuel.sendPelmenoParams(false);
				QUAMERA.QUAMERAConsole.WriteLine("Paramètres PelmenoParams envoyés");
			}else{
				MessageBox.Show("Manager occupé");
			}
		}
		
		void toolStripMenuItem9_Click(object sender, EventArgs e)
		{
			ProcessReponseSynchro.start(true);
		}
		
		void menuItemDisplaySolde_CheckedChanged(object sender, EventArgs e)
		{
			QUAMERA.QUAMERAConsole.WriteLine("Le solde des élèves sera affiché : nomprenom ; solde ; montant ; sousservice actif");
			ConfigSynchro.config.displaySolde=menuItemDisplaySolde.Checked;
		}
		
		void startXDebugToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if(ConfigSynchro.config.startXDebug){
				MessageBox.Show("X debug est déjà activer");
			}else{
				ConfigSynchro.config.startXDebug=true;
			}
		}
		
		void allerAuSiteWebToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if(SynchroDataLoader.etablissement!=null){
				System.Diagnostics.Process.Start("https://school-meals.example/index.php?etab="+SynchroDataLoader.etablissement.getIdWEB().ToString());
			}
		}

		void checkGeneralParams(object sender, EventArgs e)
		{
			SynchroManager manager=_managerCheckGeneralParams;
			if(!manager.isBusy()){
				manager.doTask_asynch(null);
			}else{
				QUAMERA.QUAMERAConsole.WriteLine("Requete 'CheckGeneralParams' déjà en cours ...");
			}
		}
		
		void toutLesParamètresToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if(!_managerManuel.isBusy()){
			    _managerManuel.sendPelmenoParams(true);
				QUAMERA.QUAMERAConsole.WriteLine("Paramètres PelmenoParams envoyés");
				_managerManuel.sendConges();
				QUAMERA.QUAMERAConsole.WriteLine("Congés envoyés");
				_managerManuel.sendResasJours();
				QUAMERA.QUAMERAConsole.WriteLine("Résas jours envoyés");
			}else{
				MessageBox.Show("Manager occupé");
			}
		}
		
		void récupérerDepuisSiteWEBToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if(!_managerManuel.isBusy()){
			    _managerManuel.getEtabInfos();
				QUAMERA.QUAMERAConsole.WriteLine("Etablissement infos récupérés");
			}else{
				MessageBox.Show("Manager occupé");
			}
		}
		
		void toolStripMenuItem11_Click(object sender, EventArgs e)
		{
            try{
                MIVENIX.DataConnectionOCS dataConnect=new MIVENIX.DataConnectionOCS();
                QUAMERA.QUAMERAConsole.WriteLine("Envoi d'un mail en mode assynchrone");
                MIVENIX.SendMailTest.SendMailOCS(dataConnect,true);
                QUAMERA.QUAMERAConsole.WriteLine("Envoi d'un mail en mode synchrone");
                MIVENIX.SendMailTest.SendMailOCS(dataConnect,false);
            }catch(Exception ex){
                QUAMERA.QUAMERAConsole.WriteLine("Erreur envoi mail "+ex.Message);
            }
		}

	}
}
