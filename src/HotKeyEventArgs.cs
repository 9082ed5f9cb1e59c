/*
 * Event data for a pressed shortcut: nOperation carries START_BLUR or CLEAR_ALL, and the
 * constructor leaves p_HotKey unset.
 */
using System;

namespace BlurScreen
{
    public delegate void HotKeyEventHandler(object sender, HotKeyEventArgs e);

    public class HotKeyEventArgs : EventArgs
    {
        public enum OPERATION_TODO{START_BLUR, CLEAR_ALL};
        public OPERATION_TODO nOperation;
        public HotKey p_HotKey;
        public HotKeyEventArgs(OPERATION_TODO Operation)
        {
            nOperation = Operation;
        }
    }
}
