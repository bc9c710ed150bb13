using System;
using System.IO;

namespace TheVaultLib
{
    /// <summary>
    /// Moves, copies, renames and deletes files and whole folders, each SourceFiles entry to the
    /// DestFiles entry at the same index. Done with System.IO, as no shell is at hand.
    /// </summary>
    public class shell32Ops
    {
        public enum FileOperations
        {
            FO_MOVE = 1,
            FO_COPY = 2,
            FO_DELETE = 3,
            FO_RENAME = 4
        }

        public FileOperations Operation;
        public string[] SourceFiles;
        public string[] DestFiles;
        public IntPtr OwnerWindow;

        /// <summary>
        /// True only when the operation succeeded for every source.
        /// </summary>
        public bool DoOperation()
        {
            bool ok = true;
            for (int i = 0; i < SourceFiles.Length; i++)
            {
                try
                {
                    string src = SourceFiles[i];
                    bool isDir = Directory.Exists(src);
                    if (!isDir && !File.Exists(src))
                        throw new FileNotFoundException(src);
                    if (Operation == FileOperations.FO_DELETE)
                    {
                        if (isDir) Directory.Delete(src, true);
                        else File.Delete(src);
                    }
                    else if (Operation == FileOperations.FO_COPY)
                    {
                        if (isDir) CopyDirectory(src, DestFiles[i]);
                        else File.Copy(src, DestFiles[i]);
                    }
                    else if (isDir)
                        Directory.Move(src, DestFiles[i]);
                    else
                        File.Move(src, DestFiles[i]);
                }
                catch (Exception)
                {
                    ok = false;
                }
            }
            return ok;
        }

        private static void CopyDirectory(string src, string dest)
        {
            Directory.CreateDirectory(dest);
            foreach (string f in Directory.GetFiles(src))
                File.Copy(f, Path.Combine(dest, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(src))
                CopyDirectory(d, Path.Combine(dest, Path.GetFileName(d)));
        }
    }
}
