using System;
using System.IO;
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
                MyTreeView view = new MyTreeView(new DirectoryEx(root, null));
                parent.Controls.Add(view);
                bool activity = false;
                view.ActivityChanged += (s, e) => activity |= e.Activated;
                form.Show();
                // Past the monitor's first poll (2 s): with nothing changed there is no activity.
                Ui.Pump(2500);
                Assert.False(activity);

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
    }
}
