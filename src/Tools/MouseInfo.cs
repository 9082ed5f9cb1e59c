/*
 * Copies the button, wheel delta and location out of a MouseEventArgs so tools receive one small
 * immutable snapshot.
 */
using System.Windows.Forms;

namespace BlurScreen.Tools
{
    public class MouseInfo
    {
        public MouseInfo(MouseEventArgs e)
        {
            Buttons = e.Button;
            Delta = e.Delta;
            Position = e.Location;
        }
        public MouseButtons Buttons { get; }
        public System.Drawing.Point Position { get; }
        public int Delta { get; }
    }
}
