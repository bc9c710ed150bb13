using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DirectoryListViewEx;
using FileExplorerEx;
using TheVaultLib;
using Xunit;

namespace thevault2Ex.Tests
{
    public class ExplorerTests
    {
        // Left in place: the explorer's watchers would act on its deletion.
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "explorer-" + Guid.NewGuid().ToString("N"))).FullName;

        string P(params string[] parts) { return Path.Combine(new[] { dir }.Concat(parts).ToArray()); }

        static bool Run(shell32Ops.FileOperations op, string[] from, string[] to = null)
        {
            return new shell32Ops { Operation = op, SourceFiles = from, DestFiles = to }.DoOperation();
        }

        [Fact]
        public void ShellOpsCopyMoveRenameAndDeleteFilesAndFolders()
        {
            Directory.CreateDirectory(P("a", "inner"));
            File.WriteAllText(P("a", "inner", "x.txt"), "x");
            File.WriteAllText(P("f.txt"), "f");

            Assert.True(Run(shell32Ops.FileOperations.FO_COPY, new[] { P("a"), P("f.txt") }, new[] { P("b"), P("g.txt") }));
            Assert.Equal("x", File.ReadAllText(P("b", "inner", "x.txt")));
            Assert.Equal("f", File.ReadAllText(P("g.txt")));

            Assert.True(Run(shell32Ops.FileOperations.FO_MOVE, new[] { P("b"), P("g.txt") }, new[] { P("a", "b"), P("a", "g.txt") }));
            Assert.False(Directory.Exists(P("b")));
            Assert.Equal("x", File.ReadAllText(P("a", "b", "inner", "x.txt")));
            Assert.True(File.Exists(P("a", "g.txt")));

            Assert.True(Run(shell32Ops.FileOperations.FO_RENAME, new[] { P("a", "b") }, new[] { P("a", "c") }));
            Assert.True(Directory.Exists(P("a", "c", "inner")));

            Assert.True(Run(shell32Ops.FileOperations.FO_DELETE, new[] { P("a", "c"), P("f.txt") }));
            Assert.False(Directory.Exists(P("a", "c")));
            Assert.False(File.Exists(P("f.txt")));

            Assert.False(Run(shell32Ops.FileOperations.FO_DELETE, new[] { P("missing"), P("a", "g.txt") }));
            Assert.False(File.Exists(P("a", "g.txt")));
            Assert.False(Run(shell32Ops.FileOperations.FO_COPY, new[] { P("missing") }, new[] { P("other") }));
        }

        [Fact]
        public void TheSizeColumnSortsAsNumbersAndFlipsWithOrder()
        {
            ListView lv = new ListView();
            foreach (string size in new[] { "10.00 KB", "", "512 B", "2.00 KB", "1.50 MB" })
                lv.Items.Add(new ListViewItem(new[] { "n" + size, size }));
            ListViewColumnSorter sorter = new ListViewColumnSorter { SortColumn = 1, isNumber = true, Order = SortOrder.Ascending };
            Func<string[]> sorted = () => lv.Items.Cast<ListViewItem>().OrderBy(i => i, Comparer<ListViewItem>.Create((a, b) => sorter.Compare(a, b))).Select(i => i.SubItems[1].Text).ToArray();

            Assert.Equal(new[] { "", "512 B", "2.00 KB", "10.00 KB", "1.50 MB" }, sorted());
            sorter.Order = SortOrder.Descending;
            Assert.Equal(new[] { "1.50 MB", "10.00 KB", "2.00 KB", "512 B", "" }, sorted());
            sorter.isNumber = false;
            sorter.SortColumn = 0;
            Assert.Equal("n512 B", lv.Items.Cast<ListViewItem>().OrderBy(i => i, Comparer<ListViewItem>.Create((a, b) => sorter.Compare(a, b))).First().Text);
        }

        FileExplorer Show(Form form)
        {
            DataSet strings = new DataSet();
            strings.ReadXml(Workspace.Strings);
            FileExplorer fex = new FileExplorer(strings.Tables[0]);
            form.Size = new System.Drawing.Size(640, 480);
            form.Controls.Add(fex);
            fex.init(dir);
            form.Show();
            return fex;
        }

        static void Select(DirectoryListView lv, params string[] names)
        {
            Ui.Pump();
            foreach (ListViewItem item in lv.lview.Items)
                item.Selected = names.Contains(item.Text);
        }

        static void Key(DirectoryListView lv, Keys keys)
        {
            Ui.Call(lv, "lview_KeyDown", null, new KeyEventArgs(keys));
        }

        [Fact]
        public void TheListKeepsItsRightsForKeysPasteAndUndo()
        {
            Directory.CreateDirectory(P("keep"));
            Directory.CreateDirectory(P("b"));
            Directory.CreateDirectory(P("a"));
            File.WriteAllText(P("a", "x.txt"), "unrelated");
            File.WriteAllText(P("a", "y.txt"), "y");
            File.WriteAllText(P("x.txt"), "x");
            File.WriteAllText(P("f.txt"), "f");
            Form form = new Form();
            DirectoryListView lv = Show(form).lview;
            try
            {
                // The Delete key leaves a folder that may not be deleted.
                lv.DeleteDirsExclusion.Add(P("keep").ToLower(), 0);
                Select(lv, "keep");
                Key(lv, Keys.Delete);
                Assert.True(Directory.Exists(P("keep")));

                // Undo after a new copy does not touch the folder of the paste before it.
                Select(lv, "f.txt");
                Key(lv, Keys.C | Keys.Control);
                Select(lv, "a");
                Key(lv, Keys.V | Keys.Control);
                Assert.True(File.Exists(P("a", "f.txt")));
                Select(lv, "x.txt");
                Key(lv, Keys.C | Keys.Control);
                Key(lv, Keys.Z | Keys.Control);
                Assert.Equal("unrelated", File.ReadAllText(P("a", "x.txt")));

                // After a delete, a paste of items that an Alt-drag picked up deletes nothing.
                Select(lv, "f.txt");
                Ui.Call(lv, "delete_Click", null, EventArgs.Empty);
                Select(lv, "b");
                Ui.Call(lv, "lview_DragEnter", null, new DragEventArgs(new DataObject(lv.lview.SelectedItems), 32 + 1, 0, 0, DragDropEffects.All | DragDropEffects.Link, DragDropEffects.None));
                Select(lv);
                Key(lv, Keys.V | Keys.Control);
                Assert.True(Directory.Exists(P("b")));

                // Ctrl+V pastes nothing into a folder closed to changes.
                lv.SetDirectory(new DirectoryTreeEx.DirectoryEx(P("a"), null));
                Select(lv, "y.txt");
                Key(lv, Keys.C | Keys.Control);
                lv.SetDirectory(new DirectoryTreeEx.DirectoryEx(dir, null));
                lv.ManipulateItemsExclusion.Add(dir.ToLower(), 0);
                Select(lv);
                Key(lv, Keys.V | Keys.Control);
                Assert.False(File.Exists(P("y.txt")));
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void TheListReloadsAgainAfterAFailedReloadOrNewFolder()
        {
            File.WriteAllText(Directory.CreateDirectory(P("gone")).FullName + "/g.txt", "g");
            Form form = new Form();
            DirectoryListView lv = Show(form).lview;
            Func<string, bool> listed = name => lv.lview.Items.Cast<ListViewItem>().Any(i => i.Text == name);
            try
            {
                // The watcher's reload of a folder removed while it is shown fails; the next
                // reload still runs.
                lv.SetDirectory(new DirectoryTreeEx.DirectoryEx(P("gone"), null));
                Directory.Delete(P("gone"), true);
                Ui.Pump(1000);
                File.WriteAllText(P("New Folder"), "a file in the new folder's place");
                lv.SetDirectory(new DirectoryTreeEx.DirectoryEx(dir, null));
                Assert.True(listed("New Folder"));

                // A new folder that can't be made still leaves the watcher's reloads on.
                using (Answer answer = new Answer(DialogResult.OK))
                {
                    Ui.Call(lv, "newFolder_Click", null, EventArgs.Empty);
                    Ui.Pump();
                    Assert.Single(answer.Texts);
                }
                File.WriteAllText(P("later.txt"), "later");
                for (int i = 0; i < 50 && !listed("later.txt"); i++)
                    Ui.Pump(100);
                Assert.True(listed("later.txt"));
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void TheListMakesRenamesAndDeletesFoldersThroughItsHandlers()
        {
            Form form = new Form();
            FileExplorer fex = Show(form);
            DirectoryListView lv = fex.lview;
            try
            {
                Ui.Call(lv, "newFolder_Click", null, EventArgs.Empty);
                Ui.Call(lv, "newFolder_Click", null, EventArgs.Empty);
                Assert.True(Directory.Exists(P("New Folder")));
                Assert.True(Directory.Exists(P("New Folder (2)")));
                Assert.Equal("New Folder (2)", lv.lview.SelectedItems.Cast<ListViewItem>().Single().Text);

                Ui.Call(lv, "rename_Click", null, EventArgs.Empty);
                lv.renamingBox.Text = "Renamed";
                Ui.Call(lv, "renamingBox_KeyDown", null, new KeyEventArgs(Keys.Return));
                Assert.True(Directory.Exists(P("Renamed")));
                Assert.False(Directory.Exists(P("New Folder (2)")));

                // The folder watcher reloads the list on its own thread; wait until it shows both.
                Func<string> listed = () => string.Join(",", lv.lview.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t));
                for (int i = 0; i < 50 && listed() != "New Folder,Renamed"; i++)
                {
                    lv.SetDirectory();
                    Ui.Pump(100);
                }
                Assert.Equal("New Folder,Renamed", listed());
                foreach (ListViewItem item in lv.lview.Items)
                    item.Selected = true;
                Ui.Call(lv, "delete_Click", null, EventArgs.Empty);
                Assert.Empty(Directory.GetFileSystemEntries(dir));
            }
            finally
            {
                form.Close();
            }
        }
    }
}
