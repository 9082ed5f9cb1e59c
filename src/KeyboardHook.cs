using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BlurScreen
{
    /// description of a keyboard hook
    public class KeyboardHook
    {
        private readonly List<HotKey> p_HotKeys;

        public IntPtr Handle { get; }

        /// Occurs when a hot key is pressed.
        public event HotKeyEventHandler HotKeyPressed;
        
        /// Registers the specified hot key.
        /// <param name="hotKey">the hot key</param>
        public bool Register(HotKey hotKey)
        {
            var successful = false;

            // Ids run 1..n in registration order, which Dispose and Refresh rely on to unregister.
            // Id 0 is used by ControlPanel's PrintScreen hotkey. Only successful registrations are
            // kept.
            if (Program.RegisterHotKey(Handle, p_HotKeys.Count + 1, (uint)hotKey.Modifier, (uint)hotKey.Key))
            {
                p_HotKeys.Add(hotKey);
                successful = true;
            }
            return successful;
        }

        /// Called when a hot key is pressed.
        /// <param name="e">The <see cref="HotKeyEventArgs"/> instance containing the event data.</param>
        protected virtual void OnHotKeyPressed(HotKeyEventArgs e)
        {
            HotKeyPressed?.Invoke(this, e);
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="KeyboardHook"/> class.
        /// </summary>
        /// <param name="handle">The window handle.</param>
        public KeyboardHook(IntPtr handle)
        {
            Handle = handle;
            p_HotKeys = new List<HotKey>();

            Refresh();
        }


        public virtual void Dispose()
        {
            // Unregisters ids n down to 1, matching the ids Register handed out.
            for (var i = p_HotKeys.Count; i > 0; i--)
            {
                Program.UnregisterHotKey(Handle, i);
            }

            p_HotKeys.Clear();
        }

        ///Refreshes the specified keyboard hook.
        public void Refresh()
        {

            if (p_HotKeys.Count > 0)
            {
                // Releases every registered id before the list is cleared, so re-registering
                // starts again at id 1.
                for (var i = p_HotKeys.Count; i > 0; i--)
                {
                    Program.UnregisterHotKey(Handle, i);
                }
            }

            p_HotKeys.Clear();
        }
        
        /// Invokes processing of a window message.
        /// <param name="m">The message to process.</param>
        public void WndProc(ref Message m)
        {
            if (m.Msg == 0x0312)
            {
                // The high word of lParam is the virtual key and the low word the modifiers.
                // lParam 0x00420002 gives Keys.B with Control.
                var key = (Keys)(((int)m.LParam >> 16) & 0xFFFF);

                var shortcutsString = ShortcutToolTips.StartBlurShortcut;

                // A value such as "Control + B" is cut with RightOf before KeysConverter parses
                // the key name; a plain key name is parsed as is.
                if (ShortcutToolTips.StartBlurShortcut.Contains("+ "))
                    shortcutsString = Program.RightOf(ShortcutToolTips.StartBlurShortcut, "+ ");

                // Only the key is compared, not the modifiers, so any registered combination with
                // that key fires this operation.
                if (key.Equals(new KeysConverter().ConvertFrom(shortcutsString)))
                {
                    OnHotKeyPressed(new HotKeyEventArgs(HotKeyEventArgs.OPERATION_TODO.START_BLUR));
                }

                shortcutsString = ShortcutToolTips.ClearAllShortcut;
                if (ShortcutToolTips.ClearAllShortcut.Contains("+ "))
                    shortcutsString = Program.RightOf(ShortcutToolTips.ClearAllShortcut, "+ ");

                if (key.Equals(new KeysConverter().ConvertFrom(shortcutsString)))
                {
                    OnHotKeyPressed(new HotKeyEventArgs(HotKeyEventArgs.OPERATION_TODO.CLEAR_ALL));
                }
            }
        }
    }
}
