/*
 * Carries an integer progress value to event handlers; the constructor sets it, and it stays
 * settable afterwards.
 */
using System;

namespace ProteomicsTools.GOClustering
{
    public class ProgressBarEventArgs : EventArgs
    {
        private int progress;

        public int Progress { get => progress; set => progress = value; }

        public ProgressBarEventArgs(int currentProgress)
        {
            this.Progress = currentProgress;
        }
    }
}
