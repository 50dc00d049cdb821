using System.Windows.Forms;
using DorbeLix.Interop;

namespace MediaSyncTray.Forms
{
	/// <summary>
	/// The information form of the first start (and of a second start of the tray): at most one.
	/// </summary>
	public static class FirstStartForm
	{
		private static InformationForm m_form;
		private static Timer m_delayTimer;

		public static void Display()
		{
			if (m_form != null)
			{
				m_form.Activate();
				return;
			}

			m_form = new InformationForm(InformationForm.FormSize.Normal);
			m_form.OnGetTitle += () => Lang._("MediaSyncTray.FirstStartForm.Title", "Welcome");
			m_form.OnGetText += () => Lang._("MediaSyncTray.FirstStartForm.Text", "%PROGRAMNAME% now runs in the notification area. Connect a device to copy its new files.");
			m_form.FormClosed += (s, e) => m_form = null;
			m_form.Show();
		}

		/// <summary>
		/// Must be called on the UI thread; the form appears there after the given seconds.
		/// </summary>
		public static void DisplayDelayed(int nSeconds)
		{
			m_delayTimer = new Timer();
			m_delayTimer.Interval = nSeconds * 1000;
			m_delayTimer.Tick += (s, e) => { m_delayTimer.Stop(); Display(); };
			m_delayTimer.Start();
		}

		public static void CloseIfOpen()
		{
			if (m_delayTimer != null)
				m_delayTimer.Stop();
			if (m_form != null)
				m_form.Close();
		}
	}
}
