/*
 * A user control that shows a directory tree on the left and a directory list view in the
 * remaining space, with a splitter between them. The constructor creates both children, and init
 * then wires them together. A directory change in the tree moves the list view, and a change in
 * the list view selects a tree node. Deletion events from each side adjust the other side's
 * ignoreCount, and drag events from both children are raised as this control's own.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using DirectoryTreeEx;
using DirectoryListViewEx;
using System.Data;

namespace FileExplorerEx
{
    public class FileExplorer : System.Windows.Forms.UserControl
    {
        public DirectoryTree dtree;
        public DirectoryListView lview;
        public Splitter split;

        /// <summary>
        /// The same table is handed to both child controls in the constructor.
        /// </summary>
        public DataTable strings;

        public FileExplorer(DataTable str)
        {
            strings = str;
            dtree = new DirectoryTree(strings);
            lview = new DirectoryListView(strings);
        }

        public void init(String homeDir)
        {
            // A missing homeDir returns early, leaving the control with no children or handlers.
            if (!Directory.Exists(homeDir))
                return;
            SuspendLayout();
            this.Resize += new EventHandler(this.FileExplorer_Resize);

            dtree.Location = new Point(0, 0);
            dtree.setRootDir(homeDir);
            dtree.buildTree();
            dtree.Enabled = true;
            dtree.DragEnter += new DragEventHandler(this.CentralDragEnter);
            dtree.DragDrop += new DragEventHandler(this.CentralDragDrop);
            dtree.OnDirectoryChanged += new DirectoryChangedHandler(this.dtree_OnDirectoryChanged);
            dtree.OnDirectoryDeleted += new DirectoryDeletedHandler(this.dtree_OnDirectoryDeleted);
            dtree.Dock = DockStyle.Left;
            
            split = new Splitter();
            split.Location = new Point(250, 0);
            split.Size = new Size(5, this.Height);

            lview.Enabled = true;
            lview.Location = new Point(255, 0);
            // The list view starts at the tree's root, which exists only after buildTree.
            lview.SetDirectory(dtree.tree.root.dir);
            lview.Dock = DockStyle.Fill;
            lview.OnDirectoryChanged += new ListViewDirectoryChangedHandler(this.lview_OnDirectoryChanged);
            lview.OnDirectoryDeleted += new ListViewDirectoryDeletedHandler(this.lview_OnDirectoryDeleted);
            lview.DragEnter += new DragEventHandler(this.CentralDragEnter);
            lview.DragDrop += new DragEventHandler(this.CentralDragDrop);
            
            Controls.AddRange(new Control[] { lview, split, dtree });

            this.ResumeLayout(false);
        }

        private void dtree_OnDirectoryChanged(object sender, DirectoryChangedEventArgs args)
        {
            // Directories are compared by FullName, so selecting the directory already shown does
            // not reload the view.
            if (args.dir.dir.FullName != lview.directory.dir.FullName)
                lview.SetDirectory(args.dir);
        }

        private void FileExplorer_Resize(object sender, EventArgs e)
        {
            // With Width 1000 the tree defaults to 400, but any splitter position inside the width
            // is kept. With the splitter at 250, the tree is 250 wide and the list view is 600
            // wide at x 255.
            int s1 = (int)(Width * 0.4f);
            if (split.Location.X < Width)
                s1 = split.Location.X;
            int s2 = (int)(Width * 0.6f);
            dtree.Size = new Size(s1, Height);
            split.Location = new Point(s1, 0);
            lview.Size = new Size(s2, Height);
            lview.Location = new Point(s1 + split.Width, 0);
        }

        private void lview_OnDirectoryChanged(object sender, ListViewDirectoryChangedEventArgs args)
        {
            dtree.SetNode(args.dinf.Name);
        }

        private void lview_OnDirectoryDeleted(object sender, ListViewDirectoryDeletedEventArgs args)
        {
            // The other control's count grows by count minus one, never below zero. For example,
            // count 3 on a value of 0 gives 2.
            dtree.ignoreCount += args.count;
            dtree.ignoreCount--;
            if (dtree.ignoreCount < 0)
                dtree.ignoreCount = 0;
        }

        private void dtree_OnDirectoryDeleted(object sender, DirectoryDeletedEventArgs args)
        {
            lview.ignoreCount += args.count;
            lview.ignoreCount--;
            if (lview.ignoreCount < 0)
                lview.ignoreCount = 0;
        }

        /// <summary>
        /// Drags over either child raise this control's DragEnter for its subscribers.
        /// </summary>
        private void CentralDragEnter(object sender, DragEventArgs e)
        {
            OnDragEnter(e);
        }

        private void CentralDragDrop(object sender, DragEventArgs e)
        {
            OnDragDrop(e);
        }
    }
}
