/*
 * Dialog that moves the vault's home directory to a folder the user picks. The Move button starts
 * moveTheVault on a worker thread. That thread checks write access, builds a domain and user
 * subpath, refuses targets that collide with or sit inside the current home directory, and then
 * hands the copy to an xDirectory. Copy events update the label through delSetMessage, and a
 * successful copy records the new location in the registry. UI work from the worker goes through
 * Invoke.
 */
using System;
using System.Data;
using System.Drawing;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;

namespace thevault2Ex {

	public class MoveVaultDialog:System.Windows.Forms.Form {

		/// <summary>
		/// These delegate types let the worker thread run the matching methods on the UI thread
		/// through Invoke.
		/// </summary>
		public delegate void DelegateSetMessage(string s);
		public delegate bool DelegateFileTest();
		public delegate bool DelegateFolderTest();

		public DelegateFolderTest delFolderTest;
		public DelegateFileTest delFileTest;

		private System.Windows.Forms.Panel panel;
		private System.Windows.Forms.FolderBrowserDialog fbd;
		private System.Windows.Forms.TextBox vaultDir;
		private System.Windows.Forms.Button find;
		private System.Windows.Forms.Button move;
		public System.Windows.Forms.Label message;
		private System.Data.DataSet data;

		public DelegateSetMessage delSetMessage;

