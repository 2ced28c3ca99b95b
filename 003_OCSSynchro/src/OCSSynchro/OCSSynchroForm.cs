using System.Windows.Forms;
using QUAMERA;

namespace OCSSynchro
{
	/// <summary>
	/// Fenêtre principale du serveur de synchronisation.
	/// </summary>
	public partial class OCSSynchroForm : Form
	{

	}
}
