/*
 * Tests Start Blur end to end. xdotool, started in the background, moves and clicks the mouse
 * while StartBLUR holds the thread in the capture screen's modal loop, and the patches left in
 * p_BlurForms are checked once it returns. The last two tests check the one-task rule of capture
 * tasks and Program.GaussianBlur without any window.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BlurScreen.CaptureLib;
using BlurScreen.Forms;
using Xunit;

namespace BlurScreen.Tests
{
    public class StartBlurTests : DesktopTest
    {
        /// <summary>
        /// Runs Start Blur while xdotool works the capture screen; a capture screen still open after
        /// 30 seconds is closed, so a broken run fails instead of hanging.
        /// </summary>
        private static void StartBlur(ControlPanel panel, string xdotoolCommands)
        {
            // A Windows Forms timer also ticks inside the modal loop, so it can close a capture
            // screen that xdotool failed to end.
            using (var guard = new Timer { Interval = 30000 })
            {
                guard.Tick += (sender, e) => Application.OpenForms.OfType<CaptureScreenForm>().ToList().ForEach(form => form.Close());
                guard.Start();
                // Each step waits for the capture screen to take the one before.
                Xdotool("sleep 2 " + xdotoolCommands.Replace(" mouse", " sleep 0.2 mouse") + " sleep 0.5 key Escape", false);
                // The commands go off unawaited with their delays. The Replace turns "mousemove
                // 600 100 mousedown 1" into "sleep 2 sleep 0.2 mousemove 600 100 sleep 0.2
                // mousedown 1", while "click" and "key" steps get no extra pause.
                panel.StartBLUR();
            }
        }

        [Fact]
        public void EachDragLeavesABlurredPatchOnItsRectangleThatOutlivesTheCaptureScreen()
        {
            var panel = StartControlPanel(true);
            var screen = Screen.PrimaryScreen.Bounds;
            var halves = new Bitmap(screen.Width, screen.Height);
            using (var graphics = Graphics.FromImage(halves))
            {
                graphics.Clear(Color.White);
                // The left 640 pixels are black and the rest white, so the edge at x = 640 runs
                // through both drags, which span x 600 to 700.
                graphics.FillRectangle(Brushes.Black, 0, 0, 640, screen.Height);
            }
            using (var backdrop = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Bounds = screen, BackgroundImage = halves })
            {
                backdrop.Show();
                PumpUntil(() => false, 500);

                // Down-right, then up-left.
                StartBlur(panel, "mousemove 600 100 mousedown 1 mousemove 650 150 mousemove 700 200 mouseup 1 " +
                                 "mousemove 700 500 mousedown 1 mousemove 650 450 mousemove 600 400 mouseup 1");

                Assert.Null(CaptureScreen.Instance.ActiveTask);
                // The up-left drag from (700, 500) to (600, 400) takes the smaller coordinates as
                // left and top, giving (600, 400, 100, 100) just as a down-right drag would.
                Assert.Equal(new[] { new Rectangle(600, 100, 100, 100), new Rectangle(600, 400, 100, 100) },
                    panel.p_BlurForms.Select(patch => patch.Bounds));
                foreach (var patch in panel.p_BlurForms)
                {
                    Assert.True(patch.Visible);
                    var image = (Bitmap)patch.BackgroundImage;
                    // Patch x 5, 40 and 95 lie at screen x 605, 640 and 695: deep in the black, on
                    // the edge, and deep in the white, so only the middle sample is expected to be
                    // grey.
                    Assert.InRange(image.GetPixel(5, 50).R, 0, 10);
                    Assert.InRange(image.GetPixel(40, 50).R, 40, 215);
                    Assert.InRange(image.GetPixel(95, 50).R, 245, 255);
                }
                panel.ClearALL();
            }
        }

        [Fact]
        public void NeitherAPlainClickNorADragCancelledByEscapeAddsAPatchAndEscapePutsBackTheLastRectangle()
        {
            var panel = StartControlPanel(true);
            CaptureScreenForm screen = null;
            using (var finder = new Timer { Interval = 100 })
            {
                // The timer keeps a reference to the capture screen while it is open, so its
                // RegionMan can still be read after it closes.
                finder.Tick += (sender, e) => screen = screen ?? Application.OpenForms.OfType<CaptureScreenForm>().FirstOrDefault();
                finder.Start();
                // There are three gestures: a drag that makes a patch, a click at (900, 800) with
                // no movement, and a drag ended by Escape before the button is released. The final
                // Escape added by StartBlur then closes the screen.
                StartBlur(panel, "mousemove 600 100 mousedown 1 mousemove 650 150 mousemove 700 200 mouseup 1 " +
                                 "mousemove 900 800 click 1 " +
                                 "mousemove 100 600 mousedown 1 mousemove 150 650 mousemove 200 700 sleep 0.3 key Escape mouseup 1");
            }

            Assert.Equal(new[] { new Rectangle(600, 100, 100, 100) }, panel.p_BlurForms.Select(patch => patch.Bounds));
            Assert.Equal(new Rectangle(600, 100, 100, 100), screen.RegionMan.RegionBound);
            panel.ClearALL();
        }

        [Fact]
        public void ARightClickRemovesAPatchAndClearAllTheRest()
        {
            var panel = StartControlPanel(true);
            StartBlur(panel, "mousemove 100 600 mousedown 1 mousemove 150 650 mousemove 200 700 mouseup 1 " +
                             "mousemove 300 600 mousedown 1 mousemove 350 650 mousemove 400 700 mouseup 1");
            var patches = panel.p_BlurForms.ToList();
            Assert.Equal(2, patches.Count);

            // (150, 650) lies inside the first patch, (100, 600, 100, 100), and outside the
            // second, which starts at x 300.
            Xdotool("mousemove 150 650 click 3");
            Assert.True(PumpUntil(() => patches[0].IsDisposed));
            Assert.True(patches[1].Visible);

            panel.ClearALL();
            Assert.True(patches[1].IsDisposed);
            Assert.Empty(panel.p_BlurForms);
        }

        [Fact]
        public void OnlyOneCaptureTaskRunsAndDisposingTheRunningOneFreesTheNext()
        {
            var running = new CaptureByFormTask();
            CaptureScreen.Instance.ActiveTask = running;
            // refused is never registered, so its Dispose finds another active task and leaves
            // running in place.
            using (var refused = new CaptureByFormTask())
            {
                Assert.False(refused.RegisterAndRun());
            }
            Assert.Same(running, CaptureScreen.Instance.ActiveTask);

            running.Dispose();
            Assert.Null(CaptureScreen.Instance.ActiveTask);
        }

        [Fact]
        public void GaussianBlurLeavesFlatAreasAndSpreadsAnEdgeAsFarAsItsRadius()
        {
            Bitmap Edge()
            {
                var bitmap = new Bitmap(60, 20);
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                    graphics.FillRectangle(Brushes.Black, 0, 0, 30, 20);
                }
                return bitmap;
            }

            var soft = Edge();
            Program.GaussianBlur(soft, 5);
            var softer = Edge();
            Program.GaussianBlur(softer, 15);

            Assert.Equal(Color.Black.ToArgb(), soft.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.White.ToArgb(), soft.GetPixel(59, 19).ToArgb());
            // Radius 5 gives sigma 2.5 and eleven weights. At column 29 the five white neighbours
            // carry about 2.55 of the total 6.10 weight, so R comes out near 107.
            Assert.InRange(soft.GetPixel(29, 10).R, 60, 195);
            Assert.Equal(soft.GetPixel(29, 0), soft.GetPixel(29, 19));
            // Column 22 is 8 columns from the first white one, which is beyond radius 5 but within
            // radius 15.
            Assert.Equal(0, soft.GetPixel(22, 10).R);
            Assert.InRange(softer.GetPixel(22, 10).R, 1, 127);
        }
    }
}
