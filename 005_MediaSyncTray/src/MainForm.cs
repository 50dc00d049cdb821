/*
 * Runs as a hidden tray window that owns the notification icon and its context menu, and answers
 * window messages sent by other processes. MainForm_OnRun starts the native MediaSyncApp layer and
 * its GUI, creates the SyncVolumeHandler and builds the localized menus; OnLoad then restores the
 * wait-for-new-devices state, starts the handler and shows the icon. Code on other threads adds
 * and removes connected-device entries through the public Invoke* methods, which run synchronously
 * on the UI thread. A one-time registration check runs when a device entry is added or the menu
 * opens, and a failed check leaves through the same exit path as the Exit item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MediaSync;
using MediaSync.Shared;
using static MediaSync.Shared.WindowsSystemInterop;
using IxveNo;
using System.IO;
using MediaSync.Shared.Types;
using static IxveNo.JalmeLor;
using DorbeLix.Interop;
using System.Windows.Media.Imaging;
using MediaSyncTray.Classes;
using System.Windows.Threading;
using System.Reflection;
using Common.Logging.Classes;
using MediaSync.Interop.Classes;


namespace MediaSyncTray
{
    /// <summary>
    /// Tray host form; its window procedure, menu handlers and device-list methods all share the
    /// handler and the two flags below.
    /// </summary>
    public class MainForm : MediaSyncTray.Classes.AshForm
    {
        static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Passed to FirstStartForm.DisplayDelayed when the registry reports a first start; the
        /// unit is whatever that method takes.
        /// </summary>
        const int FIRST_START_DIALOG_DISPLAY_DELAY = 60;

        /// <summary>
        /// Set before the registration check has its result, so the problem report and
        /// OnWindowShown run at most once per process, even when the check fails.
        /// </summary>
        private bool m_bShownHandled = false;
        /// <summary>
        /// Null until MainForm_OnRun creates it and null again after exit; OnLoad,
        /// setWaitForNewDevicesState and the session messages test for null before using it.
        /// </summary>
        private SyncVolumeHandler m_syncVolumeHandler = null;
        /// <summary>
        /// True only after InitStartup returned 0; it gates MediaSyncApp.ShutDown so shutdown runs
        /// once and never follows a failed startup.
        /// </summary>
        private bool m_bAppInitialized = false;
        #region Initialize

        /// <summary>
        /// Disposes the designer container, which owns the notify icon and the context menu strip.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.niExitStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.niManageDevicesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.notifyIconContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.niWaitForNewDevicesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.niConnectedDevicesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.niSettingsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.niLanguageMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.niMyPelmerelMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.niHelpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripSeparator niExitSeparator;
            niExitSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.notifyIconContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // niExitSeparator
            // 
            niExitSeparator.Name = "toolStripSeparator1";
            niExitSeparator.Size = new System.Drawing.Size(185, 6);
            // 
            // niExitStripMenuItem
            // 
            this.niExitStripMenuItem.Image = global::MediaSyncTray.Properties.Resources.icon_tray_menu_close;
            this.niExitStripMenuItem.Name = "niExitStripMenuItem";
            this.niExitStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.niExitStripMenuItem.Text = "Exit";
            this.niExitStripMenuItem.Click += new System.EventHandler(this.OnExitMenuItemClicked);
            // 
            // niManageDevicesMenuItem
            // 
            this.niManageDevicesMenuItem.Image = global::MediaSyncTray.Properties.Resources.icon_tray_menu_settings2;
            this.niManageDevicesMenuItem.Name = "niManageDevicesMenuItem";
            this.niManageDevicesMenuItem.Size = new System.Drawing.Size(159, 22);
            this.niManageDevicesMenuItem.Text = "Manage devices";
            this.niManageDevicesMenuItem.Click += new System.EventHandler(this.OnEditDeviceConfigurationsClicked);
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.notifyIconContextMenuStrip;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "notifyIcon";
            this.notifyIcon.Click += new System.EventHandler(this.OnNotifyIconClicked);
            // 
            // notifyIconContextMenuStrip
            // 
            this.notifyIconContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.niWaitForNewDevicesToolStripMenuItem,
            this.niConnectedDevicesMenuItem,
            this.niSettingsMenuItem,
            this.niMyPelmerelMenuItem,
            this.niHelpMenuItem,
            niExitSeparator,
            this.niExitStripMenuItem});
            this.notifyIconContextMenuStrip.Name = "notifyIconContextMenuStrip";
            this.notifyIconContextMenuStrip.Size = new System.Drawing.Size(189, 164);
            this.notifyIconContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuIsOpening);
            // 
            // niWaitForNewDevicesToolStripMenuItem
            // 
            this.niWaitForNewDevicesToolStripMenuItem.Image = global::MediaSyncTray.Properties.Resources.icon_tray_menu_uncheck;
            this.niWaitForNewDevicesToolStripMenuItem.Name = "niWaitForNewDevicesToolStripMenuItem";
            this.niWaitForNewDevicesToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.niWaitForNewDevicesToolStripMenuItem.Text = "Wait for new devices?";
            this.niWaitForNewDevicesToolStripMenuItem.Click += new System.EventHandler(this.OnWaitForNewDevicesClick);
            // 
            // niConnectedDevicesMenuItem
            // 
            this.niConnectedDevicesMenuItem.Enabled = false;
            this.niConnectedDevicesMenuItem.Image = global::MediaSyncTray.Properties.Resources.icon_tray_menu_settings;
            this.niConnectedDevicesMenuItem.Name = "niConnectedDevicesMenuItem";
            this.niConnectedDevicesMenuItem.Size = new System.Drawing.Size(188, 22);
            this.niConnectedDevicesMenuItem.Text = "Connnected Devices";
            // 
            // niSettingsMenuItem
            // 
            this.niSettingsMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.niLanguageMenuItem,
            this.niManageDevicesMenuItem});
            this.niSettingsMenuItem.Image = global::MediaSyncTray.Properties.Resources.icon_tray_menu_settings;
            this.niSettingsMenuItem.Name = "niSettingsMenuItem";
            this.niSettingsMenuItem.Size = new System.Drawing.Size(188, 22);
            this.niSettingsMenuItem.Text = "Settings";
            // 
            // niLanguageMenuItem
            // 
            this.niLanguageMenuItem.Image = global::MediaSyncTray.Properties.Resources.icon_tray_menu_language;
            this.niLanguageMenuItem.Name = "niLanguageMenuItem";
            this.niLanguageMenuItem.Size = new System.Drawing.Size(159, 22);
            this.niLanguageMenuItem.Text = "Language";
            this.niLanguageMenuItem.Click += new System.EventHandler(this.OnSettingsLanguageClicked);
            // 
            // niMyPelmerelMenuItem
            // 
            this.niMyPelmerelMenuItem.Image = global::MediaSyncTray.Properties.Resources.icon_tray_menu_myash;
            this.niMyPelmerelMenuItem.Name = "niMyPelmerelMenuItem";
            this.niMyPelmerelMenuItem.Size = new System.Drawing.Size(188, 22);
            this.niMyPelmerelMenuItem.Text = "My Pelmerel";
            this.niMyPelmerelMenuItem.Visible = false;
            // 
            // niHelpMenuItem
            // 
            this.niHelpMenuItem.Image = global::MediaSyncTray.Properties.Resources.icon_tray_menu_help;
            this.niHelpMenuItem.Name = "niHelpMenuItem";
            this.niHelpMenuItem.Size = new System.Drawing.Size(188, 22);
            this.niHelpMenuItem.Text = "Help";
            this.niHelpMenuItem.Visible = false;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "MediaSyncTrayMain";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.OnLoad);
            this.notifyIconContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ContextMenuStrip notifyIconContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem niWaitForNewDevicesToolStripMenuItem;
        public System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ToolStripMenuItem niExitStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem niManageDevicesMenuItem;
        private System.Windows.Forms.ToolStripMenuItem niMyPelmerelMenuItem;
        private System.Windows.Forms.ToolStripMenuItem niHelpMenuItem;
        private System.Windows.Forms.ToolStripMenuItem niSettingsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem niLanguageMenuItem;
        private System.Windows.Forms.ToolStripMenuItem niConnectedDevicesMenuItem;

        #endregion

        #region CTor

        /// <summary>
        /// Shrinks the window to 10x10 after the designer layout, and replaces the designer title
        /// with the one external apps search for.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();

            this.Width = 10;
            this.Height = 10;

            this.Text = AppHelper.TRAY_APP_HIDDEN_WINDOW_TITLE; // This title is searched for by external apps!

            // OnRun is raised by Run before the message loop starts.
            this.OnRun += new EventHandler(MainForm_OnRun);
            
        }
        #endregion
        #endregion

        #region WM command

        /// <summary>
        /// Each handled message except WM_CLOSE returns early, so Windows never sees default
        /// processing for it. WM_CLOSE runs the exit path and then still falls through to
        /// base.WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {            
            if (m.Msg == (int) Messages.WM_CLOSE)
            {
                log.Info("MainForm received WM_CLOSE");
                // Null sender and args are fine here because the exit handler reads neither.
                this.OnExitMenuItemClicked(null, null);
            }
            else if (m.Msg == (int)Messages.WM_QUERYENDSESSION)
            {
                // The reason flags in LParam are only logged; they do not change the handling.
                long nSessionEndReason = m.LParam.ToInt64();

                log.Info("MainForm received WM_QUERYENDSESSION -> Reason: " + nSessionEndReason);

                // Called on the UI thread, so Invoke on the current dispatcher runs the stop right
                // away, before the session end is agreed to.
                Dispatcher.CurrentDispatcher.Invoke((Action)(() => {
                    if ((m_syncVolumeHandler != null))
                    {
                        m_syncVolumeHandler.Stop();
                    }
                }));

                m.Result = new IntPtr(1); // agree to end session
                return;
            }
            else if (m.Msg == (int)Messages.WM_ENDSESSION)
            {
                bool bSessionEnding = (m.WParam.ToInt32() > 0); // true, if the session is being ended by the windows system
                long nSessionEndReason = m.LParam.ToInt64();

                log.Info("MainForm received WM_ENDSESSION -> " + 
                        bSessionEnding.ToString() + 
                        " / Reason: " + 
                        nSessionEndReason);

                // A WParam of zero means the session end was cancelled. The handler is restarted
                // only if it exists and is stopped, and the device list is emptied first so
                // entries from before the stop do not stay beside the new ones.
                if (!bSessionEnding)
                {
                    Dispatcher.CurrentDispatcher.Invoke((Action)(() => {
                        if ((m_syncVolumeHandler != null) && (m_syncVolumeHandler.IsRunning == false))
                        {
                            this.niConnectedDevicesMenuItem.DropDownItems.Clear();
                            m_syncVolumeHandler.Start();
                        }
                    }));
                }
                m.Result = IntPtr.Zero; // ignored due to message, however...
                return;
            }
            else if(m.Msg == (int)Messages.WM_MEDIASYNCTRAY_ALREADY_RUNNING)
            {
                // Another instance signalled that this one is already running, so this instance
                // shows the first-start form.
                log.Info("MainForm received WM_MEDIASYNCTRAY_ALREADY_RUNNING");
                MediaSyncTray.Forms.FirstStartForm.Display();
                m.Result = new IntPtr(1);
                return;
            }
            else if (m.Msg == (int)Messages.WM_MEDIASYNCTRAY_SEND_PROBLEM_REPORT)
            {
                log.Info("MainForm received WM_MEDIASYNCTRAY_SEND_PROBLEM_REPORT");
                // The logfile manager is reinitialized before the report is sent.
                Program.CurrentApplication.ReInitializeLogfileManager();
                MediaSyncTray.Classes.IxveNoHelper.SendProblemReportIfCrashesAreLogged(MediaSyncTray.Classes.IxveNoHelper.ProblemReports.Both);
                m.Result =new IntPtr(1);
                return;
            }
            else if (m.Msg == (int)Messages.WM_MEDIASYNCTRAY_GET_VERSION_FEATURES)
            {
                log.Info("MainForm received WM_MEDIASYNCTRAY_GET_VERSION_FEATURES");
                VersionFeatures versionFeatures = MediaSyncTray.Classes.IxveNoHelper.GetVersionFeatures();
                // The sender reads the feature flags as the numeric result of its SendMessage
                // call.
                m.Result = new IntPtr((int)versionFeatures);
                return;
                
            }
            else if (m.Msg == (int)Messages.WM_COPYDATA)
            {
                m.Result = IntPtr.Zero; // message discarded, however ...
                log.Info("MainForm received WM_COPYDATA");
                // WParam carries a menu ID and LParam points to a COPYDATASTRUCT; if either is
                // zero the message is only logged. A menu ID of 0 is therefore refused here.
                if (m.WParam != IntPtr.Zero && m.LParam != IntPtr.Zero)
                {
                    #region Read WM_COPYDATA message

                    try
                    {
                        COPYDATASTRUCT copyData = new COPYDATASTRUCT();
                        var copyDataType = copyData.GetType();

                        copyData = (COPYDATASTRUCT)m.GetLParam(copyDataType);

                        // Enum.Parse of a decimal string accepts values with no named member, so
                        // an unknown dwData such as 99 becomes (WM_COPYDATA_COMMAND)99 and ends in
                        // the unknown-command branch instead of throwing.
                        WM_COPYDATA_COMMAND command = (WM_COPYDATA_COMMAND)Enum.Parse(typeof(WM_COPYDATA_COMMAND), copyData.dwData.ToInt32().ToString());

                        if (command == WM_COPYDATA_COMMAND.OpenIxveNoTargetInBrowser)
                        {
                            #region Execute OpenIxveNoTargetInBrowser

                            log.Info("MainForm received WM_COPYDATA -> cmd OpenIxveNoTargetInBrowser");

                            // Only three menu IDs map to a web target; for every other ID
                            // webTarget stays empty and nothing is opened.
                            AinetMenuID menuID = (AinetMenuID)Enum.Parse(typeof(AinetMenuID), m.WParam.ToInt32().ToString());
                            string sAdditional = copyData.lpData;
                            string webTarget = "";

                            switch(menuID)
                            {
                                case AinetMenuID.BuyNow:
                                    webTarget = "buynow";
                                    break;
                                
                                case AinetMenuID.MoreDownloads:
                                    webTarget = "moredownloads";
                                    break;
                                
                                case AinetMenuID.Marketplace:
                                    webTarget = "marketplace";
                                    break;
                            }

                            // A result of 1 is returned only when a target was found and lpData is
                            // non-null; otherwise the result stays zero.
                            if(webTarget.Length > 0 && sAdditional != null)
                            {
                                log.Info("MainForm received WM_COPYDATA -> cmd OpenIxveNoTargetInBrowser: " + webTarget + " / " + sAdditional);

                                IxveNoManager.OpenWebTargetInBrowser2(webTarget, sAdditional);

                                m.Result = new IntPtr(1); // accept message
                            }
                            else
                            {
                                log.Info("MainForm received WM_COPYDATA -> no IxveNo Web target");
                            }

                            #endregion
                        }
                        else if (command == WM_COPYDATA_COMMAND.ExecuteIxveNoMenuItemId)
                        {
                            #region Execute ExecuteIxveNoMenuItemId
                            log.Info("MainForm received WM_COPYDATA -> cmd ExecuteIxveNoMenuItemId");

                            // A negative WParam is refused with AinetResult.Error before it is
                            // parsed as a menu ID.
                            if (m.WParam.ToInt32() < 0)
                            {
                                log.Info("MainForm received WM_COPYDATA -> cmd ExecuteIxveNoMenuItemId: wrong WParam");

                                m.Result = new IntPtr((int)AinetResult.Error);

                                return;
                            }

                            AinetMenuID ainetMenuID = (AinetMenuID)Enum.Parse(typeof(AinetMenuID), m.WParam.ToInt32().ToString());

                            // The separator ID cannot be executed and is refused the same way.
                            if (ainetMenuID == AinetMenuID.Seperator)
                            {
                                log.Info("MainForm received WM_COPYDATyA -> cmd ExecuteIxveNoMenuItemId: WParam Seperator");

                                m.Result = new IntPtr((int)AinetResult.Error);

                                return;
                            }

                            // The numeric AinetResult of the executed item is returned to the
                            // sender.
                            AinetResult result = IxveNoHelper.ExecuteIxveNoMenuID(ainetMenuID);

                            m.Result = new IntPtr((int)result);

                            #endregion
                        }
                        else
                        {
                            log.Info("MainForm received WM_COPYDATA -> unknown command (" + command.ToString() + ")");
                        }
                        
                    }
                    catch (Exception e)
                    {
                        // Any failure while marshalling or parsing is logged; the result then
                        // stays at the zero set on entry.
                        log.Info("MainForm received WM_COPYDATA -> error\n" + e.Message + "\n" + e.StackTrace);
                    }
                    #endregion
                }
                else
                {
                    log.Info("MainForm received WM_COPYDATA -> param zero");
                }

                // WM_COPYDATA never reaches base.WndProc, whatever branch was taken.
                return;


            }

            base.WndProc(ref m);
        }
        #endregion

        /// <summary>
        /// Start-up order matters. InitStartup must return 0 or an exception is thrown and
        /// m_bAppInitialized stays false, so exit later skips ShutDown. The language listener is
        /// registered next, then Init_GUI gets the product data and current language. The handler
        /// and updateSkin come last, so the menus are built only after the native layer is ready.
        /// </summary>
        protected void MainForm_OnRun(object sender, EventArgs e)
        {
            log.Info("MainForm_OnRun");

            log.Info("-> InitStartup");
            if (MediaSyncApp.InitStartup() != 0)
            {
                throw new Exception("Error during InitStartup");
            }

            m_bAppInitialized = true;

            AppHelper.registerForLanguageChanged(new EventHandler(EvmeNexManager_LanguageChanged));


            log.Info("-> Init_GUI");
            MediaSyncApp.Init_GUI(ProductInfo.ApplicationName,
                                  ProductInfo.ProductNumber,
                                  ProductInfo.UpdateVersionShort, 
                                  (int)(ProductInfo.VersionState) < 6,
                                  ProductInfo.WindowsRegistryKey, 
                                  DorbeLix.EvmeNexManager.CurrentLanguage.FullID);

            log.Info("-> SyncVolumeHandler");
            m_syncVolumeHandler = new SyncVolumeHandler(false);

            updateSkin();   

        }

        /// <summary>
        /// Rebuilds every menu text from Lang._(key, default) and refills the IxveNo-supplied
        /// submenus. It runs at start and after each language change, so every submenu is cleared
        /// before it is refilled to avoid duplicate entries.
        /// </summary>
        private void updateSkin()
        {
            log.Info("MainForm -> updateSkin");

            notifyIcon.Text = ProductInfo.ApplicationName;

            niWaitForNewDevicesToolStripMenuItem.Text = Lang._("MediaSyncTray.NotifyIcon.ContextMenu.ReactOnNewDevices", "React on new devices?");
            niConnectedDevicesMenuItem.Text = Lang._("MediaSyncTray.NotifyIcon.ContextMenu.ConnectedDevices", "Connected Devices");
            niSettingsMenuItem.Text = Lang._("MediaSyncTray.NotifyIcon.ContextMenu.Settings", "Settings");
            niLanguageMenuItem.Text = Lang._("MediaSyncTray.NotifyIcon.ContextMenu.EditLanguage", "Language");
            niManageDevicesMenuItem.Text = Lang._("MediaSyncTray.NotifyIcon.ContextMenu.EditDeviceConfigurations", "Manage devices");
            niHelpMenuItem.Text = Lang._("MediaSyncTray.NotifyIcon.ContextMenu.Help", "Help");
            niExitStripMenuItem.Text = Lang._("MediaSyncTray.NotifyIcon.ContextMenu.Exit", "Exit");
            niMyPelmerelMenuItem.Text = Lang._("MediaSyncTray.NotifyIcon.ContextMenu.MyPelmerel", "My Pelmerel");

            niMyPelmerelMenuItem.DropDownItems.Clear();
            IxveNoHelper.AddIxveNoContextMenuItems(this.niMyPelmerelMenuItem, AinetMenuType.MyPelmerel, false);
            // My Pelmerel is shown only when IxveNo added at least one entry.
            niMyPelmerelMenuItem.Visible = niMyPelmerelMenuItem.DropDownItems.Count > 0;

            // The two fixed items are added first, so they stay ahead of the IxveNo entries.
            niSettingsMenuItem.DropDownItems.Clear();
            niSettingsMenuItem.DropDownItems.Add(niLanguageMenuItem);
            niSettingsMenuItem.DropDownItems.Add(niManageDevicesMenuItem);
            IxveNoHelper.AddIxveNoContextMenuItems(this.niSettingsMenuItem, AinetMenuType.Settings, true);

            niHelpMenuItem.DropDownItems.Clear();
            IxveNoHelper.AddIxveNoContextMenuItems(this.niHelpMenuItem, AinetMenuType.Help, false);
            // Visibility is decided before the separator and About are added, so Help shows only
            // when IxveNo supplied entries. About alone keeps it hidden.
            niHelpMenuItem.Visible = niHelpMenuItem.DropDownItems.Count > 0;
            // The separator and About are appended even when Help stays hidden.
            addContextMenuSeparator(niHelpMenuItem);
            string about = Lang._("MediaSyncTray.NotifyIcon.ContextMenu.About", "About %PROGRAMNAME%");
            about = about.Replace("%PROGRAMNAME%", ProductInfo.ApplicationName);
            addContextMenuItem(niHelpMenuItem, about, MediaSyncTray.Properties.Resources.icon_tray_menu_about, new EventHandler(OnHelpAboutClicked), null);
        }

        /// <summary>
        /// A left click opens the context menu by calling NotifyIcon's non-public ShowContextMenu
        /// through reflection; a right click opens it through the ContextMenuStrip set in the
        /// designer.
        /// </summary>
        private void OnNotifyIconClicked(object sender, EventArgs e)
        {
            MouseEventArgs mouseEventArgs = (MouseEventArgs)e;
            if (mouseEventArgs.Button == MouseButtons.Left)
            {
                MethodInfo mi = typeof(NotifyIcon).GetMethod("ShowContextMenu", BindingFlags.Instance | BindingFlags.NonPublic);
                mi.Invoke(this.notifyIcon, null);
            }
        }

        /// <summary>
        /// Exit path shared by the menu, WM_CLOSE and failed registration checks. Dialogs close
        /// before the handler is disposed, and the field is nulled so later calls see no handler.
        /// ShutDown clears its flag first, so a second exit does not shut the native layer down
        /// twice.
        /// </summary>
        private void OnExitMenuItemClicked(object sender, EventArgs e)
        {
            log.Info("MainForm.OnExitMenuItemClicked");

            AppHelper.unregisterForLanguageChanged(new EventHandler(EvmeNexManager_LanguageChanged));

            ManageDevicesDialog.CloseIfOpen();
            HelpAboutDialog.CloseIfOpen();
            MediaSyncTray.Forms.FirstStartForm.CloseIfOpen();

            if (m_syncVolumeHandler != null)
            {
                m_syncVolumeHandler.Dispose();
            }
            m_syncVolumeHandler = null;

            if (m_bAppInitialized)
            {
                m_bAppInitialized = false;
                MediaSyncApp.ShutDown();
            }

            Application.Exit();
        }

        /// <summary>
        /// Language editing runs in a separate MediaSync process with "/EditLanguage". When that
        /// process exits, the main window is told to update only if updateLanguageIfNeeded reports
        /// a change.
        /// </summary>
        private void OnSettingsLanguageClicked(object sender, EventArgs e)
        {
            EventHandler exitCallback =
                new EventHandler((object s, EventArgs a) =>
                {
                    if (AppHelper.updateLanguageIfNeeded())
                    {
                        AppHelper.PostMessageToWindowWithTitle(MediaSyncProcess.MAIN_WINDOW_TITLE, Messages.WM_MEDIASYNC_UPDATE_LANGUAGE, IntPtr.Zero, IntPtr.Zero, true);
                    }
                }
            );

            MediaSyncProcess.Start("/EditLanguage", exitCallback);
        }

        private void OnHelpAboutClicked(object sender, EventArgs e)
        {
            HelpAboutDialog.OpenOrActivate();

        }

        /// <summary>
        /// SetProductLang runs before updateSkin rebuilds the IxveNo submenus; Invoke moves the
        /// rebuild onto the UI thread, since the event may arrive on another thread.
        /// </summary>
        private void EvmeNexManager_LanguageChanged(object sender, EventArgs e)
        {
            IxveNoManager.SetProductLang(DorbeLix.EvmeNexManager.CurrentLanguage.FullID);
            Invoke((MethodInvoker)updateSkin);
        }
        
        /// <summary>
        /// Without a handler the item is shown unchecked and disabled whatever the argument.
        /// Otherwise the handler flag is set and the check image follows it. The registry is not
        /// written here.
        /// </summary>
        private void setWaitForNewDevicesState(bool bIsWaitingForNewDevices)
        {
            if (m_syncVolumeHandler == null)
            {
                niWaitForNewDevicesToolStripMenuItem.Image = global::MediaSyncTray.Properties.Resources.icon_tray_menu_uncheck;
                niWaitForNewDevicesToolStripMenuItem.Enabled = false;
                return;
            }

            m_syncVolumeHandler.WaitForNewVolumes = bIsWaitingForNewDevices;

            if (bIsWaitingForNewDevices)
            {
                niWaitForNewDevicesToolStripMenuItem.Image = global::MediaSyncTray.Properties.Resources.icon_tray_menu_check;
                return;
            }

            niWaitForNewDevicesToolStripMenuItem.Image = global::MediaSyncTray.Properties.Resources.icon_tray_menu_uncheck;
        }

        /// <summary>
        /// The new state is the inverse of the handler's current flag and is saved to the registry
        /// before it is applied, so the next start restores it.
        /// </summary>
        private void OnWaitForNewDevicesClick(object sender, EventArgs e)
        {
            if (m_syncVolumeHandler == null)
            {
                return;
            }

            bool bNewState = !m_syncVolumeHandler.WaitForNewVolumes;

            log.Info("MainForm.OnWaitForNewDevicesClick -> " + (bNewState ? "true" : "false"));

            RegistryManager.TrayAppWaitsForNewDevices = bNewState;

            setWaitForNewDevicesState(bNewState);
        }

        /// <summary>
        /// The dialog opens only when no sync is running; otherwise the click does nothing.
        /// </summary>
        private void OnEditDeviceConfigurationsClicked(object sender, EventArgs e)
        {
            // Guard against manipulating devices WHILE syncing ...
            if (m_syncVolumeHandler.HasActiveSyncer == false)
            {
                ManageDevicesDialog.OpenOrActivate();
            }
        }

        /// <summary>
        /// BeginInvoke defers the work until Load has returned. If no handler exists, the default
        /// true is passed, and setWaitForNewDevicesState then disables the item anyway.
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() => {
                bool bWaitForNewDevices = true;

                if (m_syncVolumeHandler != null)
                {
                    bWaitForNewDevices = RegistryManager.TrayAppWaitsForNewDevices;
                }

                log.Info("MainForm.OnLoad -> set wait for Devices (" + bWaitForNewDevices.ToString() + ")");

                setWaitForNewDevicesState(bWaitForNewDevices);

                log.Info("MainForm.OnLoad -> start listener");

                if (m_syncVolumeHandler != null)
                    m_syncVolumeHandler.Start();

                // The tray icon appears only after the listener, if there is one, has started.
                notifyIcon.Visible = true;

                if (RegistryManager.IsFirstStart())
                {
                    MediaSyncTray.Forms.FirstStartForm.DisplayDelayed(FIRST_START_DIALOG_DISPLAY_DELAY);
                }
            }));
        }

        /// <summary>
        /// Example: with two devices listed and the Manage Devices dialog closed, the parent and
        /// both entries are enabled; with the dialog open all three are disabled. Manage devices is
        /// disabled while a sync is running.
        /// </summary>
        private void UpdateDeviceMenuItems()
        {
            bool bAreConnectedDevicesListed = niConnectedDevicesMenuItem.DropDownItems.Count > 0;
            
            niConnectedDevicesMenuItem.Enabled = 
                MediaSyncTray.Classes.ManageDevicesDialog.IsOpen ? false : bAreConnectedDevicesListed;

            if (bAreConnectedDevicesListed)
            {
                foreach (ToolStripMenuItem subItem in niConnectedDevicesMenuItem.DropDownItems)
                {
                    subItem.Enabled = niConnectedDevicesMenuItem.Enabled;
                }
            }

            niManageDevicesMenuItem.Enabled = !m_syncVolumeHandler.HasActiveSyncer;
        }

        /// <summary>
        /// Runs the refresh synchronously on the UI thread, so callers on other threads may use it.
        /// </summary>
        public void InvokeUpdateDeviceMenuItems()
        {
            Invoke((MethodInvoker)UpdateDeviceMenuItems);
        }

        /// <summary>
        /// Runs on the UI thread and blocks the caller until the entry is added. If the
        /// registration check fails, the application exits and false is returned without adding
        /// anything.
        /// </summary>
        public bool InvokeAddDeviceMenuItem(string sCaption,
            BitmapSource iconImage,
            EventHandler clickCallback,
            object tagObj)
        {
            return (bool)this.Invoke(
                new Func<string, BitmapSource, EventHandler, object, bool>(
                    (string sText, BitmapSource iconImageSource, EventHandler callback, object oTag) =>
                    {
                        log.Info("MainForm.InvokeAddDeviceMenuItem");

                        if (CheckRegistrationIfNeeded() == false)
                        {
                            log.Info("MainForm.InvokeAddDeviceMenuItem -> Expired Trial");
                            OnExitMenuItemClicked(this, new EventArgs());
                            return false;
                        }

                        // The WPF image is turned into a GDI+ bitmap, because ToolStrip items take
                        // System.Drawing images.
                        Bitmap iconBitmap = convertBitmapSourceToBitmap(iconImageSource);


                         // The tag is kept on the item so InvokeRemoveDeviceMenuItem can later
                         // match it to a device URI.
                         addContextMenuItem(niConnectedDevicesMenuItem, sText, iconBitmap, callback, oTag);
                         UpdateDeviceMenuItems();

                         return true;
                    }

                    
                ), new object[] {sCaption, iconImage, clickCallback, tagObj}
            );
        }

        /// <summary>
        /// Removes the first entry whose tag maps to the given URI and disposes its image and the
        /// item. Entries whose tag gives a null URI are skipped. The return right after Remove
        /// stops the foreach before it moves on over the changed collection.
        /// </summary>
        public void InvokeRemoveDeviceMenuItem(string sRemovedUri)
        {
            this.Invoke(new Action<string>((string sUri) => {

                foreach (ToolStripMenuItem eachMenuItem in niConnectedDevicesMenuItem.DropDownItems)
                {
                    string sCompareUri = m_syncVolumeHandler.getUriStringFromDeviceMenuItemTag(eachMenuItem.Tag);
                    if (sCompareUri == null)
                    {
                        continue;
                    }

                    if (sCompareUri != sRemovedUri)
                        continue;

                    niConnectedDevicesMenuItem.DropDownItems.Remove(eachMenuItem);
                    eachMenuItem.Image.Dispose();
                    eachMenuItem.Dispose();

                    UpdateDeviceMenuItems();

                    return;
                }
            }), new object[] { sRemovedUri });
        }

        /// <summary>
        /// Only the first call does work. It sends any logged crash reports, then passes the handle
        /// of a hidden helper form to OnWindowShown. On false the form is closed and false is
        /// returned. On true the main window handle is reset to zero before the form closes.
        /// </summary>
        public bool CheckRegistrationIfNeeded()
        {
            if (m_bShownHandled)
            {
                return true;
            }

            log.Info("MainForm.CheckRegistrationIfNeeded -> SendProblemReportIfCrashesAreLogged");

            IxveNoHelper.SendProblemReportIfCrashesAreLogged(IxveNoHelper.ProblemReports.Both);

            m_bShownHandled = true;

            MediaSyncTray.Forms.InvisibleIxveNoForm dummyForm = new MediaSyncTray.Forms.InvisibleIxveNoForm();

            log.Info("MainForm.CheckRegistrationIfNeeded -> call OnWindowShown");
            bool bOnWindowAllowsRun = MediaSync.Interop.Classes.MediaSyncApp.OnWindowShown(dummyForm.Handle);

            if (bOnWindowAllowsRun == false)
            {
                dummyForm.Close();
                dummyForm = null;

                log.Info("MainForm.CheckRegistrationIfNeeded -> Expired Trial");

                return false;
            }

            MediaSync.Interop.Classes.MediaSyncApp.SetMainWindowHandle(IntPtr.Zero);

            dummyForm.Close();
            dummyForm = null;

            return true;
        }


        /// <summary>
        /// A null parent is ignored.
        /// </summary>
        public static void addContextMenuSeparator(ToolStripMenuItem parentItem)
        {
            if (parentItem == null)
            {
                return;
            }

            parentItem.DropDownItems.Add(new ToolStripSeparator());
        }

        /// <summary>
        /// The new item raises clickCallback when clicked and carries tagId in Tag; a null parent
        /// is ignored.
        /// </summary>
        public static void addContextMenuItem(ToolStripMenuItem parentItem, string sCaption, Image icon, EventHandler clickCallback, object tagId)
        {
            if (parentItem == null)
            {
                return;
            }

            ToolStripMenuItem menuItem = new ToolStripMenuItem(sCaption, icon, clickCallback);
            menuItem.Tag = tagId;
            parentItem.DropDownItems.Add(menuItem);
        }

        /// <summary>
        /// Converts by writing the source as a PNG into memory and building the GDI+ Bitmap from
        /// that stream.
        /// </summary>
        public static Bitmap convertBitmapSourceToBitmap(BitmapSource sourceBitmapSource)
        {
            Bitmap bitmap;
            MemoryStream outStream = new MemoryStream(); // kept open for the bitmap's lifetime
            {
                BitmapEncoder enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(sourceBitmapSource));
                enc.Save(outStream);
                bitmap = new Bitmap(outStream);
            }

            return bitmap;
        }

        /// <summary>
        /// Each time the menu opens, the registration check runs on the UI thread; if it fails, the
        /// application exits and the opening is cancelled.
        /// </summary>
        private void OnContextMenuIsOpening(object sender, CancelEventArgs e)
        {
            bool bCanceled = (bool)this.Invoke(new Func<bool>(() => {
                if (CheckRegistrationIfNeeded() == false)
                {
                    log.Info("MainForm.OnNotifyIconClicked -> Expired Trial");
                    OnExitMenuItemClicked(this, new EventArgs());
                    return true;
                }

                return false;
            }));

            if (bCanceled)
            {
                e.Cancel = true;
            }
        }
    }
}
