using System.Drawing;
using System.Windows.Forms;

namespace BlurScreen.CaptureLib
{
    /// <summary>
    /// The program's one screen capturer; it also knows the capture task that is running.
    /// </summary>
    public class CaptureScreen
    {
        public static CaptureScreen Instance { get; } = new CaptureScreen();

        /// <summary>
        /// The running task, or null.
        /// </summary>
        public CaptureScreenTaskBase ActiveTask { get; internal set; }

        public bool Canceled { get; set; }

        /// <summary>
        /// An image of the monitor under the cursor, of that monitor's size.
        /// </summary>
        public Image CaptureActiveMonitor()
        {
            var bounds = Screen.FromPoint(Cursor.Position).Bounds;
            var image = new Bitmap(bounds.Width, bounds.Height);
            using (var graphics = Graphics.FromImage(image))
            {
                graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
            }
            return image;
        }
    }
}
