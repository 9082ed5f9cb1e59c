/*
 * Pairs a key with modifier flags. Equality and hashing both come from ToString, so two instances
 * match exactly when their text forms match, such as "Control+B".
 */
using System;
using System.Windows.Forms;

namespace BlurScreen
{
    /// hot key which consists of a key and modifiers, for instance CTRL + A
    public class HotKey
    {
        public ModifierKeys Modifier { get; private set; }
        public Keys Key { get; private set; }

        public HotKey(ModifierKeys modifier, Keys key)
        {
            Modifier = modifier;
            Key = key;
        }

        public virtual void Dispose()
        {
            Key = Keys.None;
            Modifier = ModifierKeys.None;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            var k = obj as HotKey;
            // Compares text forms, so Alt|Control with B ("Alt, Control+B") equals any other
            // HotKey holding the same pair.
            return k != null && obj.ToString().Equals(ToString());
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return Modifier.Equals(ModifierKeys.None)
                    ? Key.ToString()
                    : Modifier + "+" + Key.ToString();
        }
    }
}
