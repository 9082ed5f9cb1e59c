/*
 * Shows a balloon tip from the control panel's tray icon, creating the control panel first when
 * Program.ControlPanel is null. The overloads that take only text use the ApplicationName setting
 * as the title, and the Force variants run the same steps as ShowNotification.
 */
#region

using System.Windows.Forms;
using BlurScreen.Properties;

#endregion

namespace BlurScreen.Handlers;

internal sealed class Notification {
    public static void ShowNotification(string text, int timeout = 10000) {
        ShowNotification(Settings.Default.ApplicationName, text, timeout);
    }

    internal static void ShowNotification(string title, string text, int timeout = 10000) {
        // If no control panel exists yet, one is created before its icon is used.
        if (Program.ControlPanel == null) {
            Program.CreateControlPanel();
        }

        // The icon is made visible before ShowBalloonTip is called. The timeout is in
        // milliseconds, 10 seconds by default.
        ControlPanel.Instance.notifyIcon.Visible = true;
        ControlPanel.Instance.notifyIcon.BalloonTipIcon = ToolTipIcon.Info;
        ControlPanel.Instance.notifyIcon.BalloonTipText = text;
        ControlPanel.Instance.notifyIcon.BalloonTipTitle = title;
        ControlPanel.Instance.notifyIcon.ShowBalloonTip(timeout);
    }

    public static void ForceShowNotification(string text, int timeout = 10000) {
        ForceShowNotification(Settings.Default.ApplicationName, text, timeout);
    }

    internal static void ForceShowNotification(string title, string text, int timeout = 10000) {
        if (Program.ControlPanel == null) {
            Program.CreateControlPanel();
        }

        ControlPanel.Instance.notifyIcon.Visible = true;
        ControlPanel.Instance.notifyIcon.BalloonTipIcon = ToolTipIcon.Info;
        ControlPanel.Instance.notifyIcon.BalloonTipText = text;
        ControlPanel.Instance.notifyIcon.BalloonTipTitle = title;
        ControlPanel.Instance.notifyIcon.ShowBalloonTip(timeout);
    }

    public static void Close()
    {
        Program.ControlPanel.Dispose();
    }
}
