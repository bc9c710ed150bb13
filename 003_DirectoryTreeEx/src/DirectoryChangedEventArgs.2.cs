using System;

namespace DirectoryTreeEx
{
    // make custom class for handling directory changed event data
    public class DirectoryChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the directory that changed to the handlers.
        /// </summary>
        public DirectoryChangedEventArgs(DirectoryEx dirEx)
        {
            // contains the event data
            dir = dirEx;
        }
        DirectoryEx dir;
        // expose event data
        public DirectoryEx directory { get { return dir; } }
    }
    public class DirectoryDeletedEventArgs : EventArgs
    {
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
