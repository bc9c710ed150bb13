using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EncryptionUtils;
using TheVaultLib;
using VelsaVan;
using Xunit;

namespace thevault2Ex.Tests
{
    public class ProfileTests
    {
        internal static BlackBox Box() { return new BlackBox(34499, 74383, 2566139117, 4621, 97177081); }

        [Fact]
        public void ConfigureThenRestartUnlocksWithThePin()
        {
            using (Workspace ws = new Workspace())
            {
                thevault2 app = ws.Configure();
                Assert.Equal(TheVaultState.Unlocked, Ui.Get<TheVaultState>(app, "state"));
                Assert.True(File.Exists(ws.DatFile));

                thevault2 again = ws.Start();
                Assert.Equal(TheVaultState.Locked, Ui.Get<TheVaultState>(again, "state"));
                Ui.Text(again, "pin", "9999");
                Ui.Call(again, "processCfgClick");
                Assert.Equal("Wrong PIN.", Ui.Get<Label>(again, "message").Text);
                Assert.Equal(TheVaultState.Locked, Ui.Get<TheVaultState>(again, "state"));
                Ui.Text(again, "pin", "1234");
                Ui.Call(again, "processCfgClick");
                Assert.Equal(TheVaultState.Unlocked, Ui.Get<TheVaultState>(again, "state"));
            }
        }

        [Fact]
        public void EachWrongInputShowsItsMessageAndStaysUnconfigured()
        {
            using (Workspace ws = new Workspace())
            {
                thevault2 app = ws.Start();
                string wpp = ws.MakeWppProfile();
                var cases = new[]
                {
                    new[] { "", "1234", "1234", "message1" },
                    new[] { wpp + ".none", "1234", "1234", "message2" },
                    new[] { wpp, "12", "12", "message3" },
                    new[] { wpp, "abcd", "abcd", "message4" },
                    new[] { wpp, "1234", "4321", "message5" },
                };
                foreach (string[] c in cases)
                {
                    Ui.Text(app, "wppfile", c[0]);
                    Ui.Text(app, "pin", c[1]);
                    Ui.Text(app, "rPin", c[2]);
                    Ui.Call(app, "processCfgClick");
                    Assert.Equal(app.strings.Rows[0][c[3]].ToString(), Ui.Get<Label>(app, "message").Text);
                    Assert.Equal(TheVaultState.Unconfigured, Ui.Get<TheVaultState>(app, "state"));
                }
                Assert.False(File.Exists(ws.DatFile));
            }
        }

        [Fact]
        public void ATouchedProfileOpensTheConfigErrorScreen()
        {
            using (Workspace ws = new Workspace())
            {
                ws.Configure();
                File.SetLastWriteTime(ws.DatFile, File.GetLastWriteTime(ws.DatFile).AddMinutes(2));
                thevault2 app = ws.Start();
                Assert.Equal(TheVaultState.ConfigError, Ui.Get<TheVaultState>(app, "state"));
                Assert.Equal("Close", Ui.Get<Button>(app, "cfg").Text);
            }
        }

        /// <summary>A profile written by the store, as the configure screen writes it.</summary>
        static TheVault2DataStore Saved(string file)
        {
            TheVault2DataStore store = new TheVault2DataStore(Box(), file);
            store.profile = new Profile { data = Enumerable.Repeat('a', 130).ToArray(), checkSum = 4711, pinNbr = "1234" };
            store.nSetDataStore();
            Assert.NotEqual(TheVault2DataStoreState.Error, store.state);
            return store;
        }

