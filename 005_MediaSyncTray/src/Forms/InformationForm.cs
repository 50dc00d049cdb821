/*
 * Shows a borderless notice popup in the bottom-right corner of the primary screen's work area.
 * The title and body text come from caller-supplied delegates, with %PROGRAMNAME% replaced by the
 * application name. Content refreshes on load and again whenever the language-changed event fires.
 * The form subscribes to that event on load and unsubscribes on closing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DorbeLix;
using DorbeLix.Interop;
using MediaSync;
using MediaSyncTray.Properties;

namespace MediaSyncTray.Forms
{
	public class InformationForm : Form
	{
		private IContainer components;
		private Label textBox;
		private PictureBox closeButton;
		private Label titleBox;

		public event GetTextDelegate OnGetText;
		public event GetTextDelegate OnGetTitle;
		public delegate string GetTextDelegate();

		public InformationForm(FormSize mode)
		{
			this.InitializeComponent();
			// Normal shrinks the designer's 414x195 layout to 414x165, with a shorter background
			// and text cap. Larger keeps the designer values.
			if (mode == FormSize.Normal)
			{
				this.textBox.MaximumSize = new Size(230, 90);
				this.ClientSize = new Size(414, 165);
				this.BackgroundImage = Resources.first_start_dialog_background;
			}
			// Runs after sizing so the chosen mode's size is used. With no border, Size equals
			// ClientSize, so on a 1920-wide work area the left edge is 1920-2-414=1504.
			this.Location = new Point(Screen.PrimaryScreen.WorkingArea.Right - 2 - this.Size.Width, Screen.PrimaryScreen.WorkingArea.Bottom - 2 - this.Size.Height);
		}

		public void UpdateContent()
		{
			// With no title delegate, the localized default title is used. With no text delegate,
			// the body is left empty.
			if (this.OnGetTitle == null)
				this.titleBox.Text = Lang._("MediaSyncTray.InformationForm.Title", "Information");
			else
				this.titleBox.Text = this.OnGetTitle().Replace("%PROGRAMNAME%", ProductInfo.ApplicationName);
			if (this.OnGetText == null)
			{
				this.textBox.Text = "";
			}
			else
			{
				this.textBox.Text = this.OnGetText().Replace("%PROGRAMNAME%", ProductInfo.ApplicationName);
			}
		}

		private void OnLoad(object sender, EventArgs e)
		{
			this.UpdateContent();
			EvmeNexManager.LanguageChanged += new EventHandler(this.EvmeNexManager_LanguageChanged);
		}

		private void OnClosing(object sender, FormClosingEventArgs e)
		{
			// The event is static, so unsubscribing stops it from keeping the closed form alive.
			EvmeNexManager.LanguageChanged -= new EventHandler(this.EvmeNexManager_LanguageChanged);
		}

		private void EvmeNexManager_LanguageChanged(object sender, EventArgs e)
		{
			// Invoke runs the refresh on the form's thread and blocks until it finishes.
			this.Invoke(new MethodInvoker(this.UpdateContent));
		}

		private void closeButton_OnMouseDown(object sender, MouseEventArgs e)
		{
			this.closeButton.Image = Resources.first_start_dialog_close_pressed;
		}

		private void closeButton_OnMouseUp(object sender, MouseEventArgs e)
		{
			this.Close();
		}

		private void closeButton_OnMouseEnter(object sender, EventArgs e)
		{
			this.closeButton.Image = Resources.first_start_dialog_close_hover;
		}

		private void closeButton_OnMouseLeave(object sender, EventArgs e)
		{
			this.closeButton.Image = Resources.first_start_dialog_close_normal;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
				this.components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.textBox = new Label();
			this.closeButton = new PictureBox();
			this.titleBox = new Label();
			((ISupportInitialize) this.closeButton).BeginInit();
			this.SuspendLayout();
			this.textBox.AutoSize = true;
			this.textBox.BackColor = Color.FromArgb(238, 238, 238);
			this.textBox.Font = new Font("Segoe UI", 9.75f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
			this.textBox.ForeColor = Color.FromArgb(64, 64, 64);
			this.textBox.Location = new Point(173, 60);
			this.textBox.Margin = new Padding(0);
			this.textBox.MaximumSize = new Size(230, 120);
			this.textBox.Name = "textBox";
			this.textBox.Size = new Size(32, 17);
			this.textBox.TabIndex = 1;
			this.textBox.Text = "Text";
			this.closeButton.BackColor = Color.Transparent;
			this.closeButton.Cursor = Cursors.Hand;
			this.closeButton.Image = Resources.first_start_dialog_close_normal;
			this.closeButton.Location = new Point(388, 6);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new Size(19, 19);
			this.closeButton.TabIndex = 0;
			this.closeButton.TabStop = false;
			this.closeButton.MouseDown += new MouseEventHandler(this.closeButton_OnMouseDown);
			this.closeButton.MouseEnter += new EventHandler(this.closeButton_OnMouseEnter);
			this.closeButton.MouseLeave += new EventHandler(this.closeButton_OnMouseLeave);
			this.closeButton.MouseUp += new MouseEventHandler(this.closeButton_OnMouseUp);
			this.titleBox.BackColor = Color.FromArgb(64, 64, 64);
			this.titleBox.Font = new Font("Segoe UI Semibold", 12.75f, FontStyle.Bold, GraphicsUnit.Point, (byte) 0);
			this.titleBox.ForeColor = Color.White;
			this.titleBox.Location = new Point(12, 12);
			this.titleBox.Name = "titleBox";
			this.titleBox.Size = new Size(220, 23);
			this.titleBox.TabIndex = 2;
			this.titleBox.Text = "Information";
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.Magenta;
			this.BackgroundImage = Resources.first_start_dialog_background_large;
			this.ClientSize = new Size(414, 195);
			this.Controls.Add(this.titleBox);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.textBox);
			this.FormBorderStyle = FormBorderStyle.None;
			this.Icon = Resources.icon_sync;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InformationForm";
			this.StartPosition = FormStartPosition.Manual;
			this.Text = "Pelmerel Media Sync Information";
			this.TransparencyKey = Color.Magenta;
			this.FormClosing += new FormClosingEventHandler(this.OnClosing);
			this.Load += new EventHandler(this.OnLoad);
			((ISupportInitialize) this.closeButton).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		public enum FormSize
		{
			Normal,
			Larger,
		}
	}
}
