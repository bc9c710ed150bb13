using System;
using System.IO;
using System.Windows.Forms;

namespace DirectoryListViewEx
{
	/// <summary>
	/// A list item that knows the file or folder it shows, its size, its drag state (0 a file, 1 a
	/// folder) and, in the queues, its status cell.
	/// </summary>
	public class ListViewItemEx : ListViewItem
	{
		public bool isDir;
		public FileInfo fInf;
		public DirectoryInfo dir;
		public long size;
		public int dState;
		public ListViewItem.ListViewSubItem status;

		/// <summary>
		/// The copy keeps the texts, image, tag and the fields above; the paste reads them.
		/// </summary>
		public override object Clone()
		{
			ListViewItemEx item = new ListViewItemEx();
			item.Text = Text;
			item.ImageIndex = ImageIndex;
			item.Tag = Tag;
			for (int i = 1; i < SubItems.Count; i++)
			{
				item.SubItems.Add(SubItems[i].Text);
			}
			item.isDir = isDir;
			item.fInf = fInf;
			item.dir = dir;
			item.size = size;
			item.dState = dState;
			if (status != null)
			{
				item.status = item.SubItems[SubItems.IndexOf(status)];
			}
			return item;
		}
	}

	/// <summary>
	/// The position in the image lists of the icon an extension shows.
	/// </summary>
	public class Ext
	{
		public int ImageListPos;

		public Ext(string extension, int position)
		{
			ImageListPos = position;
		}
	}
}
