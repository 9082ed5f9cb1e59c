using System;

namespace BlurScreen.CaptureLib
{
    /// <summary>
    /// A capture task: only one runs at a time, as CaptureScreen.Instance.ActiveTask.
    /// </summary>
    public abstract class CaptureScreenTaskBase : IDisposable
    {
        /// <summary>
        /// Returns false while another task is active; else runs this one and returns true once the
        /// run has ended.
        /// </summary>
        public bool RegisterAndRun()
        {
            if (CaptureScreen.Instance.ActiveTask != null)
                return false;

            CaptureScreen.Instance.ActiveTask = this;
            Run();
            return true;
        }

        protected abstract void Run();

        /// <summary>
        /// Ends this task as the active one.
        /// </summary>
        public void FinishTask(object result)
        {
            if (ReferenceEquals(CaptureScreen.Instance.ActiveTask, this))
                CaptureScreen.Instance.ActiveTask = null;
        }

        public void Dispose()
        {
            FinishTask(null);
        }
    }
}
