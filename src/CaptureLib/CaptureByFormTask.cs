using BlurScreen.Forms;

namespace BlurScreen.CaptureLib
{
    /// <summary>
    /// Runs a capture screen for itself as a modal dialog.
    /// </summary>
    public class CaptureByFormTask : CaptureScreenTaskBase
    {
        protected override void Run()
        {
            using (var form = new CaptureScreenForm(this))
            {
                form.ShowDialog();
            }
        }
    }
}
