using System;

namespace DirectoryListViewEx
{
	public class ListViewDirectoryChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Public field, not a property; handlers read the new folder path directly and may
		/// reassign it.
		/// </summary>
		public string path;
		public ListViewDirectoryChangedEventArgs(string path)
		{
			this.path = path;
		}
	}
}
