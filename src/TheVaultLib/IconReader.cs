using System;
using System.Drawing;

namespace TheVaultLib
{
    /// <summary>
    /// Icons for the explorer's image lists: a file's own associated icon, and for folders a
    /// blank placeholder of the asked size, as no folder icon can be had here. Never null.
    /// </summary>
    public class IconReader
    {
        public enum EnumIconSize
        {
            Large = 0,
            Small = 1
        }

        public enum EnumFolderType
        {
            Open = 0,
            Closed = 1
        }

        private static int Pixels(EnumIconSize size)
        {
            return size == EnumIconSize.Small ? 16 : 32;
        }

        public static Icon GetFileIcon(string name, EnumIconSize size, bool linkOverlay)
        {
            Icon icon = null;
            try
            {
                icon = Icon.ExtractAssociatedIcon(name);
            }
            catch (Exception)
            {
            }
            return icon == null ? GetFolderIcon(size, EnumFolderType.Closed) : new Icon(icon, Pixels(size), Pixels(size));
        }

        public static Icon GetFolderIcon(EnumIconSize size, EnumFolderType folderType)
        {
            using (Bitmap bmp = new Bitmap(Pixels(size), Pixels(size)))
                return Icon.FromHandle(bmp.GetHicon());
        }

        public static Icon GetFolderIcon(string path, EnumIconSize size, EnumFolderType folderType)
        {
            return GetFolderIcon(size, folderType);
        }
    }
}
