/*
 * A borderless window that shows one patch image, placed and sized by CaptureScreenForm. A right
 * click closes it.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace BlurScreen.Forms
{
    public class FormBlurArea : Form
    {
        private IContainer components = null;

        public FormBlurArea()
        {
        }

        /// <summary>Forced to take down the blur screen by clicking the right mouse button</summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            // Only the right button closes the patch; base still runs afterwards and raises
            // MouseClick.
            if (e.Button.Equals(MouseButtons.Right))
            {
                Close();
            }

            base.OnMouseClick(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // base.OnPaint is not called, so the image is drawn only here, once, at its own pixel
            // size from the top-left. The form is sized to the selection, so the image fills it.
            if (BackgroundImage != null)
            {
                e.Graphics.DrawImage(BackgroundImage, 0, 0, BackgroundImage.Width, BackgroundImage.Height);
            }
        }

        private void FormBlurArea_Load(object sender, EventArgs e)
        {
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout(); 
            AutoScaleMode = AutoScaleMode.Inherit;
            ClientSize = new Size(0, 0);
            ControlBox = false;
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new Size(1, 1);
            Name = "FormBlurArea";
            ShowIcon = false;
            ShowInTaskbar = false;
            TopMost = true; 
            ResumeLayout(false);
        }

        #endregion
    }
}
