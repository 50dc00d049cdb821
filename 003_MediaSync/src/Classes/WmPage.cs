/*
 * Base page that reacts to window messages forwarded by its hosting window. WM_CLOSE only marks
 * the page as shutting down and returns false, so others still process the message; a
 * device-disconnect message shuts the application down once and is reported as handled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MediaSync.Shared;

namespace MediaSync.Classes
{
    public class WmPage : Page
    {
        private static ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Set by either message; it stops Shutdown from being called a second time.
        /// </summary>
        protected bool DidApplicationShutDown = false;

        public WmPage()
        {            
            this.Title = ProductInfo.ApplicationName;
            this.WindowTitle = ProductInfo.ApplicationName;
        }

        // returns True, if the message was handled and nobody else should process it
        public virtual bool OnReceiveMessage(int msg, IntPtr wParam, IntPtr lParam)
        {
            if (msg == (int)WindowsSystemInterop.Messages.WM_CLOSE)
            {
                log.Info("WmPage.OnReceiveMessage -> WM_CLOSE");
                DidApplicationShutDown = true;
                return false;
            }

            if (msg == (int)WindowsSystemInterop.Messages.WM_MEDIASYNC_DEVICE_DISCONNECTED)
            {
                log.Info("WmPage.OnReceiveMessage -> WM_MEDIASYNC_DEVICE_DISCONNECTED");
                // Skipped after WM_CLOSE, because the application is already closing then.
                if (DidApplicationShutDown == false)
                {
                    DidApplicationShutDown = true;
                    Application.Current.Shutdown();
                }
                return true;
            }
            return false;
        }
    }
}
