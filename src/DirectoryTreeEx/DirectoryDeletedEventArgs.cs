using System;

namespace DirectoryTreeEx
{
    /// <summary>
    /// Event Args class for the item deleted delegate (app specific).
    /// </summary>
    /// <remarks>
    /// App specific event used by the DirectoryTreeEx.DirectoryDeletedHandler delegate
    /// </remarks>
    public class DirectoryDeletedEventArgs : EventArgs
    {
        /// <summary>
        /// Number of children deleted from the node
        /// </summary>
        public int count;
        /// <summary>
        /// Constructor for the DirectoryDeletedEventArgs class
        /// </summary>
        /// <param name="NumOfDirs">Number of children deleted from the node</param>
        public DirectoryDeletedEventArgs(int NumOfDirs)
        {
            // Stores how many children were removed; the value is passed through unchanged, so
            // zero or a negative count reaches handlers as given.
            count = NumOfDirs;
        }
        /// <summary>
        /// Carries the directory that was found deleted; the monitor raises this just before its
        /// thread is aborted.
        /// </summary>
        public DirectoryDeletedEventArgs(DirectoryEx dirEx)
        {
            // contains the event data
            dir = dirEx;
        }
        DirectoryEx dir;
        // expose event data
        public DirectoryEx directory { get { return dir; } }
    }
}
