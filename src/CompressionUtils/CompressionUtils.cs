/*
 * Wraps SharpZipLib so callers can stream bytes into or out of a zip archive holding a single
 * entry. Call init first to choose the direction and open the file, then call read or write in
 * that direction, then close.
 */
using System;
using System.IO;

#region Zip Stuff
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.GZip;
#endregion

namespace CompressionUtils
{
    public enum CompressType
    {
        Compress,
        Expand
    }

    public abstract class CompressionRoutine
    {
        /// <summary>
        /// Set by init and consulted by read, write and close to pick the active stream; before any
        /// init it is Compress, the enum's default.
        /// </summary>
        protected CompressType type;
        public abstract void init(CompressType Type, string fileName);
        public abstract int read(byte[] b, int offset, int length);
        public abstract void write(byte[] b, int offset, int length);
        public abstract void close();
    }

    public class SharpZipper: CompressionRoutine
    {
        private ZipInputStream zis;
        private ZipOutputStream zos;

        public SharpZipper() {}

        public override void init(CompressType Type, string fileName)
        {
            // Uses the previous type to close whatever stream an earlier init opened.
            close();
            type = Type;

            if (type == CompressType.Compress)
            {
                zos = new ZipOutputStream(File.Create(fileName));
                zos.SetLevel(9);
                // The entry is named after the archive file itself, e.g. "data.zip" inside
                // data.zip.
                ZipEntry newEntry = new ZipEntry(Path.GetFileName(fileName));
                zos.PutNextEntry(newEntry);
            } else {
                zis = new ZipInputStream(File.OpenRead(fileName));
                // Positions the stream at the first entry only; any later entries are never read.
                zis.GetNextEntry();
            }
        }
        public override int read(byte[] b, int offset, int length)
        {
            if (type == CompressType.Expand)
            {
                // Like Stream.Read, a return of 0 means the entry's data is exhausted.
                return zis.Read(b, offset, length);
            }
            else
                return 0;
        }
        public override void write(byte[] b, int offset, int length)
        {
            if(type == CompressType.Compress)
            {
                zos.Write(b, offset, length);
            }
        }
        public override void close()
        {
            // Only the stream matching the current type is closed.
            if (type == CompressType.Compress)
            {
                if (zos != null)
                    zos.Close();
            }
            else
            {
                if (zis != null)
                    zis.Close();
            }
        }
    }

}
