/*
 * A TreeView bound to a directory tree: construction starts a DirectoryMonitorEx over it. The
 * monitor's events mark the view busy and rebuild the current DirectoryEx, or hide the parent
 * control on deletion. The Activity flag drives the wait cursor and an ActivityChanged event, and
 * a monitor Tick on the current, non-network directory ends activity. Selecting a TreeNodeEx makes
 * its directory and path current, and right-click selects the node under the pointer.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace DirectoryTreeEx
{
    public class MyTreeView : TreeView
    {
        public MyTreeView(DirectoryEx dir)
        {
            path = dir.dir.FullName;
            // Monitor events fire on its polling threads, so both handlers below run off the UI
            // thread.
            DirectoryMonitorEx monitor = new DirectoryMonitorEx(this, dir);

            monitor.DirectoriesChanged += delegate(object sender, DirectoryChangedEventArgs args)
            {
                Activity = true;
                UpdateDir();
            };

            monitor.DirectoryDeleted += delegate(object sender, DirectoryDeletedEventArgs args)
            {
                // Hides the containing control; a null Parent throws, and the monitor's catch
                // absorbs it.
                Parent.Visible = false;
            };
        }

        string path;
        public bool ReadOnly;

        private void UpdateDir()
        {
            if (!ReadOnly && path != null)
            {
                dir = new DirectoryEx(path, null);
                UseWaitCursor = false;
            }
        }


        /// <summary>
        /// Right-click selects the node without calling base, so MouseDown subscribers never see
        /// right presses; a click on empty space changes nothing.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            switch (e.Button)
            {
                case MouseButtons.Right:               
                    TreeNode tn = this.GetNodeAt(e.X, e.Y);
                    if (tn != null)
                        this.SelectedNode = tn;
                    break;
                    
                default:
                    base.OnMouseDown(e);
                    break;
            }
        }
        public DirectoryEx dir;
        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            if (e.Node is TreeNodeEx)
            {
                dir = ((TreeNodeEx)e.Node).dir;
                path = e.Node.FullPath;
                base.OnAfterSelect(e);
            }
            UseWaitCursor = false;
            SelectedNode = e.Node;
        }

        public class ActivityChangedEventArgs : EventArgs
        {
            public ActivityChangedEventArgs(bool Activated) { activated = Activated; }
            private bool activated;
            public bool Activated { get { return activated; } set { activated = value; } }
        }
        public delegate void ActivityChangedHandler(object sender, ActivityChangedEventArgs e);


        bool activity;
        public event ActivityChangedHandler ActivityChanged;
        public bool Activity
        {
            get
            {
                return activity;
            }
            // Setting false clears ReadOnly first so the UpdateDir below rebuilds; ActivityChanged
            // fires on every set, even when the value is unchanged.
            set
            {
                if (value)
                {
                    UseWaitCursor = true;
                }
                else
                {
                    ReadOnly = false;
                    UseWaitCursor = false;
                    UpdateDir();
                }
                activity = value;
                if (ActivityChanged != null)
                    ActivityChanged(this, new ActivityChangedEventArgs(value));
            }
        }

        /// <summary>
        /// == compares references, so only the thread polling the exact object held in dir matches;
        /// paths starting with two backslashes never end activity here.
        /// </summary>
        public void Tick(DirectoryEx _dir)
        {
            if (_dir == dir && (!_dir.dir.FullName.StartsWith(@"\\")))
            {
                Activity = false;
            }
        }
    }
}
