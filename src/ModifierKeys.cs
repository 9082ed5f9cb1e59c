using System;
using System.Windows.Forms;

namespace BlurScreen
{
    /// Modifier keys of a hot key.
    [Flags]
    public enum ModifierKeys : uint
    {
        /// <summary>
        /// Register casts these straight to RegisterHotKey's modifier flags, so the values must
        /// stay as they are.
        /// </summary>
        None    = 0,
        Alt     = 1,
        Control = 2,
        Shift   = 4,
        WinKey  = 8
    }
}
