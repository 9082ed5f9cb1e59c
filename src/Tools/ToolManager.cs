/*
 * Routes the capture form's mouse and key events to registered RectangeSelectTool instances and
 * draws those tools. The constructor subscribes to the form's events, and CaptureScreenForm raises
 * them only when its overrides call base, so that form filters what arrives here. Each event goes
 * through ProcessToolEvent, which offers it to the active tool before the others. DrawTool paints
 * every registered tool in DrawingOrder. Changing ActiveTool deactivates the old tool, activates
 * the new one and raises ToolChanged.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using BlurScreen.Forms;

#endregion

namespace BlurScreen.Tools
{
    public class ToolManager : IDisposable
    {
        private RectangeSelectTool curTool;
        /// <summary>
        /// Time of the last mouse press; ContainerControl_MouseClick uses it to drop clicks that
        /// arrive too long after the press.
        /// </summary>
        private DateTime lastClick = DateTime.Now;
        private readonly List<RectangeSelectTool> toolList = new List<RectangeSelectTool>();
        public int p_ToolClickCount;

        /// <summary>
        /// Only Owner.ContainerControl and its Cursor are touched, so this can run in the form's
        /// constructor before the other managers exist.
        /// </summary>
        public ToolManager(CaptureScreenForm area)
        {
            Owner = area;

            Owner.ContainerControl.MouseClick += ContainerControl_MouseClick;
            Owner.ContainerControl.MouseDoubleClick += ContainerControl_MouseDoubleClick;
            Owner.ContainerControl.MouseDown += OnMouseButtonPress;
            Owner.ContainerControl.MouseUp += OnMouseButtonRelease;
            Owner.ContainerControl.MouseMove += OnMouseMove;
            Owner.ContainerControl.KeyDown += ContainerControl_KeyDown;
            Owner.ContainerControl.KeyPress += ContainerControl_KeyPress;
            Owner.ContainerControl.KeyUp += ContainerControl_KeyUp;

            // The form's cursor at construction time is what OnMouseMove restores when no tool
            // sets one.
            DefaultCursor = Owner.ContainerControl.Cursor;
        }

        public RectangeSelectTool ActiveTool
        {
            get => curTool;
            set
            {
                // Assigning the current tool again does nothing, so Activate and ToolChanged do
                // not repeat.
                if (ReferenceEquals(curTool, value))
                {
                    return;
                }

                // The old tool is deactivated before the field changes and the new one is
                // activated after it, so at most one tool is active at a time; assigning null
                // clears the active tool.
                if (curTool != null)
                {
                    curTool.InActivate();
                }

                curTool = value;

                if (curTool != null)
                {
                    curTool.Activate();
                }

                OnToolChanged();
            }
        }

        public Cursor DefaultCursor { get; set; }
        public CaptureScreenForm Owner { get; }

        #region IDisposable Members

        /// <summary>
        /// Disposes each registered tool, whether it is active or not.
        /// </summary>
        public void Dispose()
        {
            foreach (var tool in toolList)
            {
                tool.Dispose();
            }
        }

        #endregion

        #region Events

        public event EventHandler ToolChanged;

        protected void OnToolChanged()
        {
            if (ToolChanged != null)
            {
                ToolChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Event Processing

        /// <summary>
        /// The active tool goes first; with processAll false, its true result ends the call. Then
        /// every other enabled tool sees the event, and the first true result from one ends the
        /// call and is returned; else the active tool's result is.
        /// </summary>
        private bool ProcessToolEvent(Func<RectangeSelectTool, bool> handler, bool processAll = false)
        {
            var activeResult = false;
            if (ActiveTool != null)
            {
                activeResult = handler(ActiveTool);
                if (activeResult && !processAll)
                {
                    return true;
                }
            }

            foreach (var tool in toolList)
            {
                // The active tool was already offered the event above, so it is skipped here to
                // avoid handling the event twice.
                if (ReferenceEquals(tool, ActiveTool))
                {
                    continue;
                }

                if (!tool.Enable)
                {
                    continue;
                }

                if (handler(tool))
                {
                    return true;
                }
            }

            return activeResult;
        }

        private void OnMouseButtonPress(object sender, MouseEventArgs args)
        {
            // The press time is stored before the tools run, which starts the 100 ms window for a
            // click.
            lastClick = DateTime.Now;
            var Info = new MouseInfo(args);
            ProcessToolEvent(t => t.OnMouseDown(Info), false);
            // The tool click count restarts at every press.
            p_ToolClickCount = 0;
        }

        private void OnMouseButtonRelease(object sender, MouseEventArgs args)
        {
            var Info = new MouseInfo(args);
            ProcessToolEvent(t => t.OnMouseUp(Info), false);
        }

        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            var Info = new MouseInfo(args);
            // processAll is true, so every enabled tool gets ShowCursor even after one returns
            // true. If none returns true, the default cursor comes back.
            if (!ProcessToolEvent(t => t.ShowCursor(Info), true))
            {
                Cursor.Current = DefaultCursor;
            }

            ProcessToolEvent(
                t =>
                {
                    // Only a move with exactly the left button down counts as a drag; for example,
                    // holding left and right together gives no OnMouseDrag. OnMouseMove runs in
                    // both cases, and its result decides whether the other tools see the move.
                    if (Info.Buttons == MouseButtons.Left)
                    {
                        t.OnMouseDrag(Info);
                    }

                    return t.OnMouseMove(Info);
                });
        }

        #endregion

        #region Drawing

        public void DrawTool(Graphics context)
        {
            var list = new List<RectangeSelectTool>();
            list.AddRange(toolList);

            // The ascending sort followed by a backward loop draws the highest DrawingOrder first
            // and the lowest last, on top. For example, tools with orders 0 and 2 draw 2 and then
            // 0. Sorting a copy leaves toolList in registration order.
            list.Sort((t1, t2) => t1.DrawingOrder.CompareTo(t2.DrawingOrder));

            for (var i = list.Count - 1; i >= 0; i--)
            {
                list[i].DrawTool(context);
            }
        }

        public void InvalidUI()
        {
            Owner.InvalidUI();
        }

        #endregion

        #region Keyboard and Mouse

        #region

        private void ContainerControl_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            var Info = new MouseInfo(e);
            ProcessToolEvent(t => t.OnMouseDoubleClick(Info));
        }

        private void ContainerControl_MouseClick(object sender, MouseEventArgs e)
        {
            // A click is forwarded only within 100 ms of the last press. For example, a press at 0
            // ms and a click at 250 ms is dropped, so a slow press-and-release or a drag does not
            // reach the tools as a click.
            var ts = new TimeSpan(DateTime.Now.Ticks - lastClick.Ticks);
            if (ts.TotalMilliseconds > 100D)
            {
                return;
            }

            var Info = new MouseInfo(e);
            ProcessToolEvent(t => t.OnMouseClick(Info));
        }

        #endregion

        /// <summary>
        /// Each key handler returns e.Handled, so the first tool that sets it stops the event from
        /// reaching later tools.
        /// </summary>
        private void ContainerControl_KeyUp(object sender, KeyEventArgs e)
        {
            ProcessToolEvent(t =>
                             {
                                 t.OnKeyUp(e);
                                 return e.Handled;
                             });
        }

        private void ContainerControl_KeyPress(object sender, KeyPressEventArgs e)
        {
            ProcessToolEvent(t =>
                             {
                                 t.OnKeyPress(e);
                                 return e.Handled;
                             });
        }

        private void ContainerControl_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessToolEvent(t =>
                             {
                                 t.OnKeyDown(e);
                                 return e.Handled;
                             });
        }

        #endregion

        #region Tool registration

        public void RegisterTool(RectangeSelectTool tool)
        {
            // The tool is appended without a duplicate check; list order decides which non-active
            // tool sees events first.
            toolList.Add(tool);
        }

        #endregion

        #region Basic Functions and Properties

        public bool IsValidMousePosition()
        {
            var curPos = Owner.GetCursorPos();
            var rect = new Rectangle(0, 0, Owner.ContainerControl.Width, Owner.ContainerControl.Height);
            // True when the cursor's client position lies within 0..Width-1 by 0..Height-1, since
            // Contains excludes the right and bottom edges.
            return rect.Contains(curPos);
        }

        public Point GetMousePosition()
        {
            return Owner.GetCursorPos();
        }

        public Rectangle GetBound()
        {
            Debug.WriteLine("Margin {0}", Owner.ContainerControl.Margin);

            // Width and Height are reduced by one so that the right and bottom edges fall on the
            // last pixel; for example, a 1920x1080 client gives Rectangle(0, 0, 1919, 1079). The
            // Debug line runs only in debug builds.
            return new Rectangle(0, 0, Owner.ContainerControl.Width - 1, Owner.ContainerControl.Height - 1);
        }

        #endregion
    }
}
