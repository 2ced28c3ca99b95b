using System;

namespace OCSSynchro
{
	partial class OCSSynchroForm
	{
		/// <summary>
		/// Sous Mono, changer ShowInTaskbar recrée la fenêtre ; Mono voit une fenêtre pas encore affichée comme
		/// réduite, donc Form_Resize le change pendant l'affichage de la fenêtre, et la recréer là bloque le
		/// programme. Sous Mono la fenêtre reste donc dans la barre des tâches.
		/// </summary>
		new bool ShowInTaskbar
		{
			get { return base.ShowInTaskbar; }
			set { if (Type.GetType("Mono.Runtime") == null) base.ShowInTaskbar = value; }
		}
	}
}
