using System;

namespace EncryptionUtils
{
    /// <summary>
    /// A reversible transform of a block of bytes: decode(encode(x)) gives x back.
    /// </summary>
    public abstract class EncryptionRoutine
    {
        public abstract byte[] encode(byte[] b);
        public abstract byte[] decode(byte[] b);
    }
}
