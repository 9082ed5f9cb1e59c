/*
 * Lets the user drag out a rectangular selection, clamps it to the owner's bounds and stores it in
 * a RegionManager. A press starts a DragHelper drag, and its BeginDrag opens an edit on the
 * EditingControl. Each move rebuilds the rectangle from the press point and the offset and stores
 * it as an uncommitted path. The release ends the drag, which stops the edit and commits the path.
 * Escape during an edit stops it without a commit, so RegionMan restores its last committed path.
 * DrawTool darkens the owner's area outside the selection.
 */
using BlurScreen.CaptureLib;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BlurScreen.Tools
{
    public class RectangeSelectTool : IDisposable
    {
        private readonly DragHelper dragCtrl;

        public RegionManager RegionMan { get; }
        public EditingControl EditControl { get; set; }

        public ToolManager Owner { get; }

        public bool Enable { get; set; } = true;

        public int DrawingOrder { get; set; } = 0;

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// curRec is the working rectangle: during a drag it follows the pointer, and at other
        /// times it is synced from RegionMan's committed bound.
        /// </summary>
        Rectangle curRec = Rectangle.Empty;
        Rectangle savedRec = Rectangle.Empty;

        public RectangeSelectTool(ToolManager toolMan, RegionManager regMan, EditingControl editctrl)
        {
            EditControl = editctrl;
            RegionMan = regMan;
            Owner = toolMan;
            // With no position check, a press anywhere starts a drag, not only inside the
            // selection.
            dragCtrl = new DragHelper(null);
            dragCtrl.BeginDrag += dragCtrl_BeginDrag;
            dragCtrl.EndDrag += dragCtrl_EndDrag;
            dragCtrl.DragCommand += dragCtrl_DragCommand;
            RegionMan.SelectedPathChanged += RegionMan_SelectedPathChanged;
        }

        public virtual bool IsMouseInSelectArea(MouseInfo info)
        {
            // The hit test uses the stored path shape; with no selection, no point counts as
            // inside.
            if (RegionMan.SelectedPath == null)
                return false;
            return RegionMan.SelectedPath.IsVisible(info.Position);
        }

        void UpdateCommandLocation()
        {
            if (curRec.Width <= 1 || curRec.Height <= 1)
                return;
        }

        public virtual bool OnMouseDrag(MouseInfo info)
        {
            return false;
        }

        public virtual bool OnMouseClick(MouseInfo info)
        {
            return false;
        }

        public virtual bool OnMouseDoubleClick(MouseInfo info)
        {
            return false;
        }

        /// <summary>
        /// Clamps curRec to Owner.GetBound() and publishes it. With bounds (0,0,1920,1080) and
        /// curRec (1800,1000,300,200), right 2100 becomes 1920 and bottom 1200 becomes 1080, which
        /// gives (1800,1000,120,80). A rectangle lying wholly outside the bounds collapses to zero
        /// width or height.
        /// </summary>
        private void FixArea(bool commit)
        {
            var thisBound = Owner.GetBound();
            var left = curRec.Left;
            var top = curRec.Top;
            var right = curRec.Right;
            var bottom = curRec.Bottom;

            if (left < thisBound.Left)
                left = thisBound.Left;

            if (top < thisBound.Top)/* cut above the fullscreen */
                top = thisBound.Top;

            if (right > thisBound.Right)
            {
                right = thisBound.Right;
            }

            if (bottom > thisBound.Bottom)
                bottom = thisBound.Bottom;

            if (right < left)
                right = left;
            if (bottom < top) bottom = top;

            Debug.WriteLine($"right={right}, rec.right={thisBound.Right}, WindowsSize={SystemInformation.VirtualScreen.Width}");

            curRec = new Rectangle(left, top, right - left, bottom - top);

            // A rectangle 1 pixel or less in width or height clears the selection instead of
            // storing a sliver.
            if (curRec.Width <= 1 || curRec.Height <= 1)
            {
                RegionMan.SetSelectedPath(null, commit);
            }
            else
            {
                // The path goes to RegionMan, which later disposes it or archives it, so it isn't
                // disposed here.
                GraphicsPath path = new GraphicsPath();
                path.AddRectangle(curRec);
                RegionMan.SetSelectedPath(path, commit);
            }
        }

        private void RegionMan_SelectedPathChanged(object sender, EventArgs e)
        {
            // Uncommitted changes come from this tool's own drag, and curRec already holds that
            // rectangle. Only committed changes, such as a restore after Escape, are copied back.
            if (!RegionMan.IsCommited)
                return;

            if (RegionMan.SelectedPath == null)
                curRec = Rectangle.Empty;
            else
                curRec = RegionMan.RegionBound;
        }

        private void dragCtrl_DragCommand(object sender, ToolDragCommandEventArgs e)
        {
            // Drag moves never commit; the commit happens when the drag ends and stops the edit.
            UpdateAreaFromMouse(e.Distance, false);
        }

        /// <summary>
        /// A completed drag commits; a drag stopped by an edit that is already ending leaves it
        /// to that edit.
        /// </summary>
        private void dragCtrl_EndDrag(object sender, EventArgs e)
        {
            if (EditControl.IsInEditMode)
                EditControl.StopEdit(true);
        }

        private void dragCtrl_BeginDrag(object sender, EventArgs e)
        {
            EditControl.StartEdit(this);
        }

        public void InternalStartEdit()
        {
            savedRec = curRec;
        }
        /// <summary>
        /// Stops any drag first, which covers Escape pressed in the middle of a drag. Then it
        /// either commits the pending path or has RegionMan restore the last committed one.
        /// </summary>
        public void InternalStopEdit(bool commitchanged)
        {
            dragCtrl.StopDrag();
            if (!commitchanged)
                RegionMan.RestoreLastCommit();
            else
                RegionMan.CommitChange();
        }


        public void Activate()
        {
        }

        public void InActivate()
        {
        }

        public Rectangle WindowsSize { get; internal set; }

        public bool OnMouseDown(MouseInfo info)
        {
            // A press during a drag is swallowed, so the drag keeps its original start point.
            if (dragCtrl.IsInDraggingMode)
                return true;

            return dragCtrl.ProcessMouseDown(info);
        }

        private void UpdateAreaFromMouse(RectangleEx rec, bool commit)
        {
            curRec = rec.ToRec();
            FixArea(commit);

            UpdateCommandLocation();

            Owner.InvalidUI();
        }

        private void UpdateAreaFromMouse(Point distance, bool commit)
        {
            // The press point is the anchor and the drag offset is the size, so dragging up or
            // left passes a negative width or height.
            var rec = new RectangleEx(dragCtrl.BasePoint.X, dragCtrl.BasePoint.Y, distance.X, distance.Y);
            UpdateAreaFromMouse(rec, commit);
        }

        public bool OnMouseMove(MouseInfo info)
        {
            // Only the active tool handles moves and releases, so a tool that has lost activation
            // stops following the pointer.
            if (Owner.ActiveTool != this)
                return false;

            if (dragCtrl.ProcessMouseMove(info))
                return true;
            return false;
        }

        public bool OnMouseUp(MouseInfo info)
        {
            if (Owner.ActiveTool != this)
                return false;

            if (dragCtrl.ProcessMouseUp(info))
                return true;
            return false;
        }

        public void DrawTool(Graphics context)
        {
            using (GraphicsPath myPath = new GraphicsPath())
            {
                // The cut-out uses the selection's bounding rectangle, not the path shape; with no
                // selection, the whole owner area is shaded.
                myPath.AddRectangle(RegionMan.RegionBound);
                using (Region region = new Region())
                {
                    region.Union(Owner.GetBound());

                    if (RegionMan.SelectedPath != null)
                        region.Exclude(myPath);

                    using (var shadow = new SolidBrush(Color.FromArgb(100, Color.Black)))
                    {
                        context.FillRegion(shadow, region);
                    }
                }
            }
        }

        public virtual void OnKeyUp(KeyEventArgs e)
        {
        }

        public virtual void OnKeyPress(KeyPressEventArgs e)
        {
        }

        public virtual bool ShowCursor(MouseInfo info)
        {
            // default value
            return false;
        }

        public void OnKeyDown(KeyEventArgs e)
        {
            if (Owner.ActiveTool != this)
                return;

            switch (e.KeyCode)
            {
                case Keys.Escape:
                    if (!EditControl.IsInEditMode)
                        return;

                    // Cancelling discards the uncommitted rectangle and returns to the last
                    // committed selection, or to none.
                    EditControl.StopEdit(false);
                    e.Handled = true;
                    break;
            }
        }
    }
}
