/*
 * Hosts a TreeViewEx inside a user control that shows a folder hierarchy built from DirectoryEx
 * objects, with a context menu and the Delete key for refreshing, creating and deleting folders.
 * After setRootDir creates the root DirectoryEx, buildTree fills the tree, and later partial
 * rebuilds go through AddNode, which skips any folder whose lower-case full path is in
 * DisplayDirsExclusion. Deletion collects the selected paths that are not in DeleteDirsExclusion,
 * hands them to shell32Ops, and raises OnDirectoryDeleted and OnDirectoryChanged around that call.
 * The ignoreCount field is shared by the delete and new-folder paths and buildTree: while it is
 * positive, rebuild requests without the ignore flag are dropped.
 */
namespace DirectoryTreeEx
{
    using System;
    using System.ComponentModel;
    using System.Collections;
    using System.Windows.Forms;
    using System.Drawing;
    using System.IO;
    using System.Data;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using TheVaultLib;

    public class DirectoryTree : UserControl
    {
        public Container components = null;
        public DirectoryEx root;
        public TreeViewEx tree;
        public ImageList imageList;

        public DelegateBuildTree delBuildTree;
        public DelegateSetNode delSetNode;
        public DelegateBuildTreeTo delBuildTreeTo;

        /// <summary>
        /// All three tables are tested with Contains on the folder's full path after ToLower, so
        /// keys must be stored as lower-case full paths. A display exclusion hides the folder and
        /// its whole subtree, a delete exclusion disables or skips deletion, and a withdraw
        /// exclusion disables Withdraw for multi-selections.
        /// </summary>
        public Hashtable DisplayDirsExclusion;
        public Hashtable DeleteDirsExclusion;
        public Hashtable WithdrawDirsExclusion;

        public ContextMenu menu;
        public MenuItem delete;
        public MenuItem newFolder;
        public MenuItem refresh;
        public MenuItem withdrawal;

        public shell32Ops shellops;

        /// <summary>
        /// Number of upcoming buildTree(node) calls to drop; each dropped call decrements it, and
        /// the delete and new-folder paths set it before a filesystem change and put it back to
        /// zero afterwards.
        /// </summary>
        public int ignoreCount;
        /// <summary>
        /// Set true just before a shell delete or a directory creation and set false once that call
        /// returns.
        /// </summary>
        public bool reset;

        /// <summary>
        /// Used only to send message 0x1f to the tree's context menu window when a menu item runs
        /// while ContextMenuShowing is set.
        /// </summary>
        [DllImport("user32.dll", CharSet=CharSet.Auto)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Both events keep a private backing delegate so the class can raise them directly; the
        /// Synchronized accessors lock on the instance while subscribers are added or removed.
        /// </summary>
        private DirectoryChangedHandler OnDirectoryChangedAssigned;
        public event DirectoryChangedHandler OnDirectoryChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                OnDirectoryChangedAssigned += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                OnDirectoryChangedAssigned -= value;
            }
        }

