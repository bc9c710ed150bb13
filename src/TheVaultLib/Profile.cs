using System;

namespace TheVaultLib
{
    /// <summary>
    /// One user's profile as the data stores read and write it: the key data the encryption
    /// matrix is built from, the checksum, uses, the machine and user it is bound to, and the PIN.
    /// </summary>
    public class Profile
    {
        public char[] data;
        public int totalUses;
        public int checkSum;
        public int sanityCheck;
        public int datVersion;
        public int fileCheck;
        public int dateWritten;
        public string hdId;
        public string cpuId;
        public string macId;
        public string username;
        public string pinNbr;
        public string domain;
        /// <summary>
        /// The checksum's decimal digits as character codes, filled in after a load.
        /// </summary>
        public int[] checkSumArray;
    }
}
