using System;

namespace DirectoryTreeEx
{
    /// <summary>
    /// Event Args class for the directory changed delegate (app specific).
    /// </summary>
    /// <remarks>
    /// App specific event used by the DirectoryTreeEx.DirectoryChangedHandler delegate
    /// </remarks>
    public class DirectoryChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The DirectoryEx object to which to apply changes to.
        /// </summary>
        public DirectoryEx dir;
        /// <summary>
        /// The default constructor for the DirectoryChangedEventArgs class.
        /// </summary>
        /// <param name="Dir">The DirectoryEx object to which to apply changes to</param>
        public DirectoryChangedEventArgs(DirectoryEx Dir)
        {
            // Keeps the reference as passed, so handlers see the same DirectoryEx the tree holds
            // and a null argument stays null.
            dir = Dir;
        }
    }
}
