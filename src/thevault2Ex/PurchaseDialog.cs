/*
 * Shows a fixed-size license prompt that first warns how many deposits remain in
 * thevault2.cApp.uses, then offers purchase, ignore and key-entry controls. A saved key is written
 * under a current-user registry path, after which cApp rechecks the trial and its Text is set
 * before the dialog closes.
 */
namespace thevault2Ex
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.ComponentModel;
	using Microsoft.Win32;
	
	
	public class PurchaseDialog : System.Windows.Forms.Form
	{
		System.Windows.Forms.Panel panel;

		TextBox code;
		Button saveKey;
		Button purchase;
		PictureBox pic;
		Button ignore;

		public PurchaseDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The warning boxes appear while the form is still being built, before any control exists,
		/// because this runs from the constructor.
		/// </summary>
		public void InitializeComponent()
		{
			this.Size = new Size(300,330);
			this.MinimumSize = new Size(300,330);
			this.MaximumSize = new Size(300,330);
			this.Icon = (Icon)thevault2.cApp.rm.GetObject( "icon" );
			this.Text = "License Prompt";
			if ( thevault2.cApp.uses > 0 )
			{
				if ( thevault2.cApp.uses == 1 )
				{
					MessageBox.Show( this,"You have only ("+thevault2.cApp.uses+") deposits left !!","Notice",MessageBoxButtons.OK,MessageBoxIcon.Exclamation );
				}
				else
				{
					MessageBox.Show( this,"You have only ("+thevault2.cApp.uses+") deposits left !!","Notice",MessageBoxButtons.OK,MessageBoxIcon.Exclamation );
				}
			}
			else
			{
				MessageBox.Show( this,"You have NO deposits left !!","Notice",MessageBoxButtons.OK,MessageBoxIcon.Exclamation );
			}
			this.StartPosition = FormStartPosition.CenterScreen;
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;

			pic = new PictureBox();
			pic.Size = new Size(288,149);
			pic.Location = new Point(0,0);
			pic.Image = (Image)thevault2.cApp.rm.GetObject("welvevel");
			pic.Enabled = false;

			panel = new Panel();
			panel.BorderStyle = BorderStyle.Fixed3D;
			panel.Location = new Point(1,5);
			panel.Size = new Size( this.ClientRectangle.Width, this.ClientRectangle.Height );
			

			panel.AutoScroll = true;
			panel.BackColor = Color.White;
			panel.Refresh();
			this.Controls.Add(panel);

			panel.Controls.Add( pic );
			pic.Show();

			code = new TextBox();
			code.Size = new Size(200,54);
			code.Location = new Point( (panel.Width-code.Width)/2,195);
			code.Multiline = true;
			panel.Controls.Add( code );
			code.Text = "PASTE KEY CODE HERE.";
			
			code.BackColor = BackColor;
			code.Show();

			purchase = new Button();
			purchase.Text = "Purchase";
			purchase.Size = new Size(80,25);
			purchase.Location = new Point( (panel.Width-170)/2,160);
			purchase.Click += new EventHandler(purchase_Click);
			panel.Controls.Add( purchase );
			purchase.BackColor = BackColor;
			purchase.Show();

			ignore = new Button();
			ignore.Text = "Ignore";
			ignore.Size = new Size(80,25);
			ignore.Location = new Point( ((panel.Width-170)/2)+90,160);
			ignore.Click += new EventHandler(ignore_Click);
			panel.Controls.Add( ignore );
			ignore.BackColor = BackColor;
			ignore.Show();
			
			saveKey = new Button();
			saveKey.Text = "Save Key";
			saveKey.Size = new Size(80,25);
			saveKey.Location = new Point( (panel.Width - purchase.Width)/2,265);
			saveKey.Click += new EventHandler(saveKey_Click);
			panel.Controls.Add( saveKey );
			saveKey.BackColor = BackColor;
			saveKey.Show();
			panel.Show();

			
		}

		private void ignore_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void saveKey_Click(object sender, EventArgs e)
		{
			try
			{
				if ( code != null )
				{

					// Rejects blank input and the untouched placeholder, while placeholder text
					// left beside a pasted key is removed instead.
					if ( code.Text.Trim() != "PASTE KEY CODE HERE." && code.Text.Trim() != "" ) 
					{
						code.Text = code.Text.Replace("PASTE KEY CODE HERE.","");
						RegistryKey regKey = null;

						// A missing subkey yields null, so SetValue throws and the catch shows the
						// save error.
						regKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\WELVEVEL\\"+thevault2.cApp.regkeyName,true);
						regKey.SetValue("SKEY",code.Text);

						thevault2.cApp.CheckTrialTrim();
						thevault2.cApp.Text = "The Vault2 PE";

						this.Close();
					}
					else
					{
						MessageBox.Show(this,"The license key is empty.","Error",MessageBoxButtons.OK,MessageBoxIcon.Error );
					}
				}
			}
			catch
			{
				MessageBox.Show(this,"Could not save the license key.\nPlease make a backup of your key and email support@vault-vendor.example with a description of your problem.","Error",MessageBoxButtons.OK,MessageBoxIcon.Error );
			}
		}

		private void purchase_Click(object sender, EventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start("iexplore.exe","http://www.vault-vendor.example/thevault.html");
			}
			catch
			{
				MessageBox.Show(this,"Could not open internet explorer.\nPlease goto www.vault-vendor.example to purchase a license for ZipBot.","Error",MessageBoxButtons.OK,MessageBoxIcon.Error );
			}
		}
	}

}
