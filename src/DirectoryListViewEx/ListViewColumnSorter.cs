using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

namespace DirectoryListViewEx
{
	/// <summary>
	/// Orders list items by the text of the sub-item at SortColumn, or by the size that text
	/// stands for when isNumber is set (ConvertSize's "2 KB" before "10 KB").
	/// </summary>
	public class ListViewColumnSorter : IComparer
	{
		public int SortColumn = 0;
		public SortOrder Order = SortOrder.None;
		public bool isNumber = false;

		private static readonly string[] units = { "B", "KB", "MB", "GB", "TB" };

		public int Compare(object x, object y)
		{
			if (Order == SortOrder.None)
			{
				return 0;
			}
			string a = Text(x);
			string b = Text(y);
			int result = isNumber ? Size(a).CompareTo(Size(b)) : String.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
			return Order == SortOrder.Descending ? -result : result;
		}

		private string Text(object item)
		{
			ListViewItem lvi = (ListViewItem)item;
			return SortColumn < lvi.SubItems.Count ? lvi.SubItems[SortColumn].Text : "";
		}

		/// <summary>
		/// A ConvertSize text back to bytes; an empty cell (a folder) comes first.
		/// </summary>
		private static double Size(string text)
		{
			string[] parts = text.Split(' ');
			double number;
			if (parts.Length != 2 || !Double.TryParse(parts[0], NumberStyles.Number, CultureInfo.CurrentCulture, out number))
			{
				return -1;
			}
			return number * Math.Pow(1024, Array.IndexOf(units, parts[1]));
		}
	}
}