		/// <summary>
		/// Static handle to the latest instance, set in the constructor; the copy event handlers
		/// reach the label through it.
		/// </summary>
		public static MoveVaultDialog cApp;
		public ArrayList copyErrorList;
		public bool copyError;
		public bool copyComplete;
		public bool copyCancelled;
		public string newDestDir;
		public ProgressBar prog;
		public string dest;
		public xDirectory xd;
		public MoveVaultDialog( DataSet Data  ) {
			cApp=this;
			data=Data;
			InitializeComponent();
		}
		public void setMessageText( string s) {
			message.Text=s;
			message.Location=new Point(12,10);
		}
		/// <summary>
		/// Write probe: deletes any leftover test file in dest, then creates an empty one and
		/// closes it. Any exception yields false, and the new file is left in place.
		/// </summary>
		public bool FileTest() {
			try {
				string testFile=Path.Combine( dest,"thevaulttestfile");
				if ( File.Exists(testFile)) {
					File.Delete(testFile);
				}
				File.Create(testFile).Close();
				return (true);
			} catch {
				return (false);
			}
		}
		/// <summary>
		/// Same probe for directories: a leftover test folder is first removed recursively, and the
		/// new one is left behind.
		/// </summary>
		public bool FolderTest() {
			try {
				string testFile=Path.Combine( dest,"thevaulttestfiledir");
				if ( Directory.Exists(testFile)) {
					Directory.Delete(testFile,true);
				}
				Directory.CreateDirectory(testFile);
				return (true);
			} catch {
				return (false);
			}
		}
		public void InitializeComponent() {
			delFileTest=new DelegateFileTest(this.FileTest);
			delFolderTest=new DelegateFolderTest(this.FolderTest);
			Size=new System.Drawing.Size(300,180);
			MinimumSize=new System.Drawing.Size(300,180);
			MaximumSize=new System.Drawing.Size(300,180);
			Icon=(Icon)thevault2.cApp.rm.GetObject("icon");
			FormBorderStyle=System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			Text=data.Tables[0].Rows[0]["ID_settings"].ToString();
			delSetMessage=new DelegateSetMessage(setMessageText);
			panel=new Panel();
			panel.Size=new Size(this.ClientRectangle.Width,this.ClientRectangle.Height);
			panel.Location=new Point( 1,2);
			panel.BorderStyle=BorderStyle.Fixed3D;
			panel.AutoScroll=true;
			panel.BackgroundImage=null;
			panel.BackColor=System.Drawing.Color.White;
			panel.Refresh();
			Controls.Add(panel);
			panel.Show();
			message=new Label();
			message.Font=new Font("Arial",8,FontStyle.Bold);
			message.ForeColor=Color.Red;
			message.Location=new Point(10,20);
			message.AutoSize=true;
			panel.Controls.Add(message);

			Label dir=new Label();
			dir.Font=thevault2.cApp.ft;
			dir.Text=data.Tables[0].Rows[0]["ID_vaultdirectory"].ToString();
			dir.Location=new Point(10,52);
			dir.AutoSize=true;
			panel.Controls.Add(dir);

			vaultDir=new TextBox();
			vaultDir.Size=new Size(119,20);
			vaultDir.Location=new Point( 106, 50);
			panel.Controls.Add(vaultDir);

			find=new Button();
			find.Text=data.Tables[0].Rows[0]["ID_find"].ToString();
			find.Size=new Size(45,20);
			find.Location=new Point(230,50);
			panel.Controls.Add(find);
			find.BackColor=this.BackColor;
			find.Click+=new System.EventHandler(this.find_Click);

			move=new Button();
			move.Text=data.Tables[0].Rows[0]["ID_move"].ToString();
			move.Size=new Size(45,20);
			move.BackColor=this.BackColor;
			move.Location=new Point( (panel.Width-move.Width)/2,75);
			panel.Controls.Add(move);
			move.Click+=new System.EventHandler(this.move_Click);

			fbd=new FolderBrowserDialog();
		}
		public void setMessageTextMoving() {
			// Marshals the localized moving text onto the UI thread, so it can be called from any
			// thread.
			cApp.Invoke(cApp.delSetMessage,data.Tables[0].Rows[0]["mvd_moving"]);
		}
		private void find_Click(object sender, System.EventArgs e) {
			//set the directory name
			DialogResult result=fbd.ShowDialog();
			if ( result == DialogResult.OK ) {
				vaultDir.Text=fbd.SelectedPath;
			}
		}
		private void move_Click(object sender, System.EventArgs e) {
			// An empty or nonexistent path shows the localized error centred on the panel instead
			// of starting a move.
			if (vaultDir.Text != "" && Directory.Exists(vaultDir.Text) ) {
				dest=vaultDir.Text;
				// The move runs on a worker thread, so it reaches the dialog and its message boxes only
				// through Invoke.
				ThreadStart ts=new ThreadStart(moveTheVault);
				Thread t=new Thread(ts);
				t.Start();
			} else {
				message.Text=data.Tables[0].Rows[0]["ID_settingserror"].ToString();
				message.Location=new Point( (panel.Width-message.Width)/2,10);
			}
		}
		/// <summary>
		/// Runs on the worker thread. Each validation failure restores the arrow cursor, notifies
		/// the main application through delMoveVaultComp and closes the dialog on the UI thread.
		/// </summary>
		public void moveTheVault() {
			bool fileTest=false;
			bool folderTest=false;
			xd=null;
			try {
				copyErrorList=new ArrayList();
				copyError=false;
				copyComplete=false;
				copyCancelled=false;
				// Both probes read dest, so it must be set before this thread starts; they run on
				// the UI thread and return their bool through Invoke.
				fileTest=(bool)this.Invoke(this.delFileTest);
				folderTest=(bool)this.Invoke(this.delFolderTest);
				if (!folderTest || !fileTest ) {
					this.Invoke(new MethodInvoker(delegate {
					MessageBox.Show(this,"You do not have the necessary permissions to move files to the chosen directory.\n"+
									  " There may be a lock on one of the test files. Please restart 'The Vault' before proceeding.",
									  thevault2.cApp.strings.Rows[0]["error"].ToString(),MessageBoxButtons.OK,MessageBoxIcon.Error);
					this.Cursor=Cursors.Arrow;
					this.Invoke(thevault2.cApp.delMoveVaultComp);
					this.Close();
					}));
					return;
				}
				this.Invoke(new MethodInvoker(delegate { this.Cursor=Cursors.WaitCursor; }));
				this.Invoke(thevault2.cApp.delMoveVaultPrep);
				// For example, choosing D:\Backup with the domain CORP gives D:\Backup\CORP\; the
				// user name is added only after this domain folder is prepared.
				dest=dest+@"\"+Environment.UserDomainName+@"\";
				//make sure this isn't our home dir.... before its domain folder can be overwritten
				if ( Directory.GetParent(thevault2.cApp.homeDir).FullName.ToLower() == Directory.GetParent(dest).FullName.ToLower() ) {
					this.Invoke(new MethodInvoker(delegate {
					MessageBox.Show(this,thevault2.cApp.strings.Rows[0]["mvd_4"].ToString(),
									thevault2.cApp.strings.Rows[0]["error"].ToString(),MessageBoxButtons.OK,MessageBoxIcon.Error);
					this.Cursor=Cursors.Arrow;
					this.Invoke(thevault2.cApp.delMoveVaultComp);
					this.Close();
					}));
					return;
				}
				try {
					if ( !Directory.Exists(dest) ) {
						Directory.CreateDirectory(dest);
					} else {
						// The prompt runs on the UI thread and its answer comes back through
						// Invoke. Yes deletes the existing domain folder recursively and recreates
						// it empty.
						DialogResult dr=(DialogResult)this.Invoke(new Func<DialogResult>(delegate {
						return MessageBox.Show(this,"A directory matching a reserved name used by 'The Vault 2' already exists."+
									"\nOverwrite the existing directory?",thevault2.cApp.strings.Rows[0]["error"].ToString(),
									MessageBoxButtons.YesNo,MessageBoxIcon.Warning );
						}));
						if (dr == DialogResult.No) {
							this.Invoke(new MethodInvoker(delegate {
							this.Cursor=Cursors.Arrow;
							this.Invoke(thevault2.cApp.delMoveVaultComp);
							this.Close();
							}));
							return;
						} else {
							Directory.Delete(dest,true);
							Directory.CreateDirectory(dest);
						}
					}
				} catch {
					// Any failure while creating or clearing the domain folder ends the move with
					// the mvd_1 message.
					this.Invoke(new MethodInvoker(delegate {
					MessageBox.Show(this,thevault2.cApp.strings.Rows[0]["mvd_1"].ToString(),
									thevault2.cApp.strings.Rows[0]["error"].ToString(),MessageBoxButtons.OK,MessageBoxIcon.Error);
					this.Cursor=Cursors.Arrow;
					this.Invoke(thevault2.cApp.delMoveVaultComp);
					this.Close();
					}));
					return;
				}
				//add user name
				dest=dest+Environment.UserName+@"\";
				//make sure this new home dir is NOT a subdirectory of the current home dir.
				if ( dest.ToLower().IndexOf(thevault2.cApp.homeDir.ToLower()) != -1 ) {
					this.Invoke(new MethodInvoker(delegate {
					MessageBox.Show(this,thevault2.cApp.strings.Rows[0]["mvd_5"].ToString(),
									thevault2.cApp.strings.Rows[0]["error"].ToString(),MessageBoxButtons.OK,MessageBoxIcon.Error);
					this.Cursor=Cursors.Arrow;
					this.Invoke(thevault2.cApp.delMoveVaultComp);
					this.Close();
					}));
					return;
				}
				xd=new xDirectory();
				xd.CopyComplete+=new CopyCompleteEventHandler(this.xd_CopyComplete);
				xd.CopyError+=new CopyErrorEventHandler(this.xd_CopyError);
				xd.IndexComplete+=new IndexCompleteEventHandler(this.xd_IndexComplete);
				xd.ItemCopied+=new ItemCopiedEventHandler(this.xd_ItemCopied);
				xd.ItemIndexed +=new ItemIndexedEventHandler(this.xd_ItemIndexed);
				newDestDir=dest;//set this, so we can find our new location.
				// Copies the whole current home directory into dest; the handlers attached above
				// receive its events.
				xd.StartCopy(thevault2.cApp.homeDir,dest,null,@"",false);
			} catch(Exception e) {
				// Unexpected errors are shown straight from this thread without Invoke, and the
				// cursor and dialog are left as they are.
				MessageBox.Show(e.Message+"\n"+e.StackTrace);
			}
		}
		/// <summary>
		/// Final step of a move. If the copy was not cancelled, it stores the new vault path in the
		/// registry and tells the user the old directory remains. Errors collected during the copy
		/// are logged afterwards, cancelled or not, unless the registry step failed.
		/// </summary>
		private void xd_CopyComplete(Object sender, CopyCompleteEventArgs e) {
			copyCancelled=e.Cancelled;
			if (!copyCancelled ) {
				//save our current homedir....
				string oldHomeDir=thevault2.cApp.homeDir;
				try {
					//save the new veault directory in the registry
					if ( Directory.Exists(newDestDir) ) {
						// The registry is written only if the new folder exists. The stored value
						// is newDestDir plus thevault2\, for example
						// D:\Backup\CORP\jdoe\thevault2\.
						RegistryKey rk=Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\WELVEVEL\\"+
																			thevault2.cApp.regkeyName,true);
						rk.SetValue("vaultDir",newDestDir+"thevault2\\" );
						rk.Close();
					}
					//move back to the arrow cursor...
					this.Invoke(thevault2.cApp.delMoveVaultComp);
					this.Invoke(new MethodInvoker(delegate {
					this.Cursor=Cursors.Arrow;
					MessageBox.Show(this,thevault2.cApp.strings.Rows[0]["mvd_moved"].ToString()+
									"\nYou must close 'The Vault' to delete the original repository directory located here...\n"+
									oldHomeDir,thevault2.cApp.strings.Rows[0]["notice"].ToString(),MessageBoxButtons.OK,MessageBoxIcon.Information);
					}));
				} catch {
					// A registry or notification failure closes the dialog without calling
					// delMoveVaultComp and skips the error log.
					this.Invoke(new MethodInvoker(delegate {
					MessageBox.Show(this,thevault2.cApp.strings.Rows[0]["mvd_2"].ToString(),
									thevault2.cApp.strings.Rows[0]["error"].ToString(),MessageBoxButtons.OK,MessageBoxIcon.Error);
					this.Cursor=Cursors.Arrow;
					this.Close();
					}));
					return;
				}
			}
			if (copyErrorList.Count > 0) {
				// Writes one source path per line into the new destination, and the writer is
				// closed on both success and failure.
				StreamWriter sw=new StreamWriter(newDestDir+@"\error.log");
				try {
					for (int i=0; i<copyErrorList.Count; i++) {
						sw.WriteLine(((CopyErrorEventArgs)copyErrorList[i]).Source);
					}
					sw.Close();
				} catch {
					sw.Close();
				}
				cApp.Invoke(cApp.delSetMessage,"Copy completed with errors.");
				this.Invoke(new MethodInvoker(delegate {
				MessageBox.Show(this,"There were "+copyErrorList.Count+
						" errors.\nYou can find a list of errors in the following file...\n\n"+newDestDir+@"\error.log",
						thevault2.cApp.strings.Rows[0]["error"].ToString(),MessageBoxButtons.OK,MessageBoxIcon.Error);
				}));
			} else {
				cApp.Invoke(cApp.delSetMessage,"Copy complete.");
			}
			copyComplete=true;
		}
		/// <summary>
		/// Only collects failures; xd_CopyComplete reports them together.
		/// </summary>
		private void xd_CopyError(Object sender, CopyErrorEventArgs e) {
			copyError=true;
			copyErrorList.Add(e);
		}
		private void xd_IndexComplete(Object sender, IndexCompleteEventArgs e) {

		}
		private void xd_ItemCopied(Object sender, ItemCopiedEventArgs e) {
			// Folders produce no message; only files update the label.
			if (e.IsFolder==true) {
				;
			} else {
				// Long names are cut for the label. A 40-character name shows its first 27
				// characters plus three dots, 30 characters in all.
				if (Path.GetFileName(e.Source).Length > 30 ) {
					cApp.Invoke(cApp.delSetMessage,"Copying: "+Path.GetFileName(e.Source).Substring(0,27)+"...");
				} else {
					cApp.Invoke(cApp.delSetMessage,"Copying: "+Path.GetFileName(e.Source));
				}
			}
		}
		private void xd_ItemIndexed(Object sender, ItemIndexedEventArgs e) {

		}


	}
}
