/*
 * Checks what a registered and an unregistered start build: the tray menu's four items, or no menu
 * and no settings window.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BlurScreen.Tests
{
    public class StartTests : DesktopTest
    {
        [Fact]
        public void RegisteredCopyHasTheTrayMenuAndAnUnregisteredOneNone()
        {
            var registered = StartControlPanel(true);
            Assert.Equal(new[] { "Start Blur", "Clear All", "Settings", "Exit" },
                registered.notifyIcon.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(item => item.Text));
            // Dispose frees hot key 0 only on Program.ControlPanel, which the second start
            // replaces, so the first panel's hot key is freed here.
            Program.UnregisterHotKey(registered.Handle, 0);

            var unregistered = StartControlPanel(false);
            Assert.Null(unregistered.notifyIcon.ContextMenuStrip);
            Assert.Null(unregistered.ObjBlurScreenSettings);
        }
    }
}
