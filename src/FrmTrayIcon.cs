#region
using System;
using System.Drawing;
using System.Windows.Forms;
#endregion

namespace CydaVan.v3.Enterprise
{
    /// <summary>
    /// The tray icon and its menu. The form itself is never shown: its handle lets calls from the
    /// other threads run on the window's thread.
    /// </summary>
    public class FrmTrayIcon : Form
    {
        private NotifyIcon notifyIcon = new NotifyIcon();
        private MenuItem mnuAllOnline, mnuAllOffline;
        public MenuItem mnuRegister;

        public FrmTrayIcon()
        {
            mnuAllOnline = new MenuItem("Sign in all", delegate { CydaVanApp.AllOnline(); });
            mnuAllOffline = new MenuItem("Sign out all", delegate { CydaVanApp.AllOffline(); });
            mnuRegister = new MenuItem("Register", delegate { CydaVanApp.showFrmRegister(); });
            notifyIcon.ContextMenu = new ContextMenu(new MenuItem[] {
                new MenuItem("Show", delegate { CydaVanApp.showMainWindow(); }),
                mnuAllOnline, mnuAllOffline, mnuRegister,
                new MenuItem("Exit", delegate { CydaVanApp.exitApp(); }) });
            notifyIcon.DoubleClick += delegate { CydaVanApp.showMainWindow(); };
            // No art: a blank placeholder icon.
            notifyIcon.Icon = Icon.FromHandle(new Bitmap(16, 16).GetHicon());
            notifyIcon.Text = CydaVanApp.AppName;
            notifyIcon.Visible = true;
            CreateHandle();
        }

        private void setText(string text)
        {
            if (InvokeRequired)
                BeginInvoke((MethodInvoker)delegate { setText(text); });
            else
                notifyIcon.Text = text;
        }

        public void checkCanAllSign()
        {
            mnuAllOnline.Enabled = CydaVanApp.OfflineTeams.Count > 0;
            mnuAllOffline.Enabled = CydaVanApp.OnlineTeams.Count + CydaVanApp.ConnectingTeams.Count > 0;
            setText(CydaVanApp.AppName + " - " + CydaVanApp.OnlineTeams.Count + " online");
        }

        public void setConnectingState(long times)
        {
            if (CydaVanApp.ConnectingTeams.Count > 0)
                setText(CydaVanApp.AppName + " - signing in" + new String('.', (int)(times % 4)));
        }

        public void setIsRegisted(bool registed)
        {
            mnuRegister.Visible = !registed;
        }

        public void exitApp()
        {
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
        }
    }
}
