using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DirectoryTreeEx;
using Xunit;

namespace thevault2Ex.Tests
{
    public class TreeViewTests
    {
        static bool WaitFor(Func<bool> condition)
        {
            for (DateTime end = DateTime.Now.AddSeconds(8); DateTime.Now < end; Ui.Pump(100))
                if (condition())
                    return true;
            return false;
        }

        [Fact]
        public void AChangeInAWatchedFolderShowsActivityAndItsDeletionHidesTheParent()
        {
            string root = Path.Combine(Path.GetTempPath(), "watched-" + Guid.NewGuid().ToString("N"));
            string sub = Directory.CreateDirectory(Path.Combine(root, "sub")).FullName;
            Form form = new Form();
            Panel parent = new Panel();
            form.Controls.Add(parent);
            try
            {
                DirectoryEx watched = new DirectoryEx(root, null);
                MyTreeView view = new MyTreeView(watched);
                parent.Controls.Add(view);
                bool activity = false;
                view.ActivityChanged += (s, e) => activity |= e.Activated;
                form.Show();
                // Past the monitor's first poll (2 s): with nothing changed there is no activity,
                // and the poll has given the closed folder its icon.
                Ui.Pump(2500);
                Assert.False(activity);
                Assert.Equal(1, watched.node.ImageIndex);
                // Watching does not keep the program from ending.
                Assert.True(watched.thread.IsBackground);

                File.WriteAllText(Path.Combine(sub, "new.txt"), "x");
                Assert.True(WaitFor(() => activity));

                Directory.Delete(root, true);
                Assert.True(WaitFor(() => !parent.Visible));
            }
            finally
            {
                // Each watching thread ends once its folder is gone.
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
                Ui.Pump(2500);
                form.Close();
            }
        }

        [Fact]
        public void TheFolderTreeKeepsItsAnchorRefreshesWithNoSelectionAndDropsOldWatchers()
        {
            string root = Path.Combine(Path.GetTempPath(), "tree-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "a"));
            System.Data.DataSet strings = new System.Data.DataSet();
            strings.ReadXml(Workspace.Strings);
            FileExplorerEx.FileExplorer fex = new FileExplorerEx.FileExplorer(strings.Tables[0]);
            Form form = new Form();
            form.Controls.Add(fex);
            fex.init(root);
            form.Show();
            DirectoryTree dtree = fex.dtree;
            try
            {
                // Shift pressed a second time keeps the anchor selected.
                TreeNodeEx anchor = dtree.tree.LocalSelectedNode;
                foreach (bool down in new[] { true, false, true })
                    Ui.Call(dtree.tree, down ? "OnKeyDown" : "OnKeyUp", new KeyEventArgs(Keys.ShiftKey));
                Assert.True(anchor.LocalSelected);
                Assert.Contains(anchor, dtree.tree.SelectedNodes.Cast<TreeNodeEx>());

                dtree.tree.LocalSelectedNode = null;
                Ui.Call(dtree, "refresh_Click", null, EventArgs.Empty);

                // A rebuild stops the watchers of the folders it replaces.
                DirectoryEx old = dtree.root.subDirs[0];
                File.WriteAllText(Path.Combine(root, "new.txt"), "x");
                Assert.True(WaitFor(() => dtree.root.subDirs[0] != old));
                Assert.Null(old.fsw);
            }
            finally
            {
                form.Close();
            }
        }
    }
}
