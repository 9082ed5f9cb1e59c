using System;
using System.Drawing;

namespace BlurScreen.CaptureLib
{
    /// <summary>
    /// A point and a signed offset from it, as a drag gives them.
    /// </summary>
    public class RectangleEx
    {
        private readonly int x, y, dx, dy;

        public RectangleEx(int x, int y, int dx, int dy)
        {
            this.x = x;
            this.y = y;
            this.dx = dx;
            this.dy = dy;
        }

        /// <summary>
        /// The rectangle between the point and the point plus the offset, whatever the offset's signs.
        /// </summary>
        public Rectangle ToRec()
        {
            return Rectangle.FromLTRB(Math.Min(x, x + dx), Math.Min(y, y + dy), Math.Max(x, x + dx), Math.Max(y, y + dy));
        }
    }
}
