/*
 * Shows one folder's files and subfolders in a ListView, with a status bar and a right-click menu,
 * and carries out rename, delete, cut, copy, paste, drag and drop and undo through shell32Ops.
 * SetDirectory rebuilds the items from the DirectoryEx held in directory, caches one icon per
 * extension in three image lists, and then makes a FileSystemWatcher. The watcher's handlers call
 * resetDirectory, which reloads on a worker thread that goes back to the control's thread through
 * Invoke. The reset flag and ignoreCount are shared by that reload path and by the control's own
 * file operations, so changes the control makes itself don't each start a reload. Six exclusion
 * tables, keyed by lowercased full paths, decide which menu items are enabled and which key
 * actions run. container, lastAction and target together hold the clipboard and the last paste for
 * undo.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Data;
using DirectoryTreeEx;
using TheVaultLib;
namespace DirectoryListViewEx
{
	/// <summary>
	/// The control holds a ListView that fills all but the bottom 24 pixels and a StatusBar in
	/// those 24 pixels. Most parts are public fields, so a host can reach the list, its menu items
	/// and the exclusion tables directly.
	/// </summary>
	public class DirectoryListView : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components;
		public ListView lview;
		public DirectoryEx directory;
		public shell32Ops shellops;
		/// <summary>
		/// Maps a file extension, or the key "folder", to an Ext whose ImageListPos is that icon's
		/// index, which is the same in all three image lists. Hashtable keys are case-sensitive, so
		/// ".TXT" and ".txt" get separate entries.
		/// </summary>
		private Hashtable ImageHash;
		/// <summary>
		/// Keys are lowercased full folder paths, and only Contains is ever used on them. A
		/// subfolder whose path is a key is left out of the list.
		/// </summary>
		public Hashtable DisplayDirsExclusion;
		/// <summary>
		/// Holds lowercased folder paths. A selected folder listed here can't be deleted or
		/// renamed. When the shown folder itself is listed, F2 rename and the New menu are turned
		/// off.
		/// </summary>
		public Hashtable DeleteDirsExclusion;
		/// <summary>
		/// Keyed by the path of the folder being shown, not by file paths. Files shown from a
		/// listed folder can't be deleted.
		/// </summary>
		public Hashtable DeleteFilesExclusion;
		/// <summary>
		/// A selected folder whose own path is listed here disables Withdraw.
		/// </summary>
		public Hashtable WithdrawDirsExclusion;
		/// <summary>
		/// Like DeleteFilesExclusion, this is keyed by the shown folder's path. It disables
		/// Withdraw when any selected item is a file.
		/// </summary>
		public Hashtable WithdrawFilesExclusion;
		/// <summary>
		/// Checked against the shown folder's path for paste, cut, copy and drag-in, and against an
		/// item's own path for F2 rename.
		/// </summary>
		public Hashtable ManipulateItemsExclusion;

		public event ListViewDirectoryChangedHandler OnDirectoryChanged;
		public event ListViewDirectoryDeletedHandler OnDirectoryDeleted;

		public ContextMenu menu;

		public MenuItem refresh;
		public MenuItem delete;

		public MenuItem newFolder;
		public MenuItem newMenu;

		public MenuItem arrange;
		public MenuItem name;
		public MenuItem size;
		public MenuItem type;
		public MenuItem modified;

		public MenuItem rename;

		public MenuItem cut;
		public MenuItem copy;
		public MenuItem paste;
		public MenuItem undoPaste;

		public MenuItem withdrawal;

		public MenuItem view;
		public MenuItem tiles;
		public MenuItem icons;
		public MenuItem list;
		public MenuItem details;

		/// <summary>
		/// Results of the last SetDirectory. items holds only the file items; folder items go
		/// straight into lview.
		/// </summary>
		public FileInfo[] files;
		public DirectoryInfo[] dirs;
		public ListViewItemEx[] items;

		private ImageList smallImageList;
		private ImageList largeImageList;
		private ImageList exLargeImageList;

		/// <summary>
		/// The next free index in the image lists. Each new key adds one image to all three lists,
		/// so one index is valid in every view.
		/// </summary>
		private int ImageListPos;

		public ColumnHeader nameCol;
		public ColumnHeader sizeCol;
		public ColumnHeader typeCol;
		public ColumnHeader modifiedCol;

		/// <summary>
		/// Column widths for Details view. SetViewType copies the live widths here when it leaves
		/// Details, and resetColWidths puts them back.
		/// </summary>
		public int nameColWidth = 240;
		public int sizeColWidth = 60;
		public int typeColWidth = 60;
		public int modifiedColWidth = 160;

		public FileSystemWatcher fsw;

		public DelegateSetDirectory delSetDir;

		private ListViewColumnSorter lvc;

		private StatusBar statBar;
		private StatusBarPanel infoPanel;
		private StatusBarPanel sizePanel;
		private StatusBarPanel folderPanel;

		/// <summary>
		/// Counts every file plus every subfolder that GetDirectories returned, including folders
		/// hidden by DisplayDirsExclusion. TotalSize sums file lengths only.
		/// </summary>
		private long TotalObjects;
		private long TotalSize;

		/// <summary>
		/// While this is true, resetDirectory starts no reload. It only counts ignoreCount down.
		/// </summary>
		public bool reset;
		private bool setDirRunning;

		/// <summary>
		/// The number of coming resetDirectory calls to swallow. The control sets it before its own
		/// file operations, so the watcher events those operations cause don't each rebuild the
		/// list.
		/// </summary>
		public int ignoreCount;

		/// <summary>
		/// The name from the last watcher event that was acted on. A following event with the same
		/// name is dropped.
		/// </summary>
		private string lastChange = "";

		public ViewState state = ViewState.Icons;

		public DataTable strings;

		/// <summary>
		/// lastAction is the clipboard mode, and container holds the cloned items. target is the
		/// folder item a paste or drop went to; it is null when the paste went to the shown folder.
		/// Undo needs all three to be set.
		/// </summary>
		private ccpAction lastAction;
		private ArrayList container;
		private ListViewItemEx target;

		/// <summary>
		/// isRenaming is true while renamingBox is shown over renamingFocus. Clicks, column clicks
		/// and Return commit the rename; Escape drops it.
		/// </summary>
		public bool isRenaming;
		public TextBox renamingBox;
		public ListViewItemEx renamingFocus;

		/// <summary>
		/// Made from a 1x1 bitmap in init and used only to measure label text when the rename box
		/// is sized.
		/// </summary>
		private System.Drawing.Graphics g;

		/// <summary>
		/// str may be null, in which case English texts are used. strings is set before init
		/// because init reads it for the menu and column texts.
		/// </summary>
		public DirectoryListView(DataTable str)
		{
			lview = new ListView();

			strings = str;

			init();
		}

		#region ResetDirectory

		public void resetDirectory()
		{
			resetDirectory(false);
		}

		/// <summary>
		/// When reset is false: with ignore true a reload always starts; with ignore false one
		/// starts only if ignoreCount is 0, and otherwise the count drops by one. For example, with
		/// ignoreCount 2 the first two calls bring it to 0 and the third reloads.
		/// </summary>
		public void resetDirectory(bool ignore)
		{
			
			if (!reset)
			{
				if (ignore) 
				{
					// Each call that gets through starts its own thread. That thread raises reset,
					// which holds back later calls until the rebuild ends.
					ThreadStart start = new ThreadStart(resetDirectoryThread);
					Thread t = new Thread(start);

					t.Start();
				}
				else if (ignoreCount == 0)
				{

					ThreadStart start = new ThreadStart(resetDirectoryThread);
					Thread t = new Thread(start);

					t.Start();
				}
				else
				{
					ignoreCount --;
				}
			}
			else
			{
				// While a reload or a control-started operation runs, calls only use up
				// ignoreCount and never push it below zero.
				if (ignoreCount != 0)
				{
					ignoreCount --;
				}
			}
		}

		/// <summary>
		/// Runs on a worker thread. Raising reset first makes watcher events that fire during the
		/// reload only consume ignoreCount instead of starting more reload threads. The rebuild
		/// itself runs on the control's own thread.
		/// </summary>
		private void resetDirectoryThread()
		{
			reset = true;
			try
			{
				if (directory == null || directory.dir == null)
					return;
				// Invoke runs SetDirectory on the control's thread and waits for it to finish, so
				// reset stays raised for the whole rebuild.
				Invoke(new MethodInvoker(SetDirectory));
			}
			catch (Exception)
			{
				// The folder was removed while it was shown; the list stays empty instead of the
				// program ending on this thread.
			}
			finally
			{
				reset = false;
			}
		}

		#endregion ResetDirectory

		#region SetDirectory

		/// <summary>
		/// setDirRunning makes overlapping calls return at once, so only one rebuild of the item
		/// list runs at a time; it is cleared however the rebuild ends. The rebuild order is: clear
		/// items, add files, add folders, replace the watcher, fill the status bar, then sort.
		/// </summary>
		public void SetDirectory()
		{
			if (setDirRunning)
				return;
			setDirRunning = true;
			try
			{
				if (directory == null || directory.dir == null)
					return;

				// The old items are removed before the new ones are built, so items from the
				// previous folder never mix with the new ones.
				lview.Items.Clear();

				try
				{
					// An unreadable folder gives an empty file array instead of ending the
					// rebuild. The folders, watcher and status bar are still set up.
					files = directory.dir.GetFiles();
				}
				catch (Exception)
				{
					files = new FileInfo[0];
				}

				int count = 0;

				TotalSize = 0;
				TotalObjects = 0;

				infoPanel.Text = "";
				sizePanel.Text = "";
				folderPanel.Text = "";

				if (files != null)
				{
					// items is sized to the file count. count is reused for the folder loop below.
					items = new ListViewItemEx[files.Length];
					count = items.Length;

					TotalObjects = count;

					for (int i = 0; i < count; i++)
					{
						items[i] = new ListViewItemEx();

						items[i].isDir = false;
						items[i].fInf = files[i];

						// The first file with a new extension supplies the icon, read from that
						// file's own path. Later files with the same extension reuse its index.
						// Example: for a.txt, b.txt and c.png, a.txt adds ".txt" at index 0, b.txt
						// reuses 0, and c.png adds index 1, which leaves ImageListPos at 2.
						if (ImageHash.Contains(files[i].Extension))
						{							
							Ext ext = (Ext)ImageHash[files[i].Extension];

							items[i].ImageIndex = ext.ImageListPos;

							items[i].Text = files[i].Name;
						}
						else
						{						
							ImageHash.Add(files[i].Extension, new Ext(files[i].Extension, ImageListPos));

							smallImageList.Images.Add(IconReader.GetFileIcon(files[i].FullName, IconReader.EnumIconSize.Small, false));
							largeImageList.Images.Add(IconReader.GetFileIcon(files[i].FullName, IconReader.EnumIconSize.Large, false));
							// The 48x48 list is given the large icon too. ImageList scales each
							// image to its ImageSize.
							exLargeImageList.Images.Add(IconReader.GetFileIcon(files[i].FullName, IconReader.EnumIconSize.Large, false));

							items[i].ImageIndex = ImageListPos;

							items[i].Text = files[i].Name;

							ImageListPos++;
						}

						TotalSize += files[i].Length;

						// The sub items follow the column order: name (the item text), Size, Type,
						// Modified. UpdateStatBarPanels and SortByColumn rely on Size being sub
						// item 1.
						items[i].SubItems.Add(new ListViewItem.ListViewSubItem(items[i], ConvertSize(files[i].Length) ));

						// Extension keeps its leading dot, so Substring(1) turns ".txt" into
						// "TXT". A file with no extension gets "Unknown" or the text from strings.
						if (files[i].Extension != null && files[i].Extension != "")
						{
							items[i].SubItems.Add(new ListViewItem.ListViewSubItem(items[i], files[i].Extension.Substring(1).ToUpper() ));
						}
						else if (strings == null)
						{
							items[i].SubItems.Add(new ListViewItem.ListViewSubItem(items[i], "Unknown" ));
						}
						else
						{
							items[i].SubItems.Add(new ListViewItem.ListViewSubItem(items[i], strings.Rows[0]["unknown"].ToString() ));
						}

						items[i].SubItems.Add(new ListViewItem.ListViewSubItem(items[i], files[i].LastWriteTime.ToString() ));

						// Tag holds the FileInfo, and dState 0 marks a file. Delete, Return and
						// double-click switch on dState and Tag, while paste, rename and the menu
						// use isDir with fInf or dir.
						items[i].Tag = files[i];

						items[i].size = files[i].Length;
						items[i].dState = 0;
					}

					lview.Items.AddRange(items);
				}
				try
				{
					dirs = directory.dir.GetDirectories();
				}
				catch
				{
					dirs = new DirectoryInfo[0];
				}

				if (dirs != null)
				{
					ListViewItemEx item = null;
					count = dirs.Length;

					TotalObjects += count;

					for (int i = 0; i < count; i++)
					{
						// A hidden folder still counts in TotalObjects, which was raised by the
						// full folder count just above.
						if (!DisplayDirsExclusion.Contains(dirs[i].FullName.ToLower()))
						{
							item = new ListViewItemEx();

							item.isDir = true;
							item.dir = dirs[i];

				
							// "folder" can't collide with a file key, because every non-empty
							// Extension begins with a dot.
							if (ImageHash.Contains("folder"))
							{							
								Ext ext = (Ext)ImageHash["folder"];

								item.ImageIndex = ext.ImageListPos;

								item.Text = dirs[i].Name;
							}
							else
							{						
								ImageHash.Add("folder", new Ext("folder", ImageListPos));

								smallImageList.Images.Add(IconReader.GetFolderIcon(IconReader.EnumIconSize.Small, IconReader.EnumFolderType.Closed));
								largeImageList.Images.Add(IconReader.GetFolderIcon(IconReader.EnumIconSize.Large, IconReader.EnumFolderType.Closed));
								exLargeImageList.Images.Add(IconReader.GetFolderIcon(IconReader.EnumIconSize.Large, IconReader.EnumFolderType.Closed));

								item.ImageIndex = ImageListPos;

								item.Text = dirs[i].Name;

								ImageListPos++;
							}

							// Folders get an empty Size text. UpdateStatBarPanels uses that empty
							// text to tell a folder from a file.
							item.SubItems.Add(new ListViewItem.ListViewSubItem(item, "" ));
				
							if (strings == null)
							{
								item.SubItems.Add(new ListViewItem.ListViewSubItem(item, "File Folder" ));
							}
							else
							{
								item.SubItems.Add(new ListViewItem.ListViewSubItem(item, strings.Rows[0]["folder"].ToString() ));
							}

							item.SubItems.Add(new ListViewItem.ListViewSubItem(item, dirs[i].LastWriteTime.ToString() ));

							item.Tag = dirs[i];
							// dState 1 marks a folder for the Return, double-click and delete
							// paths.
							item.dState = 1;

							lview.Items.Add(item);
						}
					}
				}

				// The previous watcher is stopped and disposed before a new one is made for the
				// current folder, so events from the folder that was left no longer trigger
				// reloads. It is dropped too, in case the folder is gone and no new one is made.
				if (fsw != null)
				{
					fsw.EnableRaisingEvents = false;
					fsw.Dispose();
					fsw = null;
				}
				// Watcher events arrive on pool threads. The handlers only call resetDirectory,
				// whose rebuild goes back to the control's thread through Invoke.
				fsw = new FileSystemWatcher(directory.dir.FullName);
				// Changed events, which LastWrite and LastAccess raise, reach fsw_Changed, which
				// does nothing. Only creates, deletes and renames lead to reloads.
				fsw.NotifyFilter = (NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess);
				fsw.EnableRaisingEvents = true;
				fsw.IncludeSubdirectories = false;
				fsw.Changed += new System.IO.FileSystemEventHandler(this.fsw_Changed);
				fsw.Created += new System.IO.FileSystemEventHandler(this.fsw_Created);
				fsw.Deleted += new System.IO.FileSystemEventHandler(this.fsw_Deleted);
				fsw.Renamed += new System.IO.RenamedEventHandler(this.fsw_Renamed);

				if (strings == null)
				{
					infoPanel.Text = TotalObjects + " objects";
				}
				else
				{
					infoPanel.Text = TotalObjects + " " + strings.Rows[0]["objects"].ToString();
				}

				sizePanel.Text = ConvertSize(TotalSize);

				// The status bar shows the folder's small closed icon and its name, not its full
				// path.
				folderPanel.Icon = IconReader.GetFolderIcon(directory.dir.FullName, IconReader.EnumIconSize.Small, IconReader.EnumFolderType.Closed);
				folderPanel.Text = directory.dir.Name;

				// The rebuild ends by sorting, so new items follow the column and order last
				// chosen in SortByColumn.
				preformSort();
			}
			finally
			{
				setDirRunning = false;
			}
		}

		/// <summary>
		/// A null DirectoryEx, or one whose folder no longer exists, is ignored and the current
		/// folder stays shown. delSetDir is bound to this overload.
		/// </summary>
		public void SetDirectory(DirectoryEx dir)
		{
			if (dir != null && System.IO.Directory.Exists(dir.dir.FullName))
			{
				directory = dir;

				SetDirectory();
			}
		}

		#endregion SetDirectory

		public void preformSort()
		{
			// Sort uses lvc, set as ListViewItemSorter in init, with lvc's current column and
			// order.
			lview.Sorting = SortOrder.Ascending;
			lview.Sort();
		}
		
		#region Initialization

		/// <summary>
		/// Called once from the constructor after strings is set. It builds the sorter, the tables,
		/// the image lists, the status bar, the list, the menu, the columns and the rename box, in
		/// that order.
		/// </summary>
		public void init()
		{
			this.SuspendLayout();
			this.BackColor = Color.White;

			lvc = new ListViewColumnSorter();
			lview.ListViewItemSorter = lvc;

			delSetDir = new DelegateSetDirectory(this.SetDirectory);

			this.Resize += new EventHandler(DirectoryListView_Resize);

			ImageHash = new Hashtable();
			
			DisplayDirsExclusion = new Hashtable();
			DeleteDirsExclusion = new Hashtable();
			DeleteFilesExclusion = new Hashtable();
			WithdrawDirsExclusion = new Hashtable();
			WithdrawFilesExclusion = new Hashtable();
			ManipulateItemsExclusion = new Hashtable();

			smallImageList = new ImageList();
			smallImageList.ImageSize = new System.Drawing.Size(16, 16);

			largeImageList = new ImageList();
			largeImageList.ImageSize = new System.Drawing.Size(32, 32);

			exLargeImageList = new ImageList();
			exLargeImageList.ImageSize = new System.Drawing.Size(48, 48);

			#region Status Bar

			statBar = new StatusBar();
			// At this point Width and Height are the control's initial size.
			// DirectoryListView_Resize recomputes these bounds whenever the control changes size.
			statBar.Location = new System.Drawing.Point(0, this.Bottom - 24);
			statBar.Size = new System.Drawing.Size(this.Width, 24);
			statBar.SizingGrip = false;


			infoPanel = new StatusBarPanel();
			infoPanel.BorderStyle = StatusBarPanelBorderStyle.Sunken;
			// The panels take 60%, 15% and 25% of the bar. For a 400-pixel bar that is 240, 60 and
			// 100 pixels.
			infoPanel.Width = (int)(statBar.Width * .6f);
			infoPanel.Style = StatusBarPanelStyle.Text;

			sizePanel = new StatusBarPanel();
			sizePanel.BorderStyle = StatusBarPanelBorderStyle.Sunken;
			sizePanel.Width = (int)(statBar.Width * .15f);
			sizePanel.Style = StatusBarPanelStyle.Text;

			folderPanel = new StatusBarPanel();
			folderPanel.BorderStyle = StatusBarPanelBorderStyle.Sunken;
			folderPanel.Width = (int)(statBar.Width * .25f);
			folderPanel.Style = StatusBarPanelStyle.Text;

			statBar.Panels.AddRange(new StatusBarPanel[] {infoPanel, sizePanel, folderPanel});
			statBar.ShowPanels = true;

			this.Controls.Add(statBar);
			statBar.Show();

			#endregion Status Bar

			lview.Location = new System.Drawing.Point(0, 0);
			lview.Size = new System.Drawing.Size(this.Width, this.Height - 24);
			lview.View = View.SmallIcon;
			lview.MultiSelect = true;
			lview.Scrollable = true;
			lview.FullRowSelect = true;
			lview.HeaderStyle = ColumnHeaderStyle.Clickable;
			lview.SmallImageList = smallImageList;
			lview.LargeImageList = largeImageList;
			// The built-in label editing is off, because renaming goes through renamingBox and
			// shell32Ops instead.
			lview.LabelEdit = false;

			lview.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lview_KeyDown);
			lview.KeyUp += new System.Windows.Forms.KeyEventHandler(this.lview_KeyUp);
			lview.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lview_MouseDown);
			lview.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lview_MouseUp);
			lview.Click += new System.EventHandler(this.lview_Click);
			lview.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lview_ColumnClick);
			lview.DoubleClick += new System.EventHandler(this.lview_DoubleClick);
			lview.DragEnter += new System.Windows.Forms.DragEventHandler(this.lview_DragEnter);
			lview.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.lview_ItemDrag);
			lview.DragDrop += new System.Windows.Forms.DragEventHandler(this.lview_DragDrop);

			lview.Show();

			this.Controls.Add(lview);

			#region Menu 

			menu = new ContextMenu();
			// menu_Popup clears and refills the menu on every opening. The four items added below
			// show only in the menu's starting content.
			menu.Popup += new EventHandler(menu_Popup);

			if (strings == null)
			{
				delete = new MenuItem("Delete");
				withdrawal = new MenuItem("Withdraw");

				view = new MenuItem("View");
				tiles = new MenuItem("Tiles");
				icons = new MenuItem("Icons");
				list = new MenuItem("List");
				details = new MenuItem("Details");

				newMenu = new MenuItem("New");
				newFolder = new MenuItem("Folder");
				arrange = new MenuItem("Arrange Icons By");
				name = new MenuItem("Name");
				size = new MenuItem("Size");
				type = new MenuItem("Type");
				modified = new MenuItem("Modified");

				refresh = new MenuItem("Refresh");

				cut = new MenuItem("Cut");
				copy = new MenuItem("Copy");
				paste = new MenuItem("Paste");
				undoPaste = new MenuItem("Undo Paste   Ctrl+Z");

				rename = new MenuItem("Rename");
			}
			else
			{
				// Row 0 of strings must have every column named here. The DataRow indexer throws
				// for a column name it does not have.
				delete = new MenuItem(strings.Rows[0]["delete"].ToString());
				withdrawal = new MenuItem(strings.Rows[0]["withdraw"].ToString());

				view = new MenuItem(strings.Rows[0]["view"].ToString());
				tiles = new MenuItem(strings.Rows[0]["tiles"].ToString());
				icons = new MenuItem(strings.Rows[0]["icons"].ToString());
				list = new MenuItem(strings.Rows[0]["list"].ToString());
				details = new MenuItem(strings.Rows[0]["details"].ToString());

				newMenu = new MenuItem(strings.Rows[0]["new"].ToString());
				newFolder = new MenuItem(strings.Rows[0]["itemfolder"].ToString());
				arrange = new MenuItem(strings.Rows[0]["arrangeby"].ToString());
				name = new MenuItem(strings.Rows[0]["name"].ToString());
				size = new MenuItem(strings.Rows[0]["size"].ToString());
				type = new MenuItem(strings.Rows[0]["type"].ToString());
				modified = new MenuItem(strings.Rows[0]["modified"].ToString());

				refresh = new MenuItem(strings.Rows[0]["refresh"].ToString());

				cut = new MenuItem(strings.Rows[0]["cut"].ToString());
				copy = new MenuItem(strings.Rows[0]["copy"].ToString());
				paste = new MenuItem(strings.Rows[0]["paste"].ToString());
				undoPaste = new MenuItem(strings.Rows[0]["undopaste"].ToString());

				rename = new MenuItem(strings.Rows[0]["rename"].ToString());
			}
			
			delete.Click += new EventHandler(delete_Click);
			tiles.Click += new EventHandler(tiles_Click);
			icons.Click += new EventHandler(icons_Click);
			list.Click += new EventHandler(list_Click);

			cut.Click += new EventHandler(cut_Click);
			copy.Click += new EventHandler(copy_Click);
			paste.Click += new EventHandler(paste_Click);
			undoPaste.Click += new EventHandler(undoPaste_Click);

			rename.Click += new EventHandler(rename_Click);
			details.Click += new EventHandler(details_Click);
			view.MenuItems.Add(tiles);
			view.MenuItems.Add(icons);
			view.MenuItems.Add(list);
			view.MenuItems.Add(details);

			newFolder.Click += new EventHandler(newFolder_Click);

			newMenu.MenuItems.Add(newFolder);

			// RadioCheck draws the check as a dot. SortByColumn sets exactly one of these four to
			// Checked.
			name.RadioCheck = true;
			name.Click += new EventHandler(name_Click);

			size.RadioCheck = true;
			size.Click += new EventHandler(size_Click);

			type.RadioCheck = true;
			type.Click += new EventHandler(type_Click);

			modified.RadioCheck = true;
			modified.Click += new EventHandler(modified_Click);

			arrange.MenuItems.Add(name);
			arrange.MenuItems.Add(size);
			arrange.MenuItems.Add(type);
			arrange.MenuItems.Add(modified);

			refresh.Click += new EventHandler(refresh_Click);

			menu.MenuItems.Add(view);
			menu.MenuItems.Add(arrange);
			menu.MenuItems.Add(refresh);
			menu.MenuItems.Add(newMenu);
			

			#endregion Menu

			nameCol = new ColumnHeader();
			typeCol = new ColumnHeader();
			sizeCol = new ColumnHeader();
			modifiedCol = new ColumnHeader();

			if (strings == null)
			{
				nameCol.Text = "Name";
				typeCol.Text = "Type";
				sizeCol.Text = "Size";
				modifiedCol.Text = "Date Modified";
			}
			else
			{
				nameCol.Text = strings.Rows[0]["name"].ToString();
				typeCol.Text = strings.Rows[0]["type"].ToString();
				sizeCol.Text = strings.Rows[0]["size"].ToString();
				modifiedCol.Text = strings.Rows[0]["datemodified"].ToString();
			}

			lview.ContextMenu = menu;
			// This order fixes the column indexes 0 to 3 (name, size, type, modified) that
			// SortByColumn, resetColWidths and the arrange menu items use.
			lview.Columns.AddRange(new ColumnHeader[]{nameCol, sizeCol, typeCol, modifiedCol});

			lview.Columns[1].TextAlign = HorizontalAlignment.Right;

			shellops = new shell32Ops();

			renamingBox = new TextBox();

			// As a child of the list, the box takes Location in the list's client coordinates, the
			// same ones GetBounds returns.
			lview.Controls.Add(renamingBox);

			renamingBox.Hide();

			Bitmap b = new Bitmap(1, 1);
			g = Graphics.FromImage(b);

			this.ResumeLayout(false);
		}

		#endregion Initialization

		#region Util Methods

		/// <summary>
		/// Uses 1024-based units with two decimals, formatted for the current culture. For example,
		/// 1023 gives "1023 B", 1536 gives "1.50 KB" and 5368709120 gives "5.00 GB". A negative
		/// size falls into the first branch.
		/// </summary>
		public static string ConvertSize(long size)
		{
			string sSize = "";

			if (size < 1024)
			{
				sSize = size + " B";
			}
			else if (size >= 1024 && size < 1048576)
			{
				sSize = String.Format("{0:#,##0.00}", size/1024.0) + " KB";
			}
			else if (size >= 1048576 && size < 1073741824)
			{
				sSize = String.Format("{0:#,##0.00}", size/1048576.0) + " MB";
			}
			else if (size >= 1073741824 && size < 1099511627776)
			{
				sSize = String.Format("{0:#,##0.00}", size/1073741824.0) + " GB";
			}
			else if (size >= 1099511627776)
			{
				sSize = String.Format("{0:#,##0.00}", size/1099511627776.0) + " TB";
			}

			return sSize;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// No selection shows the folder totals. One selected item shows its name. Several show
		/// their count and the summed size of the files among them. Files are told from folders by
		/// a non-empty Size text; their Tag is then read as a FileInfo. For example, files of 1024
		/// and 512 bytes plus one folder give "3 objects selected" and "1.50 KB".
		/// </summary>
		private void UpdateStatBarPanels()
		{
			long size = 0;
			ListViewItemEx item = null;
			FileInfo fInf = null;
			int count = 0;

			if (lview.SelectedItems.Count == 1)
			{
				infoPanel.Text = lview.SelectedItems[0].SubItems[0].Text;

				if (lview.SelectedItems[0].SubItems[1].Text != null && lview.SelectedItems[0].SubItems[1].Text != "")
				{
					item = (ListViewItemEx)lview.SelectedItems[0];
					fInf = (FileInfo)item.Tag;
				
					// The size is read again from the FileInfo instead of parsing the shown text,
					// so it is exact.
					sizePanel.Text = ConvertSize(fInf.Length);
				}
				else
				{
					sizePanel.Text = "";
				}
			}
			else if (lview.SelectedItems.Count > 1)
			{
				if (strings == null)
				{
					infoPanel.Text = lview.SelectedItems.Count + " objects selected";
				}
				else
				{
					infoPanel.Text = lview.SelectedItems.Count + " " + strings.Rows[0]["objectsselected"].ToString();
				}

				count = lview.SelectedItems.Count;
				size = 0;
				
				for (int i = 0; i < count; i++)
				{
					if (lview.SelectedItems[i].SubItems[1].Text != null && lview.SelectedItems[i].SubItems[1].Text != "")
					{
						item = (ListViewItemEx)lview.SelectedItems[i];
						fInf = (FileInfo)item.Tag;
						size += fInf.Length;
					}
				}

				sizePanel.Text = ConvertSize(size);
			}
			else if (lview.SelectedItems.Count == 0)
			{
				if (strings == null)
				{
					infoPanel.Text = TotalObjects + " objects";
				}
				else
				{
					infoPanel.Text = TotalObjects + " " + strings.Rows[0]["objects"].ToString();
				}
				sizePanel.Text = ConvertSize(TotalSize);
			}
		}

		/// <summary>
		/// First strips the sort marker from every header, shades the sorted column's cells, and
		/// checks the matching arrange item. Then it flips the order if this column is already
		/// sorted, or otherwise sorts it ascending.
		/// </summary>
		private void SortByColumn(int index)
		{
			foreach (ColumnHeader ch in lview.Columns)
			{
				if (strings == null)
				{
					// The marker is the text added below, " (Asc)" or " (Desc)" or the texts from
					// strings. Removing it from all headers leaves only one marked column.
					ch.Text = ch.Text.Replace(" (Asc)", "");
					ch.Text = ch.Text.Replace(" (Desc)", "");
				}
				else
				{
					ch.Text = ch.Text.Replace(" " + strings.Rows[0]["asc"].ToString(), "");
					ch.Text = ch.Text.Replace(" " + strings.Rows[0]["desc"].ToString(), "");
				}
			}

			foreach (ListViewItem lvi in lview.Items)
			{
				// Per-cell BackColor is shown only when item styles are turned off for the sub
				// items.
				lvi.UseItemStyleForSubItems = false;

				// For example, index 1 shades every Size cell light gray and sets the other three
				// cells to white.
				for (int i = 0, count = lvi.SubItems.Count; i < count; i++)
				{
					if (i == index)
					{
						lvi.SubItems[i].BackColor = Color.LightGray;
					}
					else
					{
						lvi.SubItems[i].BackColor = Color.White;
					}
				}
			}

			switch (index)
			{
				case 0:
					name.Checked = true;
					size.Checked = false;
					type.Checked = false;
					modified.Checked = false;
					break;
				case 1:
					name.Checked = false;
					size.Checked = true;
					type.Checked = false;
					modified.Checked = false;
					break;
				case 2:
					name.Checked = false;
					size.Checked = false;
					type.Checked = true;
					modified.Checked = false;
					break;
				case 3:
					name.Checked = false;
					size.Checked = false;
					type.Checked = false;
					modified.Checked = true;
					break;
			}


			// lvc.isNumber is turned on only when the clicked column is the Size column.
			if (lview.Columns[index] == sizeCol)
			{
				lvc.isNumber = true;
			}
			else
			{
				lvc.isNumber = false;
			}

			// Clicking the same column again flips the order. Clicking Name twice gives "Name
			// (Asc)" and then "Name (Desc)", and a third click goes back to Asc.
			if (index == lvc.SortColumn)
			{
				if (lvc.Order == SortOrder.Ascending)
				{
					lvc.Order = SortOrder.Descending;
					
					if (strings == null)
					{
						lview.Columns[index].Text += " (Desc)";
					}
					else
					{
						lview.Columns[index].Text += " " + strings.Rows[0]["desc"].ToString();
					}
				}
				else
				{
					lvc.Order = SortOrder.Ascending;
	
					if (strings == null)
					{
						lview.Columns[index].Text += " (Asc)";
					}
					else
					{
						lview.Columns[index].Text  += " " + strings.Rows[0]["asc"].ToString();
					}
				}
			}
			else
			{
				lvc.SortColumn = index;
				lvc.Order = SortOrder.Ascending;
				if (strings == null)
				{
					lview.Columns[index].Text += " (Asc)";
				}
				else
				{
					lview.Columns[index].Text += " " + strings.Rows[0]["asc"].ToString();
				}
			}
			lview.Sort();
		}

		#endregion Util Methods

		#region Event Handlers

		#region New Folder

		/// <summary>
		/// Raising reset and setting ignoreCount to 1 keeps the watcher event for the new folder
		/// from starting a reload of its own. The list is instead rebuilt directly below.
		/// </summary>
		private void newFolder_Click(object sender, System.EventArgs e)
		{
			try
			{
				reset = true;
				ignoreCount = 1;

				int count = 2;

				string newFolderPath = "";
			
				if (strings == null)
				{
					newFolderPath = "New Folder";
				}
				else
				{
					newFolderPath = strings.Rows[0]["newfolder"].ToString();
				}
				

				// Numbering starts at 2. If "New Folder" and "New Folder (2)" exist, the loop
				// tries (2), then (3), and creates "New Folder (3)".
				while (System.IO.Directory.Exists(directory.dir.FullName + "\\" + newFolderPath))
				{
					if (strings == null)
					{
						newFolderPath = "New Folder (" + count + ")";
					}
					else
					{
						newFolderPath = strings.Rows[0]["newfolder"] + " (" + count + ")";
					}
					count ++;
				}

				System.IO.Directory.CreateDirectory(directory.dir.FullName + "\\" + newFolderPath);

				// A direct rebuild on this thread, so the new folder is in lview before the search
				// below.
				SetDirectory();

				int clvCount = lview.Items.Count;

				lview.Focus();

				// The new folder is found by its shown name and made the only selection.
				for (int i = 0; i < clvCount; i++)
				{
					if (lview.Items[i].Text == newFolderPath)
					{
						lview.SelectedItems.Clear();
						lview.Items[i].Selected = true;
					}
				}
				// ignoreCount may still be 1 here, which lets it absorb a watcher event that comes
				// in late.
				reset = false;
			}
			catch (Exception ex)
			{
				// On failure no reload is owed, so both guards are cleared before the message is
				// shown.
				reset = false;
				ignoreCount = 0;
				MessageBox.Show(this, "Error encountered during folder creation operation.\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		#endregion New Folder

		#region Keyboard 

		/// <summary>
		/// The arrow keys change the selection on key down, so the status bar is updated on key up,
		/// once the selection has moved.
		/// </summary>
		private void lview_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Up ||
				e.KeyCode == Keys.Down ||
				e.KeyCode == Keys.Left ||
				e.KeyCode == Keys.Right)
			{
				UpdateStatBarPanels();
			}
		}

		/// <summary>
		/// Needs exactly one selected item. The box covers that item's label and is as wide as the
		/// measured name plus 12 pixels, and the whole name is selected, ready to type over.
		/// </summary>
		private void PrepRenamingBox()
		{
			isRenaming = true;
			
			renamingFocus = (ListViewItemEx)lview.SelectedItems[0];

			Rectangle rect = lview.SelectedItems[0].GetBounds(ItemBoundsPortion.Label);

			renamingBox.Location = new Point(rect.X, rect.Y);
			renamingBox.Text = lview.SelectedItems[0].Text;
			renamingBox.SelectAll();
			renamingBox.Multiline = true;
			renamingBox.TextAlign = HorizontalAlignment.Center;
			renamingBox.WordWrap = true;
			int w = Convert.ToInt32(g.MeasureString(renamingFocus.Text, renamingFocus.Font).Width);
			renamingBox.Size = new Size(w + 12, rect.Height);
			renamingBox.Show();
			renamingBox.BorderStyle = BorderStyle.FixedSingle;
			renamingBox.Focus();

			// The handler is removed before it is added, so it stays attached only once no matter
			// how often the box is prepared.
			renamingBox.KeyDown -= new KeyEventHandler(renamingBox_KeyDown);
			renamingBox.KeyDown += new KeyEventHandler(renamingBox_KeyDown);
		}

		private void lview_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				#region KeyCode.F2
				case Keys.F2:
					if (lview.SelectedItems.Count == 1)
					{
						ListViewItemEx item = (ListViewItemEx)lview.SelectedItems[0];

						bool canRename = false;

						// F2 does nothing in a folder listed in DeleteDirsExclusion, or on an item
						// whose own path is in ManipulateItemsExclusion.
						if(DeleteDirsExclusion.Contains(directory.dir.FullName.ToLower()))
						{
							break;
						}

						if (item.isDir)
						{
							if (!ManipulateItemsExclusion.Contains(item.dir.FullName.ToLower()))
							{
								canRename = true;
							}
						}
						else
						{
							if (!ManipulateItemsExclusion.Contains(item.fInf.FullName.ToLower()))
							{
								canRename = true;
							}
						}

						if (canRename)
						{
							PrepRenamingBox();
						}
					}
					break;
				#endregion KeyCode.F2
				#region KeyCode.A
				case Keys.A:
					// Ctrl+A selects every item one at a time.
					if (e.Control)
					{
						int count = lview.Items.Count;

						for (int i = 0; i < count; i++)
						{
							lview.Items[i].Selected = true;
						}
					}
					break;
				#endregion KeyCode.A Control
				#region KeyCode.C
				case Keys.C:
					if (e.Control)
					{
						if (lview.SelectedItems.Count == 0)
						{
							if (strings == null)
							{
								MessageBox.Show(this, "No Items selected to copy.", "Notice", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							}
							else
							{
								MessageBox.Show(this, strings.Rows[0]["listview_notice_1"].ToString(), strings.Rows[0]["notice"].ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							}
						}
						else if (lview.SelectedItems.Count > 0)
						{
							// The copy goes ahead only if CanManipulateFiles allows it. container
							// then holds clones of the selection.
							if (CanManipulateFiles())
							{
								lastAction = ccpAction.Copy;

								container = CopySelectedItems(lview.SelectedItems);
							}
							else
							{
								if (strings == null)
								{
									MessageBox.Show(this, "Not all items you selected support the 'copy' feature so no action has been taken.", "Notice", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
								}
								else
								{
									MessageBox.Show(this, strings.Rows[0]["listview_notice_2"].ToString(), strings.Rows[0]["notice"].ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
								}
							}

						}
					}
					break;
				#endregion KeyCode.C Control
				#region KeyCode.X
				case Keys.X:
					if (e.Control)
					{
						if (lview.SelectedItems.Count == 0)
						{
							if (strings == null)
							{
								MessageBox.Show(this, "No Items selected to cut.", "Notice", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

							}
							else
							{
								MessageBox.Show(this, strings.Rows[0]["listview_notice_3"].ToString(), strings.Rows[0]["notice"].ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							}
						}
						else if (lview.SelectedItems.Count > 0)
						{
							if (CanManipulateFiles())
							{
								lastAction = ccpAction.Cut;

								container = CopySelectedItems(lview.SelectedItems);
							}
							else
							{
								if (strings == null)
								{
									MessageBox.Show(this, "Not all items you selected support the 'cut' feature so no action has been taken.", "Notice", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
								}
								else
								{
									MessageBox.Show(this, strings.Rows[0]["listview_notice_4"].ToString(), strings.Rows[0]["notice"].ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
								}
							}
						}
					}
					break;
				#endregion KeyCode.X Control
				#region KeyCode.V
				case Keys.V:
					// As in the menu, nothing is pasted into a folder in ManipulateItemsExclusion.
					if (e.Control && !ManipulateItemsExclusion.Contains(directory.dir.FullName.ToLower()))
					{
						if (container == null)
						{
							if (strings == null)
							{
								MessageBox.Show(this, "Not items available to paste.", "Notice", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							}
							else
							{
								MessageBox.Show(this, strings.Rows[0]["listview_notice_5"].ToString(), strings.Rows[0]["notice"].ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							}
						}
						else
						{
							if (container.Count == 0)
							{
								if (strings == null)
								{
									MessageBox.Show(this, "Not items available to paste.", "Notice", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
								}
								else
								{
									MessageBox.Show(this, strings.Rows[0]["listview_notice_5"].ToString(), strings.Rows[0]["notice"].ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
								}
							}
							else
							{
								PerformPasteOperation();
							}
						}
					}
					break;
				#endregion KeyCode.V Control
				#region KeyCode.Z
				case Keys.Z:
					if (e.Control)
					{
						// Ctrl+Z runs the same undo as the Undo Paste menu item.
						undo();
					}
					break;
				#endregion KeyCode.Z Control
				#region KeyCode.Escape
				case Keys.Escape:
					// Escape hides the box without renaming.
					if (isRenaming)
					{
						isRenaming = false;
						renamingBox.Hide();
					}
					break;
				#endregion KeyCode.Escape
				#region KeyCode.Delete
				case Keys.Delete:
					if (lview.SelectedItems.Count == 0)
					{
						if (strings == null)
						{
							MessageBox.Show(this, "Not items selected to delete.", "Notice", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						}
						else
						{
							MessageBox.Show(this, strings.Rows[0]["listview_notice_6"].ToString(), strings.Rows[0]["notice"].ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						}
					}
					else
					{
						// The same delete rights as the menu: excluded folders, and files in a
						// folder whose files are excluded, stop the whole delete.
						bool canDelete = true;
						foreach (ListViewItemEx selected in lview.SelectedItems)
						{
							if (selected.isDir ? DeleteDirsExclusion.Contains(selected.dir.FullName.ToLower()) : DeleteFilesExclusion.Contains(directory.dir.FullName.ToLower()))
							{
								canDelete = false;
							}
						}
						if (canDelete)
						{
							PerformDeleteOperation();
						}
					}
					break;
				#endregion KeyCode.Delete
				#region KeyCode.Return
				case Keys.Return:
					if (lview.SelectedItems.Count == 1)
					{
						ListViewItemEx item = (ListViewItemEx)lview.SelectedItems[0];

						// Return on a folder raises OnDirectoryChanged first, so the host hears of
						// the move before the list switches to the subfolder.
						if (item.dState == 1)
						{
							DirectoryInfo dInf = (DirectoryInfo)item.Tag;

							if (OnDirectoryChanged != null)
							{
								ListViewDirectoryChangedEventArgs e2 = new ListViewDirectoryChangedEventArgs(dInf);
								OnDirectoryChanged(this, e2);
							}
							SetDirectory(new DirectoryEx(dInf, null));
						}
						else
						{
							// For a file, base.OnKeyDown raises this control's own KeyDown with
							// the list's key data.
							base.OnKeyDown(e);
						}
					}
					break;
				#endregion KeyCode.Return
				#region default
				default:
					base.OnKeyDown(e);
					break;
				#endregion default
			}
		}

		/// <summary>
		/// Returns false when anything is selected and the shown folder is listed in
		/// ManipulateItemsExclusion. Every pass of the loop tests that same path. With nothing
		/// selected it returns true.
		/// </summary>
		private bool CanManipulateFiles()
		{
			string path = directory.dir.FullName.ToLower();

			bool canManipulate = true;

			ListViewItemEx item;
			int count = lview.SelectedItems.Count;

			for (int i = 0; i < count; i++)
			{
				item = (ListViewItemEx)lview.SelectedItems[i];
				if (ManipulateItemsExclusion.Contains(path))
				{
					canManipulate = false;
				}
			}

			return canManipulate;
		}

		#endregion Keyboard Events

		private void lview_Click(object sender, System.EventArgs e)
		{
			// A click first commits any rename in progress, then refreshes the status bar.
			PerformRenamingOperation();

			UpdateStatBarPanels();			
		}

		/// <summary>
		/// Does nothing unless a rename is in progress. The target is the shown folder plus the box
		/// text. The shell is called only when that path differs from the source; the comparison is
		/// exact, so a change of case alone still renames. The box is hidden either way.
		/// </summary>
		private void PerformRenamingOperation()
		{
			if (isRenaming)
			{
				if (shellops == null)
					shellops = new shell32Ops();

				shellops.Operation = shell32Ops.FileOperations.FO_RENAME;

				ListViewItemEx item = renamingFocus;

				if (item.isDir)
				{
					shellops.SourceFiles = new string[] {item.dir.FullName};
				}
				else
				{
					shellops.SourceFiles = new string[] {item.fInf.FullName};
				}

				shellops.DestFiles = new string[] {directory.dir.FullName + "\\" + renamingBox.Text};

				if (shellops.SourceFiles[0] != shellops.DestFiles[0])
				{
					shellops.OwnerWindow = this.Handle;
					shellops.DoOperation();
				}

				renamingBox.Hide();

				isRenaming = false;
			}
		}

		/// <summary>
		/// Clicking empty space clears the selection, so the folder totals come back.
		/// </summary>
		private void lview_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (lview.SelectedItems.Count == 0)
			{
				if (strings == null)
				{
					infoPanel.Text = TotalObjects + " objects";
				}
				else
				{
					infoPanel.Text = TotalObjects + " " + strings.Rows[0]["objects"];
				}
				sizePanel.Text = ConvertSize(TotalSize);
			}
		}




		private void name_Click(object sender, System.EventArgs e)
		{
			SortByColumn(0);
		}

		#region FileSystemWatcher Handlers

		private void fsw_Changed(object sender, System.IO.FileSystemEventArgs e)
		{
		}

		private void fsw_Created(object sender, System.IO.FileSystemEventArgs e)
		{
				// Events that repeat the name last handled are dropped. Creating "a.txt" and then
				// deleting "b.txt" gives two reloads, but a second event for "a.txt" right after
				// the first gives none.
				if (lastChange != e.Name)
				{
					lastChange = e.Name;
					resetDirectory();
				}
		}

		private void fsw_Deleted(object sender, System.IO.FileSystemEventArgs e)
		{
				if (lastChange != e.Name)
				{
					lastChange = e.Name;
					resetDirectory();
				}
		}

		private void fsw_Renamed(object sender, System.IO.RenamedEventArgs e)
		{
				if (lastChange != e.Name)
				{
					lastChange = e.Name;
					resetDirectory();
				}
		}

		#endregion FileSystemWatcher Handlers

		#region Menu Handlers

		/// <summary>
		/// The menu is rebuilt on each opening. With no selection it offers view, arrange, refresh,
		/// paste, undo and new. With a selection it offers refresh, withdraw, cut, copy, paste,
		/// rename and delete, each enabled from the exclusion tables.
		/// </summary>
		private void menu_Popup(object sender, EventArgs e)
		{
			string path = "";

			menu.MenuItems.Clear();
			if (lview.SelectedItems.Count == 0)
			{
				path = directory.dir.FullName.ToLower();

				menu.MenuItems.Add(view);
				menu.MenuItems.Add(new MenuItem("-"));
				
				menu.MenuItems.Add(arrange);
				menu.MenuItems.Add(refresh);

				menu.MenuItems.Add(new MenuItem("-"));
				menu.MenuItems.Add(paste);
				menu.MenuItems.Add(undoPaste);

				menu.MenuItems.Add(new MenuItem("-"));
				menu.MenuItems.Add(newMenu);
				
				// Paste is enabled only after a cut or copy has filled container. Undo Paste is
				// enabled whenever the folder is not excluded; undo itself checks whether there is
				// anything to undo.
				if (ManipulateItemsExclusion.Contains(path))
				{
					paste.Enabled = false;
					undoPaste.Enabled = false;
				}
				else
				{
					if (lastAction == ccpAction.Cut || lastAction == ccpAction.Copy)
					{
						if (container != null)
						{
							paste.Enabled = true;
						}
						else
						{
							paste.Enabled = false;
						}
					}
					else
					{
						paste.Enabled = false;
					}
					undoPaste.Enabled = true;
				}

				// New is turned off in a folder whose path is in DeleteDirsExclusion.
				if (DeleteDirsExclusion.Contains(path))
				{
					newMenu.Enabled = false;
				}
				else
				{
					newMenu.Enabled = true;
				}
			}
			else
			{
				path = directory.dir.FullName.ToLower();
				ListViewItemEx item = null;
				bool canWithdraw = true;
				bool canDelete = true;
				bool canManipulateItems = true;

				int count = lview.SelectedItems.Count;

				menu.MenuItems.Add(refresh);

				// A single excluded item turns off that action for the whole selection. For
				// example, two files plus one folder listed in DeleteDirsExclusion disable Delete.
				for (int i = 0; i < count; i ++)
				{
					item = (ListViewItemEx)lview.SelectedItems[i];

					if (item.isDir)
					{
						if (DeleteDirsExclusion.Contains(item.dir.FullName.ToLower()))
						{
							canDelete = false;
						}
						if (WithdrawDirsExclusion.Contains(item.dir.FullName.ToLower()))
						{
							canWithdraw = false;
						}
					}
					else
					{
						if (WithdrawFilesExclusion.Contains(path))
						{
							canWithdraw = false;
						}
						if (DeleteFilesExclusion.Contains(path))
						{
							canDelete = false;
						}
					}

					if (ManipulateItemsExclusion.Contains(path))
					{
						canManipulateItems = false;
					}
				}

				menu.MenuItems.Add("-");
				menu.MenuItems.Add(withdrawal);
				if (canWithdraw)
				{
					withdrawal.Enabled = true;
				}
				else
				{
					withdrawal.Enabled = false;
				}
				menu.MenuItems.Add("-");

				menu.MenuItems.Add(cut);
				menu.MenuItems.Add(copy);
				menu.MenuItems.Add(paste);

				if (canManipulateItems)
				{
					cut.Enabled = true;
					copy.Enabled = true;

					// Paste here means pasting into a single selected folder. With count 1, item
					// is that folder.
					if (count == 1 && item.isDir)
					{
						if (lastAction == ccpAction.Cut || lastAction == ccpAction.Copy)
						{
							if (container != null)
							{
								paste.Enabled = true;
							}
							else
							{
								paste.Enabled = false;
							}
						}
						else
						{
							paste.Enabled = false;
						}
					}
					else
					{
						paste.Enabled = false;
					}
				}
				else
				{
					cut.Enabled = false;
					copy.Enabled = false;
					paste.Enabled = false;
				}

				menu.MenuItems.Add("-");
				menu.MenuItems.Add(rename);
				menu.MenuItems.Add(delete);

				// Rename needs both delete and manipulate rights. Delete needs only the first.
				if (canDelete)
				{
					delete.Enabled = true;

					if (canManipulateItems)
					{
						rename.Enabled = true;
					}
					else
					{
						rename.Enabled = false;
					}
				}
				else
				{
					delete.Enabled = false;
					rename.Enabled = false;
				}
			}
		}

		#endregion Menu Handlers

		#region Delete

		private void delete_Click(object sender, System.EventArgs e)
		{
			PerformDeleteOperation();
		}

		/// <summary>
		/// Collects the selected paths from the Tags by dState and deletes them in one shell call.
		/// During the call reset is raised, and ignoreCount swallows all but one of the watcher
		/// events the deletes cause.
		/// </summary>
		private void PerformDeleteOperation()
		{
			try
			{
				string[] dels = null;
			
				string output = "";

				if (lview.SelectedItems.Count > 0)
				{
					int count = lview.SelectedItems.Count;

					ListViewItemEx lvi = null;

					FileInfo fInf = null;
					DirectoryInfo dInf = null;

					dels = new string[count];

					for (int i = 0; i < count; i++)
					{
						lvi = (ListViewItemEx)lview.SelectedItems[i];

						switch (lvi.dState)
						{
							case 0:
								fInf = (FileInfo)lvi.Tag;
								dels[i] = fInf.FullName;
								output += fInf.FullName + "\n";
								break;
							case 1:
								dInf = (DirectoryInfo)lvi.Tag;
								dels[i] = dInf.FullName;
								output += dInf.FullName + "\n";
								break;
						}
					}
				
					if (dels != null && dels.Length > 0)
					{
						#region Delete Files

						shellops.Operation = shell32Ops.FileOperations.FO_DELETE;
						shellops.SourceFiles = dels;

						shellops.OwnerWindow = this.Handle;

						reset = true;
						// For example, deleting 3 items sets ignoreCount to 2. OnDirectoryDeleted
						// gets 2, and after a failure it gets -2.
						ignoreCount = dels.Length - 1;

						if (OnDirectoryDeleted != null)
						{
							ListViewDirectoryDeletedEventArgs e2 = new ListViewDirectoryDeletedEventArgs(ignoreCount);
							OnDirectoryDeleted(this, e2);
						}

						bool deleted = shellops.DoOperation();


						reset = false;

						if (deleted)
						{
						
							// Directory.Exists is false for a file path too, so after a delete of
							// files or folders this forces one reload past ignoreCount whenever
							// the first path is gone.
							if (!System.IO.Directory.Exists(dels[0]))
							{
								resetDirectory(true);
							}
							
						}
						else
						{
							if (OnDirectoryDeleted != null)
							{
								ListViewDirectoryDeletedEventArgs e2 = new ListViewDirectoryDeletedEventArgs(-ignoreCount);
								OnDirectoryDeleted(this, e2);
							}
							MessageBox.Show(this, "Error encountered during delete operation.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
							resetDirectory(true);
						}

						#endregion Delete Files
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, "Error encountered during delete operation.\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// After an exception the reload goes through ignoreCount like a watcher event.
				resetDirectory();
			}
		}
		#endregion Delete

		#region Sorting
		/// <summary>
		/// The Details widths are saved only when leaving Details. Tiles and Icons both use
		/// LargeIcon and differ only in which large list, 48 or 32 pixels, is shown.
		/// </summary>
		public void SetViewType(ViewState type)
		{
			if (state == ViewState.Details)
			{
				nameColWidth = nameCol.Width;
				sizeColWidth = sizeCol.Width;
				typeColWidth = typeCol.Width;
				modifiedColWidth = modifiedCol.Width;
			}

			state = type;

			switch (type)
			{
				case ViewState.Tiles:
					lview.View = View.LargeIcon;
					lview.LargeImageList = exLargeImageList;
					lview.Alignment = ListViewAlignment.Top;
					break;
				case ViewState.Icons:
					lview.View = View.LargeIcon;
					lview.LargeImageList = largeImageList;
					lview.Alignment = ListViewAlignment.Top;
					break;
				case ViewState.List:
					lview.View = View.List;
					lview.Alignment = ListViewAlignment.Left;
					// In List view the name column is stretched to the list's width. Details
					// brings the saved widths back.
					lview.Columns[0].Width = lview.Width;

					break;
				case ViewState.Details:
					lview.View = View.Details;
					
					resetColWidths();
					break;
			}
		}

		private void tiles_Click(object sender, System.EventArgs e)
		{
			SetViewType(ViewState.Tiles);
		}

		private void icons_Click(object sender, System.EventArgs e)
		{
			SetViewType(ViewState.Icons);
		}

		private void list_Click(object sender, System.EventArgs e)
		{
			SetViewType(ViewState.List);
		}

		private void details_Click(object sender, System.EventArgs e)
		{
			SetViewType(ViewState.Details);
		}

		/// <summary>
		/// Depends on the column order set in init.
		/// </summary>
		public void resetColWidths()
		{
			lview.Columns[0].Width = nameColWidth;
			lview.Columns[1].Width = sizeColWidth;
			lview.Columns[2].Width = typeColWidth;
			lview.Columns[3].Width = modifiedColWidth;
		}

		#endregion Sorting
		private void refresh_Click(object sender, System.EventArgs e)
		{
			// Refresh goes through ignoreCount, so while that is above zero a click only counts it
			// down.
			resetDirectory();
		}

		/// <summary>
		/// Keeps the status bar at the bottom 24 pixels with its 60/15/25 split, and gives the list
		/// the rest.
		/// </summary>
		private void DirectoryListView_Resize(object sender, System.EventArgs e)
		{
			statBar.Location = new System.Drawing.Point(0, this.Bottom - 24);
			statBar.Size = new System.Drawing.Size(this.Width, 24);

			infoPanel.Width = (int)(statBar.Width * .6f);
			sizePanel.Width = (int)(statBar.Width * .15f);
			folderPanel.Width = (int)(statBar.Width * .25f);

			lview.Size = new System.Drawing.Size(this.Width, this.Height - 24);
		}

		/// <summary>
		/// A double-click on a folder enters it the same way Return does. A double-click on a file
		/// raises this control's DoubleClick.
		/// </summary>
		private void lview_DoubleClick(object sender, System.EventArgs e)
		{
			if (lview.SelectedItems.Count == 1)
			{
				ListViewItemEx item = (ListViewItemEx)lview.SelectedItems[0];

				if (item.dState == 1)
				{
					DirectoryInfo dInf = (DirectoryInfo)item.Tag;

					if (OnDirectoryChanged != null)
					{
						ListViewDirectoryChangedEventArgs e2 = new ListViewDirectoryChangedEventArgs(dInf);
						OnDirectoryChanged(this, e2);
					}
					SetDirectory(new DirectoryEx(dInf, null));
				}
				else
				{
					base.OnDoubleClick(e);
				}
			}
		}

		private void lview_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// A rename in progress is committed before the sort changes the item order.
			PerformRenamingOperation();

			SortByColumn(e.Column);
		}

		private void size_Click(object sender, System.EventArgs e)
		{
			SortByColumn(1);
		}

		private void type_Click(object sender, System.EventArgs e)
		{
			SortByColumn(2);
		}

		private void modified_Click(object sender, System.EventArgs e)
		{
			SortByColumn(3);
		}

		#region Drag and Drop

		/// <summary>
		/// Refuses the drop in an excluded folder, and refuses any data that is not only a ListView
		/// selection. Otherwise it picks move or copy from the keys held, and clones the dragged
		/// items into container for DragDrop.
		/// </summary>
		private void lview_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (ManipulateItemsExclusion.Contains(directory.dir.FullName.ToLower()))
			{
				e.Effect = System.Windows.Forms.DragDropEffects.None;
			}
			else 
			{
				int count = e.Data.GetFormats().Length;

				for (int i = 0; i < count; i ++)
				{
					// Every format on offer must be the selection collection's type name. Files
					// dragged in from outside carry other formats and are refused.
					if (!e.Data.GetFormats()[i].Equals("System.Windows.Forms.ListView+SelectedListViewItemCollection"))
					{
						e.Effect = System.Windows.Forms.DragDropEffects.None;
						return;
					}
				}

				// KeyState is a bit mask: 1 is the left button, 4 Shift, 8 Ctrl and 32 Alt. So 4+1
				// is Shift with the left button (a move), and 8+1 is Ctrl with the left button (a
				// copy).
				if (e.KeyState == 8+32 && (e.AllowedEffect & System.Windows.Forms.DragDropEffects.Link) == System.Windows.Forms.DragDropEffects.Link) 
				{
					lastAction = ccpAction.Nothing;
					e.Effect = System.Windows.Forms.DragDropEffects.None;
					return;
				}
				else if (e.KeyState == 32+1 && (e.AllowedEffect & System.Windows.Forms.DragDropEffects.Link) == System.Windows.Forms.DragDropEffects.Link)
				{
					lastAction = ccpAction.Nothing;
					e.Effect = System.Windows.Forms.DragDropEffects.None;
				}
				else if (e.KeyState == 4+1 && (e.AllowedEffect & System.Windows.Forms.DragDropEffects.Move) == System.Windows.Forms.DragDropEffects.Move)
				{
					// Perform a move
					lastAction = ccpAction.Cut;
					e.Effect = System.Windows.Forms.DragDropEffects.Move;
				}
				else if (e.KeyState == 8+1 && (e.AllowedEffect & System.Windows.Forms.DragDropEffects.Copy) == System.Windows.Forms.DragDropEffects.Copy)
				{
					// Perform a copy
					lastAction = ccpAction.Copy;
					e.Effect = System.Windows.Forms.DragDropEffects.Copy;
				}
				else if ((e.AllowedEffect & System.Windows.Forms.DragDropEffects.Move) == System.Windows.Forms.DragDropEffects.Move)
				{
					lastAction = ccpAction.Copy;
					e.Effect = System.Windows.Forms.DragDropEffects.Copy;
				}
				else
				{
					lastAction = ccpAction.Nothing;
					e.Effect = System.Windows.Forms.DragDropEffects.None;
					return;
				}

				try
				{
					ListView.SelectedListViewItemCollection items = (ListView.SelectedListViewItemCollection)e.Data.GetData(typeof(ListView.SelectedListViewItemCollection));

					container = CopySelectedItems(items);
				}
				catch 
				{
					container = null;
				}
			}
		}

		private void lview_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			// Drops are accepted only after a drag has started from this list. DragDrop and paste
			// turn AllowDrop off again.
			lview.AllowDrop = true;

			// DoDragDrop waits until the drop ends or is cancelled.
			lview.DoDragDrop(lview.SelectedItems, DragDropEffects.All);
		}

		/// <summary>
		/// Drops onto the folder item under the pointer, converting the screen point to list
		/// coordinates. Empty space does nothing. A file clears the clipboard state. target stays
		/// set afterwards, so undo can reverse the drop.
		/// </summary>
		private void lview_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			try
			{
				Point p = lview.PointToClient(new Point(e.X, e.Y));
				target = (ListViewItemEx)lview.GetItemAt(p.X, p.Y);

				if (target == null)
				{
					return;
				}

				if (container == null)
				{
					return;
				}

				if (!target.isDir)
				{
					lastAction = ccpAction.Nothing;
					target = null;
					container = null;
					return;
				}

				string[] src = new string[container.Count];
				string[] dest = new string[container.Count];

				int count = container.Count;

				string targetRoot = target.dir.FullName;

				ListViewItemEx item = null;

				for (int i = 0; i < count; i++)
				{
					item = (ListViewItemEx)container[i];

					if (!item.isDir)
					{
						src[i] = item.fInf.FullName;
						// Each item keeps its name under the target folder. For example,
						// report.txt dropped on folder docs goes to docs\report.txt inside the
						// shown folder.
						dest[i] = targetRoot + "\\" + item.fInf.Name;
					}
					else
					{
						src[i] = item.dir.FullName;
						dest[i] = targetRoot + "\\" + item.dir.Name;
					}
				}

				if (shellops == null)
				{
					shellops = new shell32Ops();
				}

				switch (lastAction)
				{
					case ccpAction.Cut:
						shellops.Operation = shell32Ops.FileOperations.FO_MOVE;
						break;
					case ccpAction.Copy:
						shellops.Operation = shell32Ops.FileOperations.FO_COPY;
						break;
				}

				shellops.SourceFiles = src;
				shellops.DestFiles = dest;

				shellops.OwnerWindow = this.Handle;
				shellops.DoOperation();

				lview.AllowDrop = false;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns null, not an empty list, when nothing is selected. Callers treat a null
		/// container as "nothing to paste". The items are cloned, so the saved paths stay valid
		/// after the list is rebuilt. The folder of an earlier paste is forgotten, so undo can't
		/// act on it with these items.
		/// </summary>
		private ArrayList CopySelectedItems(ListView.SelectedListViewItemCollection src)
		{
			// Any earlier paste target is cleared, so undo can't pair the old folder with the new
			// items.
			target = null;

			int count = src.Count;
			if (count == 0)
			{
				return null;
			}

			ArrayList dest = new ArrayList();

			ListViewItemEx item = null;

			for (int i = 0; i < count; i++)
			{
				item = (ListViewItemEx)src[i];

				dest.Add(item.Clone());
			}

			return dest;
		}

		private void cut_Click(object sender, System.EventArgs e)
		{
			// The menu item is enabled only when CanManipulateFiles-style rights allow it, so no
			// check is repeated here.
			lastAction = ccpAction.Cut;

			container = CopySelectedItems(lview.SelectedItems);
		}

		private void copy_Click(object sender, System.EventArgs e)
		{
			lastAction = ccpAction.Copy;

			container = CopySelectedItems(lview.SelectedItems);
		}

		private void paste_Click(object sender, System.EventArgs e)
		{
			PerformPasteOperation();
		}

		/// <summary>
		/// With nothing selected the paste goes to the shown folder. With one item selected it goes
		/// to that item, which must be a folder. With two or more selected, target keeps whatever
		/// it held before.
		/// </summary>
		private void PerformPasteOperation()
		{
			string targetRoot = "";
			
			if (lview.SelectedItems.Count == 0)
			{
				target = null;
			}
			else if (lview.SelectedItems.Count == 1)
			{
				target = (ListViewItemEx)lview.SelectedItems[0];
			}

			if (target == null)
			{
				targetRoot = directory.dir.FullName;
			}
			else
			{
				// Pasting onto a file cancels the operation and clears the clipboard.
				if (!target.isDir)
				{
					lastAction = ccpAction.Nothing;
					target = null;
					container = null;
					return;
				}

				targetRoot = target.dir.FullName;
			}

			if (container == null)
			{
				return;
			}
			

			string[] src = new string[container.Count];
			string[] dest = new string[container.Count];

			int count = container.Count;

			ListViewItemEx item = null;

			for (int i = 0; i < count; i++)
			{
				item = (ListViewItemEx)container[i];

				if (!item.isDir)
				{
					src[i] = item.fInf.FullName;
					// Names are kept. For example, b.txt pasted into folder sub becomes sub\b.txt.
					dest[i] = targetRoot + "\\" + item.fInf.Name;
				}
				else
				{
					src[i] = item.dir.FullName;
					dest[i] = targetRoot + "\\" + item.dir.Name;
				}
			}

			if (shellops == null)
			{
				shellops = new shell32Ops();
			}

			// Only a cut or a copy is pasted; otherwise the shell would repeat its last operation.
			switch (lastAction)
			{
				case ccpAction.Cut:
					shellops.Operation = shell32Ops.FileOperations.FO_MOVE;
					break;
				case ccpAction.Copy:
					shellops.Operation = shell32Ops.FileOperations.FO_COPY;
					break;
				default:
					return;
			}

			shellops.SourceFiles = src;
			shellops.DestFiles = dest;

			shellops.OwnerWindow = this.Handle;
			shellops.DoOperation();

			lview.AllowDrop = false;

			// The reload goes through ignoreCount and may be swallowed while it is above zero.
			resetDirectory();
		}

		/// <summary>
		/// Undo works only when target is set, which means after a paste into a selected folder or
		/// after a drop. It deletes the copies from that folder, or moves cut items back to the
		/// paths saved in their clones. The clipboard state is cleared only on success.
		/// </summary>
		private void undo()
		{
			if (lastAction != ccpAction.Nothing && target != null && container != null)
			{
				bool done = false;

				if (lastAction == ccpAction.Copy)
				{
					int count = container.Count;
					ListViewItemEx item = null;

					string[] src = new string[count];

					for (int i = 0; i < count; i++)
					{
						item = (ListViewItemEx)container[i];

						if (item.isDir)
						{
							src[i] = target.dir.FullName + "\\" + item.dir.Name;
						}
						else
						{
							src[i] = target.dir.FullName + "\\" + item.fInf.Name;
						}
					}

					shellops.Operation = shell32Ops.FileOperations.FO_DELETE;
					shellops.SourceFiles = src;
					shellops.OwnerWindow = this.Handle;
					done = shellops.DoOperation();
				}
				else if (lastAction == ccpAction.Cut)
				{
					int count = container.Count;
					ListViewItemEx item = null;
					string[] src = new string[count];
					string[] dest = new string[count];

					for (int i = 0; i < count; i++)
					{
						item = (ListViewItemEx)container[i];

						if (item.isDir)
						{
							src[i] = target.dir.FullName + "\\" + item.dir.Name;
							dest[i] = item.dir.FullName;
						}
						else
						{
							// For a cut of a.txt into sub, this moves sub\a.txt back to a.txt's
							// original full path.
							src[i] = target.dir.FullName + "\\" + item.fInf.Name;
							dest[i] = item.fInf.FullName;
						}
					}

					shellops.Operation = shell32Ops.FileOperations.FO_MOVE;
					shellops.SourceFiles = src;
					shellops.DestFiles = dest;
					shellops.OwnerWindow = this.Handle;

					done = shellops.DoOperation();
				}

				if (done)
				{
					lastAction = ccpAction.Nothing;
					target = null;
					container = null;
				}

				// The list is reloaded whether or not the shell call succeeded.
				resetDirectory();
			}
		}

		private void undoPaste_Click(object sender, System.EventArgs e)
		{
			undo();
		}

		#endregion Drag and Drop

		/// <summary>
		/// While renaming, focus is in the box, so Return and Escape have to be handled here rather
		/// than in lview_KeyDown.
		/// </summary>
		private void renamingBox_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Return:
					PerformRenamingOperation();
					break;
				case Keys.Escape:
					if (isRenaming)
					{
						isRenaming = false;
						renamingBox.Hide();
					}
					break;
			}
		}

		#endregion Event Handlers

		private void lview_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Pressing the mouse anywhere in the list commits a rename in progress.
			PerformRenamingOperation();
		}

		private void rename_Click(object sender, System.EventArgs e)
		{
			// The menu enables this only when exactly the rights checked in menu_Popup allow it.
			PrepRenamingBox();
		}

		/// <summary>
		/// Its signature matches SetDirectory(DirectoryEx), which delSetDir wraps.
		/// </summary>
		public delegate void DelegateSetDirectory(DirectoryEx node);

	}
}
