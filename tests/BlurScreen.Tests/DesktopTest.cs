using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BlurScreen.Properties;
using Microsoft.Win32;

namespace BlurScreen.Tests
{
    /// <summary>
    /// Base of the tests that run the program's windows on the X display: each starts from the
    /// default settings and puts back the licence value, the settings and the shortcuts file that
    /// it found.
    /// </summary>
    public abstract class DesktopTest : IDisposable
    {
        private readonly object oldRegistered = Registry.CurrentUser.OpenSubKey("Software\\BlurScreen")?.GetValue("bReg");
        private readonly int oldIntensity = Settings.Default.BlurIntensity;
        private readonly string oldShortcuts = File.Exists(ShortcutToolTips.ShortCutConfigFile)
            ? File.ReadAllText(ShortcutToolTips.ShortCutConfigFile) : null;

        protected DesktopTest()
        {
            Settings.Default.BlurIntensity = 5;
            ShortcutToolTips.Instance.SetDefault();
        }

        protected static void SetRegistered(string value)
        {
            Registry.CurrentUser.CreateSubKey("Software\\BlurScreen").SetValue("bReg", value);
        }

        /// <summary>
        /// Starts the control panel the way Program.Main does.
        /// </summary>
        protected static ControlPanel StartControlPanel(bool registered)
        {
            SetRegistered(registered ? "1" : "0");
            Program.CreateControlPanel();
            return Program.ControlPanel;
        }

        protected static void Xdotool(string arguments, bool wait = true)
        {
            var process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false });
            if (wait)
                process.WaitForExit();
        }

        /// <summary>
        /// Pumps the window messages until the condition holds or the time is up.
        /// </summary>
        protected static bool PumpUntil(Func<bool> condition, int milliseconds = 10000)
        {
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return condition();
        }

        /// <summary>
        /// Runs the action; meanwhile, within the time given, closes the first window that matches
        /// (a modal one included) and tells whether one did.
        /// </summary>
        protected static bool ClosesWindow(Func<Form, bool> match, Action action, int milliseconds = 10000)
        {
            Form found = null;
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    found = found ?? Application.OpenForms.Cast<Form>().FirstOrDefault(match);
                    found?.Close();
                };
                timer.Start();
                action();
                PumpUntil(() => found != null, milliseconds);
            }
            return found != null;
        }

        public void Dispose()
        {
            // Frees the hot keys of this test's control panel for the next one.
            var panel = Program.ControlPanel;
            Program.UnregisterHotKey(panel?.Handle ?? IntPtr.Zero, 0);
            if (panel?.ObjBlurScreenSettings != null)
            {
                Program.UnregisterHotKey(panel.ObjBlurScreenSettings.Handle, 1);
                Program.UnregisterHotKey(panel.ObjBlurScreenSettings.Handle, 2);
            }

            using (var key = Registry.CurrentUser.CreateSubKey("Software\\BlurScreen"))
            {
                if (oldRegistered == null)
                    key.DeleteValue("bReg", false);
                else
                    key.SetValue("bReg", oldRegistered);
                key.Flush();
            }
            Settings.Default.BlurIntensity = oldIntensity;
            Settings.Default.Save();
            if (oldShortcuts == null)
            {
                File.Delete(ShortcutToolTips.ShortCutConfigFile);
                ShortcutToolTips.Instance.SetDefault();
            }
            else
            {
                File.WriteAllText(ShortcutToolTips.ShortCutConfigFile, oldShortcuts);
                ShortcutToolTips.Load();
            }
        }
    }
}
