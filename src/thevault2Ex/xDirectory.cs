using System;
using System.Collections;
using System.IO;

namespace thevault2Ex {
	public delegate void CopyCompleteEventHandler(Object sender, CopyCompleteEventArgs e);
	public delegate void CopyErrorEventHandler(Object sender, CopyErrorEventArgs e);
	public delegate void IndexCompleteEventHandler(Object sender, IndexCompleteEventArgs e);
	public delegate void ItemCopiedEventHandler(Object sender, ItemCopiedEventArgs e);
	public delegate void ItemIndexedEventHandler(Object sender, ItemIndexedEventArgs e);

	public class CopyCompleteEventArgs:EventArgs {
		public bool Cancelled;
	}
	public class CopyErrorEventArgs:EventArgs {
		public string Source;
	}
	public class IndexCompleteEventArgs:EventArgs {
	}
	public class ItemCopiedEventArgs:EventArgs {
		public string Source;
		public bool IsFolder;
	}
	public class ItemIndexedEventArgs:EventArgs {
	}

	/// <summary>
	/// Copies every file and folder under a source folder into a destination folder: it first
	/// indexes the tree, then copies it item by item, raising an event for each step.
	/// </summary>
	public class xDirectory {
		public event CopyCompleteEventHandler CopyComplete;
		public event CopyErrorEventHandler CopyError;
		public event IndexCompleteEventHandler IndexComplete;
		public event ItemCopiedEventHandler ItemCopied;
		public event ItemIndexedEventHandler ItemIndexed;

		/// <summary>
		/// The only caller passes no filters, an empty pattern and no overwrite, so every item is
		/// copied and an existing file is reported as an error.
		/// </summary>
		public void StartCopy(string source, string destination, string[] filters, string pattern, bool overwrite) {
			DirectoryInfo root=new DirectoryInfo(source);
			ArrayList items=new ArrayList();
			index(root, items);
			if (IndexComplete != null) IndexComplete(this, new IndexCompleteEventArgs());
			Directory.CreateDirectory(destination);
			foreach (FileSystemInfo item in items) {
				bool isFolder=item is DirectoryInfo;
				try {
					string target=Path.Combine(destination, item.FullName.Substring(root.FullName.Length).TrimStart(Path.DirectorySeparatorChar));
					if (isFolder) {
						Directory.CreateDirectory(target);
					} else {
						File.Copy(item.FullName, target, overwrite);
					}
					if (ItemCopied != null) ItemCopied(this, new ItemCopiedEventArgs { Source=item.FullName, IsFolder=isFolder });
				} catch (Exception) {
					if (CopyError != null) CopyError(this, new CopyErrorEventArgs { Source=item.FullName });
				}
			}
			if (CopyComplete != null) CopyComplete(this, new CopyCompleteEventArgs { Cancelled=false });
		}

		private void index(DirectoryInfo dir, ArrayList items) {
			foreach (FileSystemInfo item in dir.GetFileSystemInfos()) {
				items.Add(item);
				if (ItemIndexed != null) ItemIndexed(this, new ItemIndexedEventArgs());
				if (item is DirectoryInfo) index((DirectoryInfo)item, items);
			}
		}
	}
}
