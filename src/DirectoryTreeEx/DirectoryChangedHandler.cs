/*
 * Event signatures for reporting a watched directory's change or deletion.
 */
namespace DirectoryTreeEx
{
    // define a delegate
	public delegate void DirectoryChangedHandler(object sender, DirectoryChangedEventArgs args);
	public delegate void DirectoryDeletedHandler(object sender, DirectoryDeletedEventArgs args);
}
