/*
 * A Windows Forms form whose Run raises the OnRun event, if any handler is attached, and then runs
 * the form's message loop.
 */
using System;
using System.Windows.Forms;

namespace MediaSyncTray.Classes
{
  public class AshForm : Form
  {
    public AshForm()
    {
    }
   
    protected event EventHandler OnRun;

    public void Run(object sender, EventArgs e)
    {
      if (this.OnRun != null)
      {
        this.OnRun(sender, e);
      }

      Application.Run(this);
    }
    
  }
}
