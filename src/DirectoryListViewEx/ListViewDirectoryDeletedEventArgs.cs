/*
 * Event data carrying how many directories were deleted, plus the delegate signatures that
 * handlers of the directory-changed and directory-deleted events must match.
 */
using System;

namespace DirectoryListViewEx
{
	public class ListViewDirectoryDeletedEventArgs : EventArgs
	{
		public int count;
		public ListViewDirectoryDeletedEventArgs(int NumOfDirs)
		{
			count = NumOfDirs;
		}
	}
	public delegate void ListViewDirectoryChangedHandler (object sender, ListViewDirectoryChangedEventArgs args);
	public delegate void ListViewDirectoryDeletedHandler  (object sender, ListViewDirectoryDeletedEventArgs args);
}