        /// <summary>Rewrites the values of one record, keeping the file's time stamp.</summary>
        static void Rewrite(string file, int tag, string values)
        {
            DateTime stamp = File.GetLastWriteTime(file);
            List<uint> words = new List<uint>();
            byte[] bytes = File.ReadAllBytes(file);
            for (int i = 0; i < bytes.Length; i += 4)
                words.Add(BitConverter.ToUInt32(bytes, i));
            List<uint> output = new List<uint>();
            for (int i = 0; i < words.Count; )
            {
                int count = (int)words[i + 1];
                output.Add(words[i]);
                if (words[i] == tag)
                {
                    output.Add((uint)values.Length);
                    output.AddRange(values.Select(c => BitConverter.ToUInt32(Box().encode(BitConverter.GetBytes(c)), 0)));
                }
                else
                    output.AddRange(words.Skip(i + 1).Take(count + 1));
                i += count + 2;
            }
            File.WriteAllBytes(file, output.SelectMany(BitConverter.GetBytes).ToArray());
            File.SetLastWriteTime(file, stamp);
        }

        [Fact]
        public void TheStoreRefusesAnotherUserVersionOrTimeButLoadsThemWithoutAuthentication()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var tampers = new Dictionary<string, Action<string>>
                {
                    { "user", f => Rewrite(f, 17, "someoneelse") },
                    { "version", f => Rewrite(f, 7, "\u0461") },
                    { "time", f => File.SetLastWriteTime(f, File.GetLastWriteTime(f).AddMinutes(-3)) },
                };
                foreach (var tamper in tampers)
                {
                    string file = Path.Combine(dir, tamper.Key + ".dat");
                    Assert.True(Saved(file).nLoadDataStore(), tamper.Key);
                    tamper.Value(file);
                    TheVault2DataStore store = new TheVault2DataStore(Box(), file);
                    Assert.False(store.nLoadDataStore(), tamper.Key);
                    Assert.Equal(tamper.Key != "version", store.nLoadDataStoreNoAuthentication());
                    if (tamper.Key != "version")
                        Assert.Equal("1234", store.profile.pinNbr);
                }
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void AnOldLayoutFileIsConvertedAndLoads()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dat");
            try
            {
                Saved(file);
                DateTime stamp = File.GetLastWriteTime(file);
                byte[] bytes = File.ReadAllBytes(file);
                List<byte> wide = new List<byte>();
                for (int i = 0; i < bytes.Length; i += 4)
                    wide.AddRange(BitConverter.GetBytes((long)BitConverter.ToUInt32(bytes, i)));
                File.WriteAllBytes(file, wide.ToArray());

                TheVault2DataStore store = new TheVault2DataStore(Box(), file);
                Assert.True(store.ConversionNeeded());
                Assert.True(store.ConvertDatFile());
                Assert.False(store.ConversionNeeded());
                File.SetLastWriteTime(file, stamp);
                Assert.True(store.nLoadDataStore());
                Assert.Equal(130, store.profile.data.Length);
                Assert.Equal(new[] { 52, 55, 49, 49 }, store.profile.checkSumArray);
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void BlackBoxRoundTripsAndGeneratedKeysDecodeWhatTheyEncode()
        {
            BlackBox bb = Box();
            foreach (byte[] b in new[] { BitConverter.GetBytes('q'), BitConverter.GetBytes(25121430), BitConverter.GetBytes(2L) })
                Assert.Equal(b, bb.decode(bb.encode(b)).Take(b.Length));
            Assert.Null(bb.encode(new byte[3]));
            // A block of n or more can't be encoded and read back, so it is refused.
            Assert.Null(bb.encode(BitConverter.GetBytes(uint.MaxValue)));

            BlackBox gen = new BlackBox();
            gen.generateVars(34499, 74383, 4621);
            Assert.Equal(2566139117, gen.n);
            foreach (long x in new long[] { 2, 65, 1000003, 2566139116 })
                Assert.Equal(x, gen.oldDecode(gen.oldEncode(x)));

            // A modulus and an 8-byte block above 2^32.
            gen.generateVars(100003, 100019, 65537);
            byte[] big = BitConverter.GetBytes(5000000000L);
            Assert.Equal(big, gen.decode(gen.encode(big)));
            Assert.Equal(10002200056, gen.oldDecode(gen.oldEncode(10002200056)));
        }
    }
}
