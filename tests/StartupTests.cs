using System.IO;
using System.Windows.Forms;
using Xunit;

namespace thevault2Ex.Tests
{
    public class StartupTests
    {
        [Fact]
        public void FirstStartShowsTheConfigureScreenWithOnlyFileEnabled()
        {
            using (Workspace ws = new Workspace())
            {
                thevault2 app = ws.Start();
                Assert.Equal(TheVaultState.Unconfigured, Ui.Get<TheVaultState>(app, "state"));
                Assert.Equal("Configure", Ui.Get<Button>(app, "cfg").Text);
                Assert.Equal("Profile file:", Ui.Get<Label>(app, "wppFileLB").Text);
                Assert.True(Ui.Get<MenuItem>(app, "file").Enabled);
                foreach (string menu in new[] { "edit", "options", "help" })
                    Assert.False(Ui.Get<MenuItem>(app, menu).Enabled);
                Assert.True(Directory.Exists(Path.Combine(ws.HomeDir, "thevault2", "deposit")));
            }
        }

        [Fact]
        public void WithoutStringsTheStringsMissingScreenClosesTheProgram()
        {
            using (Workspace ws = new Workspace(withStrings: false))
            {
                thevault2 app = ws.Start();
                Assert.Equal(TheVaultState.StringsMissing, Ui.Get<TheVaultState>(app, "state"));
                Button close = Ui.Get<Button>(app, "cfg");
                Assert.Equal("Close", close.Text);
                Assert.True(close.Parent.Parent.ClientRectangle.Contains(close.Parent.Bounds));
                close.PerformClick();
                Assert.True(app.IsDisposed);
            }
        }
    }
}
