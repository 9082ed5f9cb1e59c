/*
 * Tracks one edit session on a RectangeSelectTool and keeps it in step with ToolMan's active tool.
 * StartEdit ends a session on another tool, makes the new tool active here and in ToolMan, and
 * lets that tool snapshot its state. StopEdit passes the commit-or-discard choice to the tool and
 * raises EndEdit. Changing tools in ToolMan during an edit ends the session according to
 * DefaultCommitWhenSwitchTool.
 */
using System;

namespace BlurScreen.Tools
{
    public class EditingControl
    {

        public EditingControl(ToolManager toolman, bool isedit = false)
        {
            IsInEditMode = isedit;
            ActiveTool = null;
            DefaultCommitWhenSwitchTool = true;
            ToolMan = toolman;
            ToolMan.ToolChanged += ToolMan_ToolChanged;
        }

        public event EventHandler BeginEdit;

        private void ToolMan_ToolChanged(object sender, EventArgs e)
        {
            if (IsInEditMode && ToolMan.ActiveTool != ActiveTool)
            {
                StopEdit(DefaultCommitWhenSwitchTool);
            }
        }

        public ToolManager ToolMan { get; }

        public event EventHandler EndEdit;
        public virtual bool IsInEditMode { get; set; }

        public RectangeSelectTool ActiveTool { get; internal set; }

        public bool LastCommitChanged { get; private set; }

        public bool DefaultCommitWhenSwitchTool { get; set; }

        protected virtual void OnBeginEdit()
        {
            BeginEdit?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnEndEdit()
        {
            EndEdit?.Invoke(this, EventArgs.Empty);
        }

        public virtual void StartEdit(RectangeSelectTool tool)
        {
            if (IsInEditMode)
            {
                if (tool == ActiveTool)
                    return;
                StopEdit(DefaultCommitWhenSwitchTool);
            }

            IsInEditMode = true;
            if (tool != ActiveTool)
            {
                // This is set before ToolMan.ActiveTool, so ToolMan_ToolChanged finds the two
                // equal and keeps the new session open.
                ActiveTool = tool;
                ToolMan.ActiveTool = tool;
            }

            tool.InternalStartEdit();
            OnBeginEdit();
        }

        public virtual void StopEdit(bool commitchanged)
        {
            LastCommitChanged = commitchanged;
            // The flag is cleared before the tool stops its drag, so the drag's EndDrag handler
            // sees no edit and doesn't call StopEdit again.
            IsInEditMode = false;

            if (ActiveTool != null)
            {
                ActiveTool.InternalStopEdit(commitchanged);
            }
            OnEndEdit();
        }
    }
}
