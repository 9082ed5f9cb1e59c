/*
 * Two desktop tests: one starts the control panel, sends the Print key through xdotool and asserts
 * ClosesWindow reports a CaptureScreenForm; the other shows a borderless patch with a known image
 * above other windows and checks that a native desktop capture of its rectangle matches it pixel
 * for pixel.
 */
using System;
using System.Drawing;
using BlurScreen.Forms;
using Xunit;

namespace BlurScreen.Tests
{
    public class Win32StandInTests : DesktopTest
    {
        [Fact]
        public void PrintScreenOpensTheCaptureScreen()
        {
            StartControlPanel(true);
            Assert.True(ClosesWindow(form => form is CaptureScreenForm, () => Xdotool("key Print")));
        }

        [Fact]
        public void APatchShownThroughShowWindowIsOnScreenAndANativeCaptureReadsItBack()
        {
            // The red background with blue top-right and lime bottom-left quadrants makes the
            // image asymmetric, so a mirrored or shifted capture fails the comparison.
            var pattern = new Bitmap(80, 60);
            using (var graphics = Graphics.FromImage(pattern))
            {
                graphics.Clear(Color.Red);
                graphics.FillRectangle(Brushes.Blue, 40, 0, 40, 30);
                graphics.FillRectangle(Brushes.Lime, 0, 30, 40, 30);
            }
            var bounds = new Rectangle(200, 150, 80, 60);
            using (var patch = new FormBlurArea { FormBorderStyle = System.Windows.Forms.FormBorderStyle.None, StartPosition = System.Windows.Forms.FormStartPosition.Manual, Bounds = bounds, BackgroundImage = pattern })
            {
                // Handle -1 requests topmost placement, and the flags keep position and size and
                // avoid activation.
                Assert.True(Win32.SetWindowPos(patch.Handle, new IntPtr(-1), 0, 0, 0, 0,
                    SetWindowPosFlags.SWP_NOACTIVATE | SetWindowPosFlags.SWP_NOMOVE | SetWindowPosFlags.SWP_NOSIZE));
                Assert.True(patch.TopMost);

                Win32.ShowWindow(patch.Handle, 5);
                Assert.True(patch.Visible);

                Bitmap captured = null;
                // The predicate assigns captured, so the last polled capture is kept for the
                // resolution check.
                Assert.True(PumpUntil(() => SamePixels(pattern,
                    captured = (Bitmap)CaptureScreenForm.CaptureRectangleNativeMJ(Win32.GetDesktopWindow(), bounds))));
                Assert.Equal(Program.screenDPI, (int)captured.HorizontalResolution);
            }
        }

        private static bool SamePixels(Bitmap expected, Bitmap actual)
        {
            // This loops over the expected size only and requires exact ARGB matches, so a smaller
            // actual image makes GetPixel throw.
            for (var y = 0; y < expected.Height; y++)
                for (var x = 0; x < expected.Width; x++)
                    if (expected.GetPixel(x, y).ToArgb() != actual.GetPixel(x, y).ToArgb())
                        return false;
            return true;
        }
    }
}
