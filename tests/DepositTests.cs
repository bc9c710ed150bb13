using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using CompressionUtils;
using EncryptionUtils;
using TheVaultLib;
using Xunit;

namespace thevault2Ex.Tests
{
    public class DepositTests
    {
        static byte[] Random(int length)
        {
            byte[] b = new byte[length];
            new System.Random(length).NextBytes(b);
            return b;
        }

        /// <summary>Deposits one file through the Deposits queue and returns where the vault keeps it.</summary>
        public static FileInfo Deposit(thevault2 app, string file)
        {
            FileInfo source = new FileInfo(file);
            Ui.Call(app, "addFileToListView", source, Ui.Get<ListView>(app, "deposit"), 0);
            using (Answer errors = new Answer(DialogResult.OK))
            {
                Ui.Call(app, "processDeposits");
                Ui.Pump();
                Assert.Empty(errors.Texts);
            }
            string docs = Path.Combine(Ui.Get<string>(app, "rootDir"), source.Extension.Substring(1) + "_docs");
            return new DirectoryInfo(docs).GetFiles(Path.GetFileNameWithoutExtension(file) + "_*").Single();
        }

        /// <summary>Withdraws a vault file through the Withdrawals queue; null when nothing came out.</summary>
        public static byte[] Withdraw(thevault2 app, FileInfo stored)
        {
            string output = Path.Combine(app.deskDirWd, stored.Name);
            File.Delete(output);
            Ui.Call(app, "addFileToListView", stored, Ui.Get<ListView>(app, "withdraw"), 0);
            using (Answer errors = new Answer(DialogResult.OK))
            {
                Ui.Call(app, "processWithdrawals");
                Ui.Pump();
                Assert.Empty(errors.Texts);
            }
            return File.Exists(output) ? File.ReadAllBytes(output) : null;
        }

        [Fact]
        public void DepositedFilesWithdrawEqualAtEachStrength()
        {
            using (Workspace ws = new Workspace())
            {
                thevault2 app = ws.Configure();
                foreach (EncryptionType strength in Enum.GetValues(typeof(EncryptionType)))
                {
                    app.currentEncryption = strength;
                    app.encryptUpdate = true;
                    foreach (string ext in new[] { ".txt", ".zip" })
                    {
                        string file = Path.Combine(ws.Dir, "f" + (int)strength + ext);
                        File.WriteAllBytes(file, Random(10000 + (int)strength));
                        FileInfo stored = Deposit(app, file);
                        byte[] header = File.ReadAllBytes(stored.FullName).Take(8).ToArray();
                        Assert.Equal((ulong)strength, BitConverter.ToUInt64(ProfileTests.Box().decode(header), 0));
                        Assert.Equal(File.ReadAllBytes(file), Withdraw(app, stored));
                    }
                }
            }
        }

        [Fact]
        public void AFileDepositedUnderAnotherPcCodeIsRefused()
        {
            using (Workspace ws = new Workspace())
            {
                thevault2 app = ws.Configure();
                string file = Path.Combine(ws.Dir, "mine.txt");
                File.WriteAllText(file, "private");
                FileInfo stored = Deposit(app, file);
                app.pcCode += 1;
                Assert.Null(Withdraw(app, stored));
            }
        }

        [Fact]
        public void RijndaelInstancesMadeAlikeDecodeEachOtherOnly()
        {
            byte[] data = Encoding.ASCII.GetBytes("the same input, more than one block long");
            foreach (int size in new[] { 64, 128, 256 })
            {
                RijndaelEnhanced a = new RijndaelEnhanced("pass,1", "a57454405ABCDFGH", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
                RijndaelEnhanced b = new RijndaelEnhanced("pass,1", "a57454405ABCDFGH", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
                RijndaelEnhanced other = new RijndaelEnhanced("pass,2", "a57454405ABCDFGH", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, size);
                byte[] first = a.encode(data);
                Assert.Equal(data, b.decode(first));
                Assert.NotEqual(first, a.encode(data));
                Assert.Equal(new byte[0], b.decode(a.encode(new byte[0])));
                byte[] wrong = null;
                try { wrong = other.decode(first); } catch (CryptographicException) { }
                Assert.NotEqual(data, wrong);
            }
        }

        [Fact]
        public void TheMatrixNeedsAHundredAndTwentyEightProfileValues()
        {
            EncrytionMatrix short1 = new EncrytionMatrix(EncodeType.AES, 128);
            short1.init(new Profile { data = new string('a', 127).ToCharArray() });
            Assert.Null(short1.bbArray);

            EncrytionMatrix full = new EncrytionMatrix(EncodeType.AES, 128);
            full.init(new Profile { data = new string('a', 128).ToCharArray() });
            Assert.Equal(128, full.bbArray.Length);
            Assert.DoesNotContain(null, full.bbArray);
        }

        [Fact]
        public void SharpZipperZipsAndUnzipsUnchanged()
        {
            string zip = Path.GetTempFileName();
            byte[] data = Random(9000);
            try
            {
                CompressionRoutine cr = new SharpZipper();
                cr.init(CompressType.Compress, zip);
                cr.write(data, 0, 5000);
                cr.write(data, 5000, 4000);
                cr.close();
                cr.init(CompressType.Expand, zip);
                MemoryStream back = new MemoryStream();
                byte[] buffer = new byte[4096];
                int n;
                while ((n = cr.read(buffer, 0, buffer.Length)) > 0)
                    back.Write(buffer, 0, n);
                cr.close();
                Assert.Equal(data, back.ToArray());
            }
            finally { File.Delete(zip); }
        }
    }
}
