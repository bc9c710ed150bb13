using System;
using System.Security.Cryptography;
using System.Text;

namespace EncryptionUtils
{
    /// <summary>
    /// Rijndael (AES block size) in CBC mode whose key is derived from the pass phrase and whose IV
    /// is the init vector, so two instances made with the same arguments decode each other's
    /// output. Each encode puts a random salt before the data, its length in the first byte.
    /// </summary>
    public class RijndaelEnhanced : EncryptionRoutine
    {
        public const int MIN_ALLOWED_SALT_LEN = 4;
        public const int MAX_ALLOWED_SALT_LEN = 8;

        private readonly byte[] key;
        private readonly byte[] iv;
        private readonly int minSaltLen;
        private readonly int maxSaltLen;
        private static readonly RandomNumberGenerator rng = RandomNumberGenerator.Create();

        /// <summary>
        /// keySize is in bits: 128 and 256 are Rijndael keys; 64, below Rijndael's smallest key,
        /// takes the 8 bytes derived for it repeated to 128 bits.
        /// </summary>
        public RijndaelEnhanced(string passPhrase, string initVector, int minSaltLen, int maxSaltLen, int keySize)
        {
            this.minSaltLen = minSaltLen;
            this.maxSaltLen = maxSaltLen;
            iv = new byte[16];
            Array.Copy(Encoding.ASCII.GetBytes(initVector), iv, Math.Min(initVector.Length, 16));
            byte[] derived;
            using (Rfc2898DeriveBytes db = new Rfc2898DeriveBytes(passPhrase, Encoding.ASCII.GetBytes(initVector), 1000))
                derived = db.GetBytes(keySize / 8);
            key = new byte[Math.Max(derived.Length, 16)];
            for (int i = 0; i < key.Length; i++)
                key[i] = derived[i % derived.Length];
        }

        private byte[] transform(byte[] data, bool encrypt)
        {
            using (RijndaelManaged r = new RijndaelManaged { Key = key, IV = iv, Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
            using (ICryptoTransform t = encrypt ? r.CreateEncryptor() : r.CreateDecryptor())
                return t.TransformFinalBlock(data, 0, data.Length);
        }

        public override byte[] encode(byte[] b)
        {
            byte[] count = new byte[1];
            rng.GetBytes(count);
            int saltLen = minSaltLen + count[0] % (maxSaltLen - minSaltLen + 1);
            byte[] plain = new byte[1 + saltLen + b.Length];
            rng.GetBytes(plain);
            plain[0] = (byte)saltLen;
            Array.Copy(b, 0, plain, 1 + saltLen, b.Length);
            return transform(plain, true);
        }

        public override byte[] decode(byte[] b)
        {
            byte[] plain = transform(b, false);
            byte[] data = new byte[plain.Length - 1 - plain[0]];
            Array.Copy(plain, 1 + plain[0], data, 0, data.Length);
            return data;
        }
    }
}
