using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BlurScreen
{
    static class Program
    {
        public static ControlPanel g_ControlPanel;

        /// The control panel that the program runs; the same object as g_ControlPanel.
        public static ControlPanel ControlPanel => g_ControlPanel;

        /// Resolution that CaptureRectangleNativeMJ gives its copies; it sets it from the scaling factor.
        public static int screenDPI = 96;

        /// The temporary folder, ending in a separator.
        public static string TempPath => Path.GetTempPath();

        [DllImport("user32.dll")]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        [STAThread]
        static void Main()
        {
            CreateControlPanel();
            // The control panel stays hidden: the program lives in its tray icon.
            Application.Run();
            g_ControlPanel.RemoveTrayIcon();
        }

        public static void CreateControlPanel()
        {
            g_ControlPanel = new ControlPanel();
        }

        /// The text after the first occurrence of separator, or an empty string when it has none.
        public static string RightOf(string text, string separator)
        {
            var index = text.IndexOf(separator, StringComparison.Ordinal);
            return index < 0 ? string.Empty : text.Substring(index + separator.Length);
        }

        /// The display's scaling factor: 1 at 96 dpi.
        public static float GetScalingFactor()
        {
            using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                return graphics.DpiX / 96f;
            }
        }

        /// Blurs the bitmap in place with a Gaussian kernel of the given radius.
        public static void GaussianBlur(Bitmap bitmap, int radius)
        {
            if (radius < 1)
                return;

            var sigma = radius / 2.0;
            var kernel = new double[2 * radius + 1];
            var sum = 0.0;
            for (var i = -radius; i <= radius; i++)
                sum += kernel[i + radius] = Math.Exp(-i * i / (2 * sigma * sigma));
            for (var i = 0; i < kernel.Length; i++)
                kernel[i] /= sum;

            var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite,
                PixelFormat.Format32bppArgb);
            var stride = data.Stride / 4;
            var pixels = new int[stride * data.Height];
            var blurred = new int[pixels.Length];
            Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);

            // Rows first, then columns: the two passes make the two-dimensional kernel.
            BlurLines(pixels, blurred, data.Height, data.Width, stride, 1, kernel);
            BlurLines(blurred, pixels, data.Width, data.Height, 1, stride, kernel);

            Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            bitmap.UnlockBits(data);
        }

        /// Blurs each of count lines of length pixels; pixels beyond a line's ends repeat its end pixels.
        private static void BlurLines(int[] source, int[] target, int count, int length, int lineStep, int pixelStep,
            double[] kernel)
        {
            var radius = kernel.Length / 2;
            for (var line = 0; line < count; line++)
            {
                for (var position = 0; position < length; position++)
                {
                    var channels = new double[4];
                    for (var k = -radius; k <= radius; k++)
                    {
                        var neighbour = Math.Min(Math.Max(position + k, 0), length - 1);
                        var pixel = source[line * lineStep + neighbour * pixelStep];
                        for (var c = 0; c < 4; c++)
                            channels[c] += kernel[k + radius] * ((pixel >> (8 * c)) & 0xFF);
                    }

                    var result = 0;
                    for (var c = 0; c < 4; c++)
                        result |= (int)Math.Round(channels[c]) << (8 * c);
                    target[line * lineStep + position * pixelStep] = result;
                }
            }
        }
    }
}
