// Stand-in for the other program that issues the wpp profile file, which is not part of this
// project. It writes one from generated data with the project's own WppDataStore, encoded with
// the same BlackBox that thevault2 reads it with.
using System;
using System.IO;
using System.Security.Cryptography;
using EncryptionUtils;
using TheVaultLib;
using VelsaVan;

namespace WppProfileMaker
{
    public static class Program
    {
        // The characters thevault2's matrixEncode maps to a routine of its own.
        private const string Alphabet = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$%^&*()_-+=";

        /// <summary>
        /// Usage: WppProfileMaker [file] [data length]. The file defaults to webpasspro.dat (the
        /// name thevault2 looks for) beside thevault2Ex.exe; the length to 256 (at least 128).
        /// </summary>
        public static int Main(string[] args)
        {
            string file = args.Length > 0 ? args[0] : Path.Combine(Path.GetDirectoryName(typeof(thevault2Ex.thevault2).Assembly.Location), "webpasspro.dat");
            int length = args.Length > 1 ? Math.Max(128, int.Parse(args[1])) : 256;
            byte[] random = new byte[length + 4];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(random);

            Profile profile = new Profile();
            profile.data = new char[length];
            for (int i = 0; i < length; i++)
                profile.data[i] = Alphabet[random[i] % Alphabet.Length];
            profile.checkSum = (BitConverter.ToInt32(random, length) & 0x7fffffff) % 1000000000;
            profile.totalUses = 0;

            WppDataStore store = new WppDataStore(new BlackBox(34499, 74383, 2566139117, 4621, 97177081), file);
            store.profile = profile;
            store.nSetDataStore();
            if (store.state == WppDataStoreState.Error)
            {
                Console.Error.WriteLine("Could not write " + file + ": " + store.LastException.Message);
                return 1;
            }
            Console.WriteLine("Wrote " + file);
            return 0;
        }
    }
}
