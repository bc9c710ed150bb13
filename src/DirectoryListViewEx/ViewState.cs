/*
 * Enumerations for a list view's display mode and a cut, copy or paste choice.
 */
namespace DirectoryListViewEx
{
	public enum ViewState
	{
		Tiles = 0,
		Icons = 1,
		List = 2,
		Details = 3
	}

	
	public enum ccpAction
	{
		Nothing,
		Cut,
		Copy,
		Paste
	}
}
