/*
 * Collapses FileSystemWatcher events on a folder tree into at most one Deleted and one Created
 * event per quiet period. Each watcher event stores its args as the latest of its kind under a
 * lock and pushes a one-shot timer back by QuietMilliseconds. When the timer fires, raise takes
 * and clears both slots and raises Deleted before Created, carrying only the last event's args.
 * The timer callback runs on a thread-pool thread, so handlers do not run on the UI thread.
 */
using System;
using System.IO;
using System.Threading;

namespace EnvironmentVariables
{
    /// <summary>
    /// Watches a folder and its subfolders, and buffers the changes: a burst of creations or
    /// deletions (a copy of many files) raises Created or Deleted once, after the folder has been
    /// quiet for QuietMilliseconds. A rename counts as a deletion and a creation.
    /// </summary>
    public class BufferedFileSystemWatch : IDisposable
    {
        public event FileSystemEventHandler Created;
        public event FileSystemEventHandler Deleted;

        private FileSystemWatcher watcher;
        private Timer timer;
        private readonly object LOCK = new object();
        private FileSystemEventArgs lastCreated;
        private FileSystemEventArgs lastDeleted;

        public BufferedFileSystemWatch(string folder)
        {
            QuietMilliseconds = 500;
            watcher = new FileSystemWatcher(folder);
            watcher.IncludeSubdirectories = true;
            watcher.Created += (sender, e) => buffer(e, true);
            watcher.Deleted += (sender, e) => buffer(e, false);
            watcher.Renamed += (sender, e) =>
            {
                // The old path is rebuilt as a Deleted event, so a rename fills both slots; the
                // renamed args then go into the Created slot.
                buffer(new FileSystemEventArgs(WatcherChangeTypes.Deleted, Path.GetDirectoryName(e.OldFullPath), e.OldName), false);
                buffer(e, true);
            };
            // Starts disarmed with an Infinite due time; only buffer arms it.
            timer = new Timer(raise, null, Timeout.Infinite, Timeout.Infinite);
        }

        public int QuietMilliseconds { get; set; }

        public bool EnableRaisingEvents
        {
            get { return watcher.EnableRaisingEvents; }
            set { watcher.EnableRaisingEvents = value; }
        }

        private void buffer(FileSystemEventArgs e, bool created)
        {
            lock (LOCK)
            {
                if (created)
                {
                    lastCreated = e;
                }
                else
                {
                    lastDeleted = e;
                }
                // Each call restarts the countdown with no period, so a steady stream keeps
                // postponing raise; e.g. events every 300 ms with a 500 ms quiet time raise
                // nothing until they stop.
                timer.Change(QuietMilliseconds, Timeout.Infinite);
            }
        }

        private void raise(object state)
        {
            FileSystemEventArgs created;
            FileSystemEventArgs deleted;
            lock (LOCK)
            {
                created = lastCreated;
                deleted = lastDeleted;
                // Clearing under the lock makes an event that arrives while handlers run start a
                // new batch and re-arm the timer.
                lastCreated = null;
                lastDeleted = null;
            }
            // Handlers run outside the lock, so a slow handler does not block buffering.
            if (deleted != null && Deleted != null)
            {
                Deleted(this, deleted);
            }
            if (created != null && Created != null)
            {
                Created(this, created);
            }
        }

        public void Dispose()
        {
            watcher.Dispose();
            timer.Dispose();
        }
    }
}