        private DirectoryDeletedHandler OnDirectoryDeletedAssigned;
        public event DirectoryDeletedHandler OnDirectoryDeleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                OnDirectoryDeletedAssigned += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                OnDirectoryDeletedAssigned -= value;
            }
        }

        public DataTable strings;

        /// <summary>
        /// The tree and the three tables must exist, and strings must be assigned, before init
        /// runs, because init wires the tree and reads the menu captions from strings.
        /// </summary>
        public DirectoryTree(DataTable str)
        {
            strings = str;
            tree = new TreeViewEx();
            DeleteDirsExclusion = new Hashtable();
            DisplayDirsExclusion = new Hashtable();
            WithdrawDirsExclusion = new Hashtable();
            this.init();
        }

        /// <summary>
        /// buildTree reads root.node, so this has to be called before the first full build.
        /// </summary>
        public void setRootDir(string dir)
        {
            root = new DirectoryEx(dir,this);
        }

        public void SetNode(TreeNodeEx node, string name)
        {
            findNode(node,name);
        }

        /// <summary>
        /// Does the same as SetNode(name); init binds delSetNode to this method.
        /// </summary>
        public void InvokeSetNode(string name)
        {
            findNode(tree.root,name);
        }

        public void SetNode(string name)
        {
            findNode(tree.root,name);
        }

        /// <summary>
        /// Depth-first, pre-order search that compares trimmed, lower-cased text, so a node shown
        /// as "Docs" matches "docs "; the first match is focused, scrolled into view and selected,
        /// and the true result stops the search in every caller up the recursion.
        /// </summary>
        public bool findNode(TreeNodeEx node, string name)
        {
            if(node.Text.ToLower().Trim()==name.ToLower().Trim())
            {
                tree.Focus();
                node.EnsureVisible();
                tree.setSelected(node);
                return true;
            }
            int count = node.Nodes.Count;
            for(int i=0;i<count;i++)
            {
                if(findNode((TreeNodeEx)node.Nodes[i],name))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Subscribes to the control's and the tree's events, builds the image list and the context
        /// menu, and adds the tree as the only child control.
        /// </summary>
        public void init()
        {
            this.Resize+=new EventHandler(DirectoryTree_Resize);

            delBuildTree = new DelegateBuildTree(this.buildTree);
            delSetNode = new DelegateSetNode(this.InvokeSetNode);
            delBuildTreeTo = new DelegateBuildTreeTo(this.buildTreeTo);

            imageList = new ImageList();
            // Index 0 holds the open-folder icon and index 1 the closed-folder icon; nodes choose
            // between them by index.
            imageList.Images.Add(IconReader.GetFolderIcon(IconReader.EnumIconSize.Small,IconReader.EnumFolderType.Open));
            imageList.Images.Add(IconReader.GetFolderIcon(IconReader.EnumIconSize.Small,IconReader.EnumFolderType.Closed));
            imageList.TransparentColor = Color.Black;

            this.tree.ImageList = imageList;
            this.tree.Location = new System.Drawing.Point(0,0);
            this.tree.Size = new Size(Width,Height);
            this.tree.Show();
            this.tree.OnDirectoryChanged+=new DirectoryChangedHandler(this.tree_OnDirectoryChanged);
            this.tree.DragDrop+=new DragEventHandler(this.tree_DragDrop);
            this.tree.DragEnter+=new DragEventHandler(this.tree_DragEnter);
            this.tree.DragOver+=new DragEventHandler(this.tree_DragOver);
            this.tree.KeyDown+=new KeyEventHandler(this.tree_KeyDown);
            
            this.Controls.Add(this.tree);

            menu = new ContextMenu();
            menu.Popup+=new EventHandler(this.menu_Popup);
            // Without a strings table the captions fall back to English; otherwise row 0 must
            // exist and have the delete, newfolder, withdraw and refresh columns, or init throws.
            if(strings==null)
            {
                delete = new MenuItem("Delete");
                newFolder = new MenuItem("New Folder");
                withdrawal = new MenuItem("Withdraw");
                refresh = new MenuItem("Refresh");
            }
            else
            {
                delete = new MenuItem(strings.Rows[0]["delete"].ToString());
                newFolder = new MenuItem(strings.Rows[0]["newfolder"].ToString());
                withdrawal = new MenuItem(strings.Rows[0]["withdraw"].ToString());
                refresh = new MenuItem(strings.Rows[0]["refresh"].ToString());
            }
            // Withdraw gets no Click handler here, so choosing it has no effect inside this class.
            delete.Click+=new EventHandler(this.delete_Click);
            newFolder.Click+=new EventHandler(this.newFolder_Click);
            refresh.Click+=new EventHandler(this.refresh_Click);

            // This first menu holds only Refresh and Withdraw; menu_Popup rebuilds the items each
            // time the menu opens with a node selected.
            menu.MenuItems.Add(refresh);
            menu.MenuItems.Add(withdrawal);

            tree.ContextMenu = menu;

            shellops = new shell32Ops();
        }
        
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Full rebuild: the old nodes are cleared, the root node is registered with the tree and
        /// then added at the top level together with every non-excluded descendant, with layout
        /// suspended to avoid repainting on each insert.
        /// </summary>
        public void buildTree()
        {
            this.SuspendLayout();
            this.tree.SuspendLayout();
            this.tree.Nodes.Clear();
            this.tree.setRoot(this.root.node);
            this.AddNode(this.root,this.tree.Nodes,true);
            this.tree.ResumeLayout();
            this.ResumeLayout();
        }

        /// <summary>
        /// Passes ignore=true so the rebuild runs even while ignoreCount is positive, then searches
        /// for searchTo starting at searchFrom.
        /// </summary>
        public void buildTreeTo(TreeNodeEx buildFrom,TreeNodeEx searchFrom, string searchTo)
        {
            this.buildTree(buildFrom,true);
            SetNode(searchFrom,searchTo);
        }

        public void buildTree(TreeNodeEx node)
        {
            buildTree(node, false);
        }

        /// <summary>
        /// Example: with ignoreCount 2, two calls with ignore=false only lower it to 0 and the
        /// third one rebuilds; ignore=true always rebuilds and leaves the count unchanged. The
        /// node's own entry is not added again, only its subdirectories under node.Nodes.
        /// </summary>
        public void buildTree(TreeNodeEx node,bool ignore)
        {
            try
            {
                if(ignore||this.ignoreCount==0)
                {
                    this.SuspendLayout();
                    this.tree.SuspendLayout();
                    this.AddNode(node.dir,node.Nodes,false);
                    this.tree.ResumeLayout();
                    this.ResumeLayout();
                }
                else
                {
                    this.ignoreCount--;
                }
            }
            catch(Exception)
            {
                MessageBox.Show(this,"Error encountered refreshing tree.","Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// Walks the DirectoryEx tree from the root, disposing and clearing every watcher, and only
        /// then removes the nodes from the view.
        /// </summary>
        public void CloseTree()
        {
            this.CloseNode(this.root,this.root.node.Nodes,false);
            this.tree.Nodes.Clear();
        }

        private void CloseNode(DirectoryEx dir, TreeNodeCollection nodes, bool root)
        {
            dir.fsw.Dispose();
            dir.fsw = null;
            for(int i=0;i<dir.subDirs.Length;i++)
            {
                CloseNode(dir.subDirs[i],dir.node.Nodes,true);
            }
        }

        /// <summary>
        /// When root is true the directory's own node is put into nodes; children always go under
        /// dir.node.Nodes with root=true, so each level adds itself. An excluded folder is never
        /// visited, which also keeps all of its descendants out of the tree.
        /// </summary>
        private void AddNode(DirectoryEx dir, TreeNodeCollection nodes, bool root)
        {
            if(root==true)
            {
                nodes.Add(dir.node);
            }
            for(int i=0;i<dir.subDirs.Length;i++)
            {
                if(!this.DisplayDirsExclusion.Contains(dir.subDirs[i].dir.FullName.ToLower()))
                {
                    this.AddNode(dir.subDirs[i],dir.node.Nodes,true);
                }
            }
        }

        /// <summary>
        /// Rebuilds the menu each time it opens, and only when a node is selected. A
        /// multi-selection gets Refresh, Withdraw and Delete; a single non-root node also gets New
        /// Folder; the root gets only Refresh and Withdraw.
        /// </summary>
        private void menu_Popup(object sender, EventArgs e)
        {
            if(tree.LocalSelectedNode!=null)
            {
                if(tree.SelectedNodes.Count>0)
                {
                    menu.MenuItems.Clear();
                    menu.MenuItems.Add(refresh);
                    menu.MenuItems.Add("-");
                    int count = tree.SelectedNodes.Count;
                    bool delflag = true;
                    bool witflag = true;
                    TreeNodeEx node = null;
                    // A single excluded path in the selection is enough to turn off Delete or
                    // Withdraw for the whole set.
                    for(int i=0;i<count;i++)
                    {
                        node = (TreeNodeEx)tree.SelectedNodes[i];
                        if(this.DeleteDirsExclusion.Contains(node.dir.dir.FullName.ToLower()))
                        {
                            delflag = false;
                        }
                        if(this.WithdrawDirsExclusion.Contains(node.dir.dir.FullName.ToLower()))
                        {
                            witflag = false;
                        }
                    }
                    menu.MenuItems.Add(withdrawal);
                    menu.MenuItems.Add("-");
                    menu.MenuItems.Add(delete);
                    if(witflag)
                    {
                        withdrawal.Enabled=true;
                    }
                    else
                    {
                        withdrawal.Enabled=false;
                    }
                    if(delflag)
                    {
                        delete.Enabled = true;
                    }
                    else
                    {
                        delete.Enabled = false;
                    }
                }
                else if(tree.LocalSelectedNode!=null)
                {
                    if(tree.LocalSelectedNode!=tree.root)
                    {
                        menu.MenuItems.Clear();
                        menu.MenuItems.Add(refresh);
                        menu.MenuItems.Add("-");
						menu.MenuItems.Add(withdrawal);
                        menu.MenuItems.Add("-");
						menu.MenuItems.Add(newFolder);
                        menu.MenuItems.Add(delete);
                        // For a single node, the delete exclusion alone decides Withdraw, New
                        // Folder and Delete together.
                        if(!this.DeleteDirsExclusion.Contains(tree.LocalSelectedNode.dir.dir.FullName.ToLower()))
                        {
							withdrawal.Enabled=true;
                            newFolder.Enabled = true;
                            delete.Enabled = true;
                        }
                        else
                        {
							withdrawal.Enabled=false;
                            newFolder.Enabled=false;
                            delete.Enabled=false;
                        }
                    }
                    else
                    {
                        //no option for deleting the root folder.
                        menu.MenuItems.Clear();
                        menu.MenuItems.Add(refresh);
                        menu.MenuItems.Add("-");
                        menu.MenuItems.Add(withdrawal);
						withdrawal.Enabled=true;
                    }
                    
                }
            }
        }

        /// <summary>
        /// After the delete, or after its error message, the selection is cleared; if that leaves
        /// no local selection, the root becomes selected so later menu and key actions still have a
        /// target.
        /// </summary>
        private void delete_Click(object sender, EventArgs e)
        {
            try
            {
                if(tree.ContextMenuShowing)
                {
                    // The menu window is sent message 0x1f and the showing flag is cleared before
                    // the delete dialog runs.
                    SendMessage(tree.ContextMenu.Handle,0x1f,IntPtr.Zero,IntPtr.Zero);
                    tree.ContextMenuShowing = false;
                }
                this.PerformDeleteOperation();
            }
            catch(Exception ex)
            {
                MessageBox.Show(this,"Error encountered during delete operation.\n"+ex.Message+"\n"+ex.StackTrace,"Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
            }

            tree.clearSelected();
            if(tree.LocalSelectedNode == null)
            {
                tree.setSelected(tree.root);
            }
        }

        /// <summary>
        /// With a multi-selection, a first pass counts the paths that are neither the root nor
        /// delete-excluded so the array can be sized, and a second pass fills it in the same order.
        /// Without a multi-selection, only the locally selected folder is used.
        /// </summary>
        private void PerformDeleteOperation()
        {
            string[] froms = null;
            string names = "";
            if(tree.SelectedNodes.Count>0)
            {
                int toDel = tree.SelectedNodes.Count;
                TreeNodeEx node = null;
                int index = 0;
                int i = 0;
                for(i=0;i<toDel;i++)
                {
                    node = (TreeNodeEx)tree.SelectedNodes[i];
                    if(node!=tree.root)
                    {
                        if(!this.DeleteDirsExclusion.Contains(node.dir.dir.FullName.ToLower()))
                        {
                            index++;
                        }
                    }
                }
                froms = new string[index];
                index = 0;
                for(i=0;i<toDel;i++)
                {
                    node = (TreeNodeEx)tree.SelectedNodes[i];
                    if(node!=tree.root)
                    {
                        if(!this.DeleteDirsExclusion.Contains(node.dir.dir.FullName.ToLower()))
                        {
                            froms[index] = node.dir.dir.FullName;
                            names += froms[index]+"\n";
                            index++;
                        }
                    }
                }
            }
            else
            {
                froms = new string[1];
                froms[0]=tree.LocalSelectedNode.dir.dir.FullName;
            }
            
            if(froms!=null)
            {
                if(froms.Length>0)
                {
                        shellops.Operation = shell32Ops.FileOperations.FO_DELETE;
                        shellops.SourceFiles = froms;
                        shellops.OwnerWindow = this.Handle;
                        this.reset = true;
                        // One rebuild per deleted folder beyond the first is dropped; for three
                        // folders ignoreCount becomes 2.
                        ignoreCount = froms.Length-1;
                        TreeNodeEx oldNode = tree.LocalSelectedNode;
                        TreeNodeEx tmpNode = null;
                        // Finds the node to select afterwards by stepping back through previous
                        // siblings and up to the parent until the node is not selected or is the
                        // root. Example: with siblings A, B, C, where B and C are selected and C
                        // is current, the walk stops at A; if A is also selected, it moves up to
                        // the parent.
                        while(oldNode.LocalSelected && oldNode!= tree.root)
                        {
                            tmpNode = oldNode;
                            oldNode = (TreeNodeEx)oldNode.PrevNode;
                            if(oldNode == null)
                            {
                                oldNode = (TreeNodeEx)tmpNode.Parent;
                            }
                        }
                        tree.clearSelected();
                        // Listeners are told the ignore count before the shell operation; if the
                        // operation fails, the same count is sent again with its sign flipped, for
                        // example 2 and then -2.
                        if(OnDirectoryDeletedAssigned!=null)
                        {
                            DirectoryDeletedEventArgs args = new DirectoryDeletedEventArgs(ignoreCount);

                            this.OnDirectoryDeletedAssigned(this,args);
                        }
                        // A false result from DoOperation leads to the error path; a true result
                        // raises OnDirectoryChanged for the fallback node and selects it.
                        bool delete = this.shellops.DoOperation();
                        if(!delete)
                        {
                            if(OnDirectoryDeletedAssigned!=null)
                            {
                                DirectoryDeletedEventArgs args = new DirectoryDeletedEventArgs(-ignoreCount);
                                this.OnDirectoryDeletedAssigned(this,args);
                            }
                            MessageBox.Show(this,"Error encountered during delete operation.","Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
                        }
                        else
                        {
                            if(OnDirectoryChangedAssigned!=null)
                            {
                                DirectoryChangedEventArgs args = new DirectoryChangedEventArgs(oldNode.dir);
                                this.OnDirectoryChangedAssigned(this,args);
                            }
                            tree.clearSelected();
                            tree.setSelected(oldNode);
                        }
                        this.reset = false;

                        //try setting node to parent to refresh sub directories
                        try
                        {
                            // Rebuilds the fallback node's parent and searches it for the fallback
                            // node's name; when the fallback is the root its Parent is null, and
                            // this or any other exception is swallowed by the empty catch.
                            tmpNode = (TreeNodeEx)oldNode.Parent;
                            tmpNode.dir.resetTo(tmpNode,oldNode.Text);
                        }
                        catch
                        {
                        }

                        // Reset even when some counted rebuilds never arrived, so later refreshes
                        // are not dropped.
                        this.ignoreCount = 0;
                }
            }                
        }

        private void tree_OnDirectoryChanged(object sender, DirectoryChangedEventArgs args)
        {
            if(OnDirectoryChangedAssigned!=null)
            {
                this.OnDirectoryChangedAssigned(this,args);
            }
        }

        /// <summary>
        /// Keeps the tree filling the whole control after every resize.
        /// </summary>
        private void DirectoryTree_Resize(object sender, EventArgs e)
        {
            tree.Size = new Size(Width,Height);
        }

        /// <summary>
        /// Creates a uniquely named subfolder of the selected folder and rebuilds that folder so
        /// the new child appears and is selected.
        /// </summary>
        private void newFolder_Click(object sender, EventArgs e)
        {
            try
            {
                if(tree.ContextMenuShowing)
                {
                    SendMessage(tree.ContextMenu.Handle,0x1f,IntPtr.Zero,IntPtr.Zero);
                    tree.ContextMenuShowing = false;
                }
                int index = 2;
                String name = "";
                if(this.strings==null)
                {
                    name = "New Folder";
                }
                else
                {
                    name = strings.Rows[0]["newfolder"].ToString();
                }
                // Tries the base name first and then numbered names starting at 2: if "New Folder"
                // and "New Folder (2)" exist, the result is "New Folder (3)".
                while(Directory.Exists(tree.LocalSelectedNode.dir.dir.FullName+"\\"+name))
                {
                    if(this.strings==null)
                    {
                        name  = "New Folder ("+index+")";
                    }
                    else
                    {
                        name  = strings.Rows[0]["newfolder"].ToString()+" ("+index+")";
                    }
                    index++;
                }
                this.reset = true;
                // While the folder is created, up to two rebuilds without the ignore flag are
                // dropped; the resetTo call below does the rebuild instead.
                ignoreCount = 2;
                Directory.CreateDirectory(tree.LocalSelectedNode.dir.dir.FullName+"\\"+name);
                this.reset = false;

                //since the FileSystemWatcher does not pick up changes to the tree
                //reset to the selected parent and attempt to find the new directory.
                        
                TreeNodeEx parent = tree.LocalSelectedNode;
                parent.dir.resetTo(parent,name);
                ignoreCount = 0;
            }
            catch(Exception ex)
            {
                MessageBox.Show(this,"Error encountered during folder creation operation.\n"+ex.Message,"Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
            }
        }

        private void refresh_Click(object sender, EventArgs e)
        {
            // The first menu offers Refresh before any node is selected.
            if(tree.LocalSelectedNode!=null)
            {
                tree.LocalSelectedNode.dir.reset();
            }
        }

        /// <summary>
        /// The three drag handlers raise the same events on this control, so code that subscribes
        /// to DirectoryTree receives drags that happen over the inner tree.
        /// </summary>
        private void tree_DragDrop(object sender, DragEventArgs e)
        {
            this.OnDragDrop(e);
        }

        private void tree_DragEnter(object sender, DragEventArgs e)
        {
            this.OnDragEnter(e);
        }

        private void tree_DragOver(object sender, DragEventArgs e)
        {
            this.OnDragOver(e);
        }

        /// <summary>
        /// The Delete key acts only on a multi-selection, and does nothing if any selected folder
        /// is delete-excluded; a single local selection is ignored here.
        /// </summary>
        private void tree_KeyDown(object sender, KeyEventArgs e)
        {
            switch(e.KeyCode)
            {
                case Keys.Delete:
                    if(tree.SelectedNodes.Count>0)
                    {
                        int toDel = tree.SelectedNodes.Count;
                        bool need_deleting = true;
                        TreeNodeEx node = null;
                        for(int i=0;i<toDel;i++)
                        {
                            node = (TreeNodeEx)tree.SelectedNodes[i];
                            if(this.DeleteDirsExclusion.Contains(node.dir.dir.FullName.ToLower()))
                            {
                                need_deleting = false;
                            }
                        }
                        if(need_deleting)
                        {
                            this.PerformDeleteOperation();
                        }
                    }
                

                    break;
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Signatures for delBuildTree, delBuildTreeTo and delSetNode, which init binds to
        /// buildTree(TreeNodeEx), buildTreeTo and InvokeSetNode.
        /// </summary>
        public delegate void DelegateBuildTree(TreeNodeEx node);
        public delegate void DelegateBuildTreeTo(TreeNodeEx buildFrom,TreeNodeEx searchFrom,String searchFor);
        public delegate void DelegateSetNode(String name);
    }
}
