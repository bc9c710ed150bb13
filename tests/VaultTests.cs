using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DirectoryListViewEx;
using Microsoft.Win32;
using Xunit;

namespace thevault2Ex.Tests
{
    public class VaultTests
    {
        static thevault2 Unlock(Workspace ws)
        {
            thevault2 app = ws.Start();
            Ui.Text(app, "pin", "1234");
            Ui.Call(app, "processCfgClick");
            Assert.Equal(TheVaultState.Unlocked, Ui.Get<TheVaultState>(app, "state"));
            return app;
        }

        static FileInfo Deposit(thevault2 app, Workspace ws, string name)
        {
            string file = Path.Combine(ws.Dir, name);
            File.WriteAllText(file, name + new string('.', 5000));
            return DepositTests.Deposit(app, file);
        }

        [Fact]
        public void AMovedVaultStillWithdrawsWhatWasDepositedBeforeAndAfter()
        {
            using (Workspace ws = new Workspace())
            {
                thevault2 app = ws.Configure();
                FileInfo before = Deposit(app, ws, "before.txt");
                string target = Path.Combine(ws.Dir, "elsewhere");
                Directory.CreateDirectory(target);

                // The folder the vault is in is refused before anything in it is overwritten.
                MoveVaultDialog same = new MoveVaultDialog(app.data);
                same.Show();
                same.dest = ws.Dir;
                using (Answer answer = new Answer(DialogResult.Yes))
                {
                    same.moveTheVault();
                    Assert.Equal(new[] { "The vault is already in that folder." }, answer.Texts);
                }
                Assert.True(File.Exists(ws.DatFile));
                Assert.True(File.Exists(before.FullName));

                MoveVaultDialog mvd = new MoveVaultDialog(app.data);
                mvd.Show();
                mvd.dest = target;
                using (new Answer(DialogResult.OK))
                    mvd.moveTheVault();
                Assert.True(mvd.copyComplete);
                Assert.Equal("Copy complete.", mvd.message.Text);
                // The permission probe is closed again.
                File.Open(Path.Combine(target, "thevaulttestfile"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
                string moved = Path.Combine(target, Environment.UserDomainName, Environment.UserName, "thevault2");
                string vaultDir = (string)Registry.CurrentUser.OpenSubKey(@"SOFTWARE\WELVEVEL\The Vault2 PE").GetValue("vaultDir");
                Assert.Equal(moved, Path.GetFullPath(vaultDir).TrimEnd('/', '\\'));
                Assert.StartsWith(moved, Ui.Get<string>(app, "rootDir"));

                FileInfo movedBefore = new FileInfo(Path.Combine(moved, "txt_docs", before.Name));
                Assert.NotNull(DepositTests.Withdraw(app, movedBefore));
                FileInfo after = Deposit(app, ws, "after.txt");
                Assert.StartsWith(moved, after.FullName);

                thevault2 restarted = Unlock(ws);
                Assert.NotNull(DepositTests.Withdraw(restarted, movedBefore));
                Assert.NotNull(DepositTests.Withdraw(restarted, after));
            }
        }

        [Fact]
        public void SettingsViewAndWindowComeBackAfterExit()
        {
            using (Workspace ws = new Workspace())
            {
                thevault2 app = ws.Configure();
                app.currentEncryption = EncryptionType.Aes64;
                SettingsDialog sd = new SettingsDialog(app.data);
                sd.Show();
                Ui.Get<ComboBox>(sd, "eType").SelectedIndex = 1;
                Ui.Call(sd, "ok_Click", null, EventArgs.Empty);
                Assert.Equal(EncryptionType.Aes128, app.currentEncryption);
                Assert.True(app.encryptUpdate);

                Ui.Get<FileExplorerEx.FileExplorer>(app, "fex").lview.SetViewType(ViewState.Tiles);
                app.Size = new System.Drawing.Size(700, 540);
                Ui.Call(app, "exit_Click", null, EventArgs.Empty);
                Assert.True(app.IsDisposed);

                thevault2 again = Unlock(ws);
                Assert.Equal(EncryptionType.Aes128, again.currentEncryption);
                Assert.Equal(ViewState.Tiles, Ui.Get<ViewState>(again, "viewType"));
                Assert.Equal(new System.Drawing.Size(700, 540), again.Size);
            }
        }

        [Fact]
        public void ASavedKeyLeavesTheTrialOn()
        {
            using (Workspace ws = new Workspace())
            {
                thevault2 app = ws.Start();
                PurchaseDialog pd;
                using (new Answer(DialogResult.OK))
                    pd = new PurchaseDialog();
                Ui.Text(pd, "code", "QUJDRC1FRkdILUlKS0w=");
                Ui.Call(pd, "saveKey_Click", null, EventArgs.Empty);
                Assert.Equal("QUJDRC1FRkdILUlKS0w=", Registry.CurrentUser.OpenSubKey(@"SOFTWARE\WELVEVEL\The Vault2 PE").GetValue("SKEY"));
                Assert.True(app.trial);
            }
        }

        [Fact]
        public void XDirectoryCopiesATreeAndReportsWhatItCannotCopy()
        {
            string src = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string dest = src + "-copy";
            try
            {
                Directory.CreateDirectory(Path.Combine(src, "sub", "deeper"));
                File.WriteAllText(Path.Combine(src, "a.txt"), "a");
                File.WriteAllText(Path.Combine(src, "sub", "deeper", "b.txt"), "b");
                Directory.CreateDirectory(dest);
                File.WriteAllText(Path.Combine(dest, "a.txt"), "already there");

                xDirectory xd = new xDirectory();
                List<string> copied = new List<string>(), errors = new List<string>();
                int indexed = 0, indexCompletes = 0;
                bool? cancelled = null;
                xd.ItemIndexed += (s, e) => indexed++;
                xd.IndexComplete += (s, e) => indexCompletes++;
                xd.ItemCopied += (s, e) => copied.Add((e.IsFolder ? "dir:" : "") + Path.GetFileName(e.Source));
                xd.CopyError += (s, e) => errors.Add(Path.GetFileName(e.Source));
                xd.CopyComplete += (s, e) => cancelled = e.Cancelled;
                xd.StartCopy(src, dest, null, "", false);

                Assert.Equal(4, indexed);
                Assert.Equal(1, indexCompletes);
                Assert.Equal(new[] { "b.txt", "dir:deeper", "dir:sub" }, copied.OrderBy(x => x));
                Assert.Equal(new[] { "a.txt" }, errors);
                Assert.False(cancelled);
                Assert.Equal("b", File.ReadAllText(Path.Combine(dest, "sub", "deeper", "b.txt")));
            }
            finally
            {
                Directory.Delete(src, true);
                Directory.Delete(dest, true);
            }
        }
    }
}
