/*
 * Holds the current selection path, a commit flag and a stack of earlier committed paths used for
 * undo. SetSelectedPath archives a committed path when it replaces it and disposes an uncommitted
 * one, then recomputes RegionBound and raises SelectedPathChanged. RestoreLastCommit reverts a
 * pending change to the newest archived path. Dispose frees the current path and every archived
 * one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace BlurScreen.Tools
{
    public class RegionManager : IDisposable
    {
        public Rectangle RegionBound { get; private set; }

        readonly Stack<GraphicsPath> historyPath = new Stack<GraphicsPath>();

        public bool IsCommited { get; private set; }

        public GraphicsPath SelectedPath { get; private set; }


        public void Dispose()
        {
            FreeResource();
            while (historyPath.Count > 0)
                historyPath.Pop().Dispose();
        }

        void FreeResource()
        {
            if (SelectedPath != null)
            {
                SelectedPath.Dispose();
                SelectedPath = null;
            }
        }

        public event EventHandler SelectedPathChanged;

        protected virtual void OnSelectedPathChanged() => SelectedPathChanged?.Invoke(this, EventArgs.Empty);

        private void UpdateBound()
        {
            if (SelectedPath == null)
            {
                RegionBound = Rectangle.Empty;
                return;
            }

            var bound = SelectedPath.GetBounds();

            // GetBounds returns floats, and each cast truncates toward zero, so a width of 10.7
            // becomes 10.
            RegionBound = new Rectangle((int)bound.Left, (int)bound.Top,
                    (int)bound.Width, (int)bound.Height);
        }

        public void CopyBound(Rectangle rect)
        {
            // Sets only the bound: the path is unchanged, no event is raised, and the next
            // SetSelectedPath overwrites it.
            RegionBound = new Rectangle(rect.Left, rect.Top, rect.Width, rect.Height);
        }

        public void RestoreLastCommit()
        {
            if (IsCommited)
                return;
            // With nothing archived, cancelling clears the selection; SetSelectedPath disposes the
            // pending path.
            SetSelectedPath(historyPath.Count > 0 ? historyPath.Pop() : null, true);
        }

        public void SetSelectedPath(GraphicsPath path, bool commitChanged)
        {
            // Only the first change after a commit archives the committed path. Later drafts in
            // the same drag dispose one another, so each commit leaves one undo step.
            if (IsCommited && SelectedPath != null)
                historyPath.Push(SelectedPath);
            else
                FreeResource();

            SelectedPath = path;
            IsCommited = commitChanged;

            UpdateBound();

            OnSelectedPathChanged();
        }


        /// <summary>
        /// indicate region is commit  for change (discrad any earlier operation). generally called
        ///  by other tools operation 
        /// </summary>
        public void CommitChange()
        {
            // Raises no event, so the path and bound stay as they were already set.
            IsCommited = true;
        }


    }
}
