using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace DirectoryTreeEx
{
    /// <summary>
    /// One folder on disk, paired with its tree node and a watcher; building one builds the whole
    /// subtree below it at once.
    /// </summary>
    public class DirectoryEx
    {
        /// <summary>
        /// Sub directories contained within the node
        /// </summary>
        public DirectoryEx[] subDirs;
        /// <summary>
        /// The DirectoryInfo object
        /// </summary>
        public DirectoryInfo dir;
        /// <summary>
        /// Reference to the tree node
        /// </summary>
        public TreeNodeEx node;
        /// <summary>
        /// File System Watcher object used to check FS events (internal only)
        /// </summary>
        public FileSystemWatcher fsw;
        /// <summary>
        /// The DirectoryTree object
        /// </summary>
        public DirectoryTree owner;
        /// <summary>
        /// The thread that watches this folder (DirectoryMonitorEx)
        /// </summary>
        public Thread thread;
        /// <summary>
        /// Set when the watcher reports a change in this folder; the monitor clears it
        /// </summary>
        public bool Changed;
        /// <summary>
        /// True once the folder no longer exists
        /// </summary>
        public bool Deleted { get { return !Directory.Exists(dir.FullName); } }

        /// <summary>
        /// Shows DirectoryTree's open folder image (0) on an expanded node, else the closed one (1)
        /// </summary>
        public void UpdateIconIndex()
        {
            node.ImageIndex = node.SelectedImageIndex = node.IsExpanded ? 0 : 1;
        }

        /// <summary>
        /// Stops the watchers of this folder and of every folder below it
        /// </summary>
        public void closeWatchers()
        {
            if (fsw != null)
            {
                fsw.Dispose();
                fsw = null;
            }
            if (subDirs != null)
            {
                foreach (DirectoryEx sub in subDirs)
                    sub.closeWatchers();
            }
        }

        /// <summary>
        /// The default constructor for the DirectoryEx class
        /// </summary>
        /// <param name="Dir">The directory path</param>
        /// <param name="Owner">The owner (DirectoryTree) class</param>
        public DirectoryEx(string Dir, object Owner)
        {
            // A null owner is allowed; such an instance loads its folders but never rebuilds on
            // disk events, because reset and resetTo need an owner.
            if (Owner != null)
            {
                owner = (DirectoryTree)Owner;
            }
            dir = new DirectoryInfo(Dir);
            node = new TreeNodeEx(this);
            init();
        }

        /// <summary>
        /// An alternate constructor for the DirectoryEx class
        /// </summary>
        /// <param name="Dir">The DirectoryInfo object</param>
        /// <param name="Owner">The owner (DirectoryTree) class</param>
        public DirectoryEx(DirectoryInfo Dir, object Owner)
        {
            if (Owner != null)
            {
                owner = (DirectoryTree)Owner;
            }
            dir = Dir;
            node = new TreeNodeEx(this);
            init();
        }

        /// <summary>
        /// Initializes the class
        /// </summary>
        public void init()
        {
            loadDirs();
        }

        /// <summary>
        /// Loads all sub directories within the node (uses recursion)
        /// </summary>
        public void loadDirs()
        {
            // A missing path gets no watcher and no subDirs array, so subDirs stays null rather
            // than empty.
            if (Directory.Exists(dir.FullName))
            {
                fsw = new FileSystemWatcher(dir.FullName);
                fsw.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName |
                    NotifyFilters.LastWrite | NotifyFilters.LastAccess;
                // Events are turned on before the handlers are attached; any change in that gap
                // goes unreported.
                fsw.EnableRaisingEvents = true;
                // Each folder watches only its direct children; every nested DirectoryEx has its
                // own watcher, one per folder in the tree.
                fsw.IncludeSubdirectories = false;
                fsw.Changed += new FileSystemEventHandler(fsw_Changed);
                fsw.Created += new FileSystemEventHandler(fsw_Created);
                fsw.Deleted += new FileSystemEventHandler(fsw_Deleted);
                fsw.Renamed += new RenamedEventHandler(fsw_Renamed);
                loadSubDirs();
            }
        }

        /// <summary>
        /// Loads the sub directories
        /// </summary>
        public void loadSubDirs()
        {
            bool success = false;
            DirectoryInfo[] di = null;
            int attempts = 0;
            // Up to 20 tries 50 ms apart, about one second in all, for folders that are locked or
            // still being created. Every error is retried the same way.
            while (!success && attempts < 20)
            {
                try
                {
                    di = dir.GetDirectories();
                    success = true;
                }
                catch
                {
                    attempts++;
                    Thread.Sleep(50);
                    success = false;
                }
            }

            // After all tries fail, the folder is shown with no children instead of raising an
            // error.
            if (di == null)
            {
                di = new DirectoryInfo[0];
            }

            // Filled before it is published, so a tree being built from subDirs on another thread
            // never meets an empty slot. The folders it replaces stop watching, so only the new
            // subtree raises rebuilds.
            DirectoryEx[] subs = new DirectoryEx[di.Length];
            for (int i = 0; i < di.Length; i++)
            {
                subs[i] = new DirectoryEx(di[i], owner);
            }
            if (subDirs != null)
            {
                foreach (DirectoryEx old in subDirs)
                    old.closeWatchers();
            }
            subDirs = subs;
        }

        /// <summary>
        /// Resets the node with the specified path
        /// </summary>
        /// <param name="searchFrom">The node from with to start searching from (not really used)</param>
        /// <param name="searchTo">The path of the contents to find</param>
        public void resetTo(TreeNodeEx searchFrom, string searchTo)
        {
            if (owner != null)
            {
                loadSubDirs();
                node.Nodes.Clear();
                // A rebuild starts from disk on the watcher thread, then the node rebuild is
                // passed to the owner's UI thread through Invoke. Reading Handle creates the
                // handle if it does not exist yet.
                if (!owner.Handle.Equals(null))
                {
                    owner.Invoke(owner.delBuildTreeTo, new object[] { node, searchFrom, searchTo });
                }
            }
        }

        /// <summary>
        /// Forces a reset (recursive) on all sub directories, updating those directories that have changed
        /// </summary>
        public void reset()
        {
            try
            {
                // No rebuild while the owner is being disposed or its reset flag is set.
                if (owner != null && owner.Disposing == false && owner.reset == false)
                {
                    // A nonzero ignoreCount swallows one event per decrement, so changes the owner
                    // makes itself can skip a rebuild.
                    if (owner.ignoreCount == 0)
                    {
                        loadSubDirs();
                        if (!owner.Handle.Equals(null))
                        {
                            // The nodes belong to the UI thread, so they are cleared there too.
                            owner.Invoke(new MethodInvoker(node.Nodes.Clear));
                            owner.Invoke(owner.delBuildTree, new object[] { node });
                        }
                    }
                    else
                    {
                        owner.ignoreCount--;
                    }
                }
            }
            catch
            {
            }
        }

        #region ****Event Handlers****

        /// <summary>
        /// FileSystemEventHandler used to deal with directories that change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void fsw_Changed(object sender, FileSystemEventArgs e)
        {
        }

        /// <summary>
        /// FileSystemEventHandler used to deal with directories that are created
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void fsw_Created(object sender, FileSystemEventArgs e)
        {
            Changed = true;
            reset();
        }

        /// <summary>
        /// FileSystemEventHandler used to deal with directories that are deleted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void fsw_Deleted(object sender, FileSystemEventArgs e)
        {
            Changed = true;
            reset();
        }

        /// <summary>
        /// FileSystemEventHandler used to deal with directories that are renamed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void fsw_Renamed(object sender, RenamedEventArgs e)
        {
            Changed = true;
            reset();
        }
        #endregion

    }
}
