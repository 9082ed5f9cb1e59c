/*
 * Edits the stored blur intensity and shortcuts and turns the shortcuts into hot keys.
 * SetShortcuts parses each stored shortcut with ReadShortcut and registers it on a new
 * KeyboardHook bound to this window's handle. WndProc hands every message to that hook, whose
 * HotKeyPressed event starts a blur or clears all through Program.g_ControlPanel. Save checks both
 * shortcuts, stores them, then calls SetShortcuts again.
 */
using System;
using System.Windows.Forms;
using BlurScreen.Properties;

namespace BlurScreen.Forms
{
    /// <summary>
    /// Sets the blur intensity and the Start Blur and Clear All shortcuts, which are hot keys on
    /// this window's own handle. Closing the window hides it, so they keep working.
    /// </summary>
    public class BlurScreenSettings : Form
    {
        private KeyboardHook p_KeyboardHook;

        public BlurScreenSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registers both shortcuts, replacing the ones registered before.
        /// </summary>
        public void SetShortcuts()
        {
            p_KeyboardHook?.Dispose();
            // On the first call, reading Handle may create the window, and the messages of that
            // creation reach WndProc while p_KeyboardHook is still null.
            p_KeyboardHook = new KeyboardHook(Handle);
            p_KeyboardHook.HotKeyPressed += KeyboardHook_HotKeyPressed;
            p_KeyboardHook.Register(ReadShortcut(ShortcutToolTips.StartBlurShortcut));
            p_KeyboardHook.Register(ReadShortcut(ShortcutToolTips.ClearAllShortcut));
        }

        /// <summary>
        /// Reads a shortcut such as "Control + B" the way KeyboardHook does; null when its key can't
        /// be read.
        /// </summary>
        private static HotKey ReadShortcut(string shortcut)
        {
            // Example: "Control + B" contains "+ ", so "Control" becomes the modifier and RightOf
            // gives "B" as the key; text without "+ " is read whole as the key. An unknown
            // modifier name makes Enum.Parse throw, which yields null.
            var modifier = BlurScreen.ModifierKeys.None;
            var key = shortcut;
            try
            {
                if (shortcut.Contains("+ "))
                {
                    modifier = (BlurScreen.ModifierKeys)Enum.Parse(typeof(BlurScreen.ModifierKeys),
                        shortcut.Substring(0, shortcut.IndexOf("+ ")).Trim());
                    key = Program.RightOf(shortcut, "+ ");
                }

                var keys = (Keys)new KeysConverter().ConvertFrom(key);
                return keys == Keys.None ? null : new HotKey(modifier, keys);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void KeyboardHook_HotKeyPressed(object sender, HotKeyEventArgs e)
        {
            // Any operation other than START_BLUR clears all.
            if (e.nOperation == HotKeyEventArgs.OPERATION_TODO.START_BLUR)
                Program.g_ControlPanel.StartBLUR();
            else
                Program.g_ControlPanel.ClearALL();
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            p_KeyboardHook?.WndProc(ref m);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Only a showing reloads the fields, so edits that were never saved are dropped the
            // next time the window appears.
            if (!Visible)
                return;

            numericBlurIntensity.Value = Settings.Default.BlurIntensity;
            textStartBlur.Text = ShortcutToolTips.StartBlurShortcut;
            textClearAll.Text = ShortcutToolTips.ClearAllShortcut;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Other close reasons, such as the application exiting, close the window for real.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private void ButtonSave_Click(object sender, EventArgs e)
        {
            // Both shortcuts are checked before anything is stored, so a refusal leaves the
            // intensity, the shortcuts and the hot keys as they were, and keeps the window open.
            if (ReadShortcut(textStartBlur.Text) == null || ReadShortcut(textClearAll.Text) == null)
            {
                MessageBox.Show("A shortcut's key can't be read.", "BlurScreen", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            Settings.Default.BlurIntensity = (int)numericBlurIntensity.Value;
            Settings.Default.Save();
            ShortcutToolTips.Instance.StartBlur_Shortcut = textStartBlur.Text;
            ShortcutToolTips.Instance.ClearAll_Shortcut = textClearAll.Text;
            ShortcutToolTips.Instance.Save();
            // SetShortcuts reads from ShortcutToolTips, not from the text boxes, so it must follow
            // the store above.
            SetShortcuts();
            Hide();
        }

        private Label labelBlurIntensity;
        private Label labelStartBlur;
        private Label labelClearAll;
        public NumericUpDown numericBlurIntensity;
        public TextBox textStartBlur;
        public TextBox textClearAll;
        public Button buttonSave;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelBlurIntensity = new System.Windows.Forms.Label();
            this.labelStartBlur = new System.Windows.Forms.Label();
            this.labelClearAll = new System.Windows.Forms.Label();
            this.numericBlurIntensity = new System.Windows.Forms.NumericUpDown();
            this.textStartBlur = new System.Windows.Forms.TextBox();
            this.textClearAll = new System.Windows.Forms.TextBox();
            this.buttonSave = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numericBlurIntensity)).BeginInit();
            this.SuspendLayout();
            // 
            // labelBlurIntensity
            // 
            this.labelBlurIntensity.Location = new System.Drawing.Point(12, 15);
            this.labelBlurIntensity.Size = new System.Drawing.Size(110, 20);
            this.labelBlurIntensity.Text = "Blur intensity";
            // 
            // labelStartBlur
            // 
            this.labelStartBlur.Location = new System.Drawing.Point(12, 45);
            this.labelStartBlur.Size = new System.Drawing.Size(110, 20);
            this.labelStartBlur.Text = "Start Blur";
            // 
            // labelClearAll
            // 
            this.labelClearAll.Location = new System.Drawing.Point(12, 75);
            this.labelClearAll.Size = new System.Drawing.Size(110, 20);
            this.labelClearAll.Text = "Clear All";
            // 
            // numericBlurIntensity
            // 
            this.numericBlurIntensity.Location = new System.Drawing.Point(130, 12);
            this.numericBlurIntensity.Minimum = 1;
            this.numericBlurIntensity.Maximum = 100;
            this.numericBlurIntensity.Size = new System.Drawing.Size(150, 20);
            this.numericBlurIntensity.Value = 5;
            // 
            // textStartBlur
            // 
            this.textStartBlur.Location = new System.Drawing.Point(130, 42);
            this.textStartBlur.Size = new System.Drawing.Size(150, 20);
            // 
            // textClearAll
            // 
            this.textClearAll.Location = new System.Drawing.Point(130, 72);
            this.textClearAll.Size = new System.Drawing.Size(150, 20);
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(205, 105);
            this.buttonSave.Size = new System.Drawing.Size(75, 25);
            this.buttonSave.Text = "Save";
            this.buttonSave.Click += new System.EventHandler(this.ButtonSave_Click);
            // 
            // BlurScreenSettings
            // 
            this.AcceptButton = this.buttonSave;
            this.ClientSize = new System.Drawing.Size(294, 142);
            this.Controls.Add(this.labelBlurIntensity);
            this.Controls.Add(this.labelStartBlur);
            this.Controls.Add(this.labelClearAll);
            this.Controls.Add(this.numericBlurIntensity);
            this.Controls.Add(this.textStartBlur);
            this.Controls.Add(this.textClearAll);
            this.Controls.Add(this.buttonSave);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BlurScreenSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BlurScreen Settings";
            ((System.ComponentModel.ISupportInitialize)(this.numericBlurIntensity)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
