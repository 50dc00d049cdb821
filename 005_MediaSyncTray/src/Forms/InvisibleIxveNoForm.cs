using System.Windows.Forms;

namespace MediaSyncTray.Forms
{
	/// <summary>
	/// Never shown: it only gives the registration check (MediaSyncApp.OnWindowShown) a window
	/// handle.
	/// </summary>
	public class InvisibleIxveNoForm : Form
	{
	}
}
