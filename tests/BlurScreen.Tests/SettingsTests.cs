/*
 * Drives the settings window and its hot keys through real key presses that xdotool sends to the
 * display. A shortcut counts as working when it opens a capture screen, which ClosesWindow then
 * closes so the modal run ends. The last test instead feeds hot key messages straight to a
 * KeyboardHook.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using BlurScreen.Forms;
using BlurScreen.Properties;
using Xunit;

namespace BlurScreen.Tests
{
    public class SettingsTests : DesktopTest
    {
        private static bool OpensCaptureScreen(string keys, int milliseconds = 10000)
        {
            return ClosesWindow(form => form is CaptureScreenForm, () => Xdotool("key " + keys), milliseconds);
        }

        [Fact]
        public void DefaultShortcutsStartBlurAndClearAll()
        {
            var panel = StartControlPanel(true);
            Assert.True(OpensCaptureScreen("ctrl+b"));

            var patch = new FormBlurArea();
            panel.p_BlurForms.Add(patch);
            patch.Show();
            Xdotool("key ctrl+k");
            Assert.True(PumpUntil(() => patch.IsDisposed));
        }

        [Fact]
        public void SavedShortcutAndIntensityReplaceTheOldOnesAndOutliveARestart()
        {
            var settings = StartControlPanel(true).ObjBlurScreenSettings;
            settings.Show();
            settings.textStartBlur.Text = "Control + J";
            settings.numericBlurIntensity.Value = 15;
            settings.buttonSave.PerformClick();

            Assert.False(settings.Visible);
            Assert.True(OpensCaptureScreen("ctrl+j"));
            // An expected miss only ends at the timeout, so the wait is cut to 1.5 seconds.
            Assert.False(OpensCaptureScreen("ctrl+b", 1500));

            // What a restart reads.
            Settings.Default.Reload();
            ShortcutToolTips.Load();
            // A fresh window shows what was stored, because Show raises OnVisibleChanged, which
            // reloads the fields.
            using (var restarted = new BlurScreenSettings())
            {
                restarted.Show();
                Assert.Equal("Control + J", restarted.textStartBlur.Text);
                Assert.Equal(15, restarted.numericBlurIntensity.Value);
            }

            // An empty file, as an interrupted save leaves, reads as the defaults.
            File.WriteAllText(ShortcutToolTips.ShortCutConfigFile, "");
            ShortcutToolTips.Load();
            Assert.Equal("Control + B", ShortcutToolTips.StartBlurShortcut);
        }

        [Fact]
        public void AShortcutWithoutAReadableKeyIsRefusedAndNothingIsSaved()
        {
            var settings = StartControlPanel(true).ObjBlurScreenSettings;
            settings.Show();
            settings.textStartBlur.Text = "";
            settings.numericBlurIntensity.Value = 15;

            Assert.True(ClosesWindow(form => form.Text == "BlurScreen", () => settings.buttonSave.PerformClick()));
            // 5 is the intensity DesktopTest sets before each test, so an unchanged value shows
            // nothing was saved.
            Assert.Equal(5, Settings.Default.BlurIntensity);
            Assert.Equal("Control + B", ShortcutToolTips.StartBlurShortcut);
            Assert.True(OpensCaptureScreen("ctrl+b"));
        }

        [Fact]
        public void KeyboardHookNamesTheOperationOfTheShortcutKeyAndIgnoresOtherKeysAndMessages()
        {
            var hook = new KeyboardHook(IntPtr.Zero);
            var operations = new List<HotKeyEventArgs.OPERATION_TODO>();
            hook.HotKeyPressed += (sender, e) => operations.Add(e.nOperation);

            // 0x0312 is WM_HOTKEY and 0x0100 is WM_KEYDOWN; J is not a default shortcut and the
            // key-down is not a hot key, so only B and K should name an operation.
            foreach (var (msg, key) in new[] { (0x0312, Keys.B), (0x0312, Keys.K), (0x0312, Keys.J), (0x0100, Keys.B) })
            {
                // The lParam holds the key in its high word and the modifiers in its low word:
                // Keys.B is 66, so it becomes 66 << 16 | 2 = 0x420002, with 2 standing for
                // Control.
                var message = Message.Create(IntPtr.Zero, msg, IntPtr.Zero, new IntPtr((int)key << 16 | 2));
                hook.WndProc(ref message);
            }

            Assert.Equal(new[] { HotKeyEventArgs.OPERATION_TODO.START_BLUR, HotKeyEventArgs.OPERATION_TODO.CLEAR_ALL },
                operations.ToArray());
        }
    }
}
