/*
 * Turns a press, move and release mouse sequence into drag events measured from the press point.
 * ProcessMouseDown opens a drag unless the optional position check rejects the press, then stores
 * BasePoint and raises BeginDrag. ProcessMouseMove and ProcessMouseUp raise DragCommand with the
 * offset from that point, and a release or StopDrag ends the drag with EndDrag. Each Process
 * method records the latest MouseInfo and returns true when a drag is or becomes active.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BlurScreen.Tools
{
    /// <summary>
    /// Carries the pointer's offset from the drag's starting point, not the pointer position.
    /// </summary>
    public class ToolDragCommandEventArgs : EventArgs
    {
        public ToolDragCommandEventArgs(Point distance)
        {
            Distance = distance;
        }

        public Point Distance { get; }
    }

    public class DragHelper
    {

        /// <summary>
        /// A null handler accepts every press; a press the handler rejects starts no drag.
        /// </summary>
        public DragHelper(Func<MouseInfo,bool> checkValidMousePositionHandler)
        {
            CheckValidMousePositionHandler = checkValidMousePositionHandler;
            IsInDraggingMode = false;
        }

        public bool IsInDraggingMode { get; private set; }

        public Point BasePoint { get; private set; }


        public MouseInfo LastMouseInfo { get; private set; }

        public event EventHandler BeginDrag, EndDrag;
        public event EventHandler<ToolDragCommandEventArgs> DragCommand;

        private readonly Func<MouseInfo, bool> CheckValidMousePositionHandler;

        protected virtual void OnBeginDrag() => BeginDrag?.Invoke(this, EventArgs.Empty);
        protected virtual void OnEndDrag() => EndDrag?.Invoke(this, EventArgs.Empty);

        protected virtual void OnDragCommand(Point d) => DragCommand?.Invoke(this,new ToolDragCommandEventArgs(d));

        public bool ProcessMouseMove(MouseInfo info)
        {
            LastMouseInfo = info;
            if (IsInDraggingMode)
            {
                // This is an offset, not a position: with BasePoint (10,20) and the pointer at
                // (50,25), Distance is (40,5), and it turns negative when the pointer moves up or
                // left of the start.
                var d = new Point(info.Position.X - BasePoint.X, info.Position.Y-BasePoint.Y);
                OnDragCommand(d);
                return true;
            }
            return false;
        }
        public void StopDrag()
        {
            if (IsInDraggingMode)
            {
                // The flag is cleared before EndDrag is raised, so an EndDrag handler that calls
                // StopDrag again finds no drag, and EndDrag fires once.
                IsInDraggingMode = false;
                OnEndDrag();
            }
        }

        public bool ProcessMouseUp(MouseInfo info)
        {
            LastMouseInfo = info;
            if (IsInDraggingMode)
            {
                var d = new Point(info.Position.X - BasePoint.X, info.Position.Y - BasePoint.Y);
                // The release offset is reported before the drag ends, so listeners apply the
                // final rectangle before EndDrag reacts to it.
                OnDragCommand(d);

                StopDrag();
                return true;
            }
            return false;
        }

        public bool ProcessMouseDown(MouseInfo info)
        {
            LastMouseInfo = info;
            if (IsInDraggingMode)  // already dragging
                return true;

            if (CheckValidMousePositionHandler != null && !CheckValidMousePositionHandler(info))
                return false;

            IsInDraggingMode = true;

            // Later offsets are measured from this press point until the drag ends, because
            // presses during a drag return early and never move it.
            BasePoint = info.Position;

            OnBeginDrag();

            return true;
        }
    }
}
