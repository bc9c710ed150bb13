/*
 * Polls a DirectoryEx tree with one background thread per directory, reporting changes and
 * deletions to subscribers. Each thread sleeps two seconds and tells the view it ticked. It then
 * raises DirectoriesChanged when the directory's Changed flag is set and DirectoryDeleted when its
 * Deleted flag is set, and finally refreshes the directory's icon. The monitor only reads Deleted,
 * and reads then clears Changed. The events fire on the polling threads, not the UI thread.
 */
using System.Windows.Forms;
using System.Threading;

namespace DirectoryTreeEx
{
    public class DirectoryMonitorEx
    {
        /// <summary>
        /// View is assigned before AddDirectory because the threads it starts call into View.
        /// </summary>
        public DirectoryMonitorEx(MyTreeView tv, DirectoryEx dir)
        {
            View = tv;
            AddDirectory(dir);
        }
        public MyTreeView View { get; private set; }

        /// <summary>
        /// Depth-first: one thread per directory, parent before children; subDirs is walked only
        /// here, at construction.
        /// </summary>
        void AddDirectory(DirectoryEx dir)
        {
            dir.thread = new Thread(MonitorDirectory);
            // A background thread, so that closing the program ends the polling too.
            dir.thread.IsBackground = true;
            dir.thread.Start(dir);

            // Add subdirectories recursively
            foreach (DirectoryEx subdir in dir.subDirs)
                AddDirectory(subdir);
        }
        void MonitorDirectory(object var)
        {
            // loop forever
            while (true)
            {
                Thread.Sleep(2000);

                DirectoryEx dir = (DirectoryEx)var;
                View.Tick(dir);

                // Handlers run here, on this worker thread; anything they throw is swallowed by
                // the empty catch.
                try
                {
                    // change event
                    if (dir.Changed)
                    {
                        OnDirectoriesChanged(new DirectoryChangedEventArgs(dir));
                        dir.Changed = false;
                    }

                    // deleted event
                    if (dir.Deleted)
                    {
                        OnDirectoryDeleted(new DirectoryDeletedEventArgs(dir));
                        // A deleted directory stops its own polling by aborting this same thread.
                        lock (dir.thread)
                            dir.thread.Abort();
                    }
                }
                catch 
                {
                }
                // Every poll, and any failure in the handlers, ends by refreshing the icon,
                // marshalled to the UI thread when needed.
                if (View.InvokeRequired)
                    View.Invoke(new dChangeHandler(UpdateImageIndexThreaded), dir);
                else
                    dir.UpdateIconIndex();
            }
        }

        // uses Invoke to call ChangeImageIndex asynchronously
        delegate void dChangeHandler(DirectoryEx dir);
        void UpdateImageIndexThreaded(DirectoryEx dir)
        {
            dir.UpdateIconIndex();
        }

        public event DirectoryChangedHandler DirectoriesChanged;
        /// <summary>
        /// Protected virtual so a derived monitor can intercept or extend the notification.
        /// </summary>
        protected virtual void OnDirectoriesChanged(DirectoryChangedEventArgs e)
        {
            if (DirectoriesChanged != null)
                DirectoriesChanged(this, e);
        }
        public event DirectoryDeletedHandler DirectoryDeleted;
        protected virtual void OnDirectoryDeleted(DirectoryDeletedEventArgs e)
        {
            if (DirectoryDeleted != null)
                DirectoryDeleted(this, e);
        }
    }
}
