using System;
using System.Windows.Forms;

namespace OCSSynchro
{
	/// <summary>Ecarts de Mono (Windows Forms sous X11) que la fenêtre principale ne supporte pas.</summary>
	partial class OCSSynchroForm
	{
		static readonly bool _mono = Type.GetType("Mono.Runtime") != null;
		bool _inFormClosing;

		/// <summary>
		/// Sous Mono, changer ShowInTaskbar recrée la fenêtre ; Mono voit une fenêtre pas encore affichée comme
		/// réduite, donc Form_Resize le change pendant l'affichage de la fenêtre, et la recréer là bloque le
		/// programme. Sous Mono la fenêtre reste donc dans la barre des tâches.
		/// </summary>
		new bool ShowInTaskbar
		{
			get { return base.ShowInTaskbar; }
			set { if (!_mono) base.ShowInTaskbar = value; }
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			_inFormClosing = true;
			try { base.OnFormClosing(e); }
			finally { _inFormClosing = false; }
		}

		/// <summary>
		/// Form_FormClosing annule la fermeture puis rappelle Close pour la fermeture réelle (arrêt du contrôleur,
		/// redémarrage). Sous Mono un Close appelé pendant FormClosing est sans effet : il est donc fait juste après.
		/// </summary>
		new void Close()
		{
			if (_mono && _inFormClosing) BeginInvoke(new MethodInvoker(base.Close));
			else base.Close();
		}
	}
}
