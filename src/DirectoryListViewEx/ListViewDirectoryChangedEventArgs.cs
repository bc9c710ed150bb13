using System;
using System.IO;

namespace DirectoryListViewEx
{
	public class ListViewDirectoryChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Public field, not a property; handlers read the new folder directly and may
		/// reassign it.
		/// </summary>
		public DirectoryInfo dinf;
		public ListViewDirectoryChangedEventArgs(DirectoryInfo dinf)
		{
			this.dinf = dinf;
		}
	}
}
