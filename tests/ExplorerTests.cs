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

        [Fact]
        public void TheListMakesRenamesAndDeletesFoldersThroughItsHandlers()
        {
            DataSet strings = new DataSet();
            strings.ReadXml(Workspace.Strings);
            FileExplorer fex = new FileExplorer(strings.Tables[0]);
            Form form = new Form { Size = new System.Drawing.Size(640, 480) };
            form.Controls.Add(fex);
            fex.init(dir);
            form.Show();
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
