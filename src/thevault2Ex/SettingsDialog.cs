/*
 * Shows a fixed-size settings window whose caption, label and button text come from the first row
 * of the given DataSet. A drop-down lists three AES strengths, preselected from
 * cApp.currentEncryption. Clicking OK writes the chosen strength back to cApp, sets encryptUpdate
 * to say whether it changed, and closes.
 */
namespace thevault2Ex
{
	using System;
	using System.Data;
	using System.Drawing;
	using System.Windows.Forms;
	using EncryptionUtils;
	using VelsaVan;


	public class SettingsDialog : System.Windows.Forms.Form
	{
		System.Windows.Forms.Panel panel;

		ComboBox eType;
		Button ok;

		DataSet data;

		/// <summary>
		/// Data needs table 0, row 0, with ID_settings, encryptiontype and ID_ok columns for the
		/// caption, label and button text.
		/// </summary>
		public SettingsDialog(DataSet Data)
		{
			// Data must be stored before InitializeComponent runs, since it reads the captions
			// from it.
			data = Data;
			InitializeComponent();
		}

		public void InitializeComponent()
		{
			this.Size = new Size(300,180);
			this.MinimumSize = new Size(300,180);
			this.MaximumSize = new Size(300,180);
			this.Icon = (Icon)thevault2.cApp.rm.GetObject( "icon" );
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.Text = data.Tables[0].Rows[0]["ID_settings"].ToString();
			panel = new Panel();
			panel.Size = new Size(this.ClientRectangle.Width,this.ClientRectangle.Height);
			panel.Location = new Point(1,2);
			panel.BorderStyle = BorderStyle.Fixed3D;
			panel.AutoScroll = true;
			panel.BackgroundImage = null;
			panel.BackColor = Color.White;
			panel.Refresh();
			this.Controls.Add(panel);

			panel.Show();

			Label lb = new Label();
			lb.Font = thevault2.cApp.ft;
			lb.Text = data.Tables[0].Rows[0]["encryptiontype"].ToString();
			lb.Location = new Point(30,52);
			lb.AutoSize = true;
			panel.Controls.Add(lb);

			eType = new ComboBox();
			eType.AllowDrop = false;
			eType.DropDownStyle = ComboBoxStyle.DropDownList;
			eType.Items.Add( "AES 64 Bit" );
			eType.Items.Add( "AES 128 Bit" );
			eType.Items.Add( "AES 256 Bit" );
			switch ( thevault2.cApp.currentEncryption )
			{
				case EncryptionType.Aes64:
					eType.SelectedIndex = 0;
					break;
				case EncryptionType.Aes128:
					eType.SelectedIndex = 1;
					break;
				case EncryptionType.Aes256:
					eType.SelectedIndex = 2;
					break;
			}
			eType.Location = new Point(30+lb.Width+5,50);
			
			panel.Controls.Add( eType );

			ok = new Button();
			ok.Text = data.Tables[0].Rows[0]["ID_ok"].ToString();
			ok.Size = new Size(45,20);
			ok.BackColor = this.BackColor;
			ok.Location = new Point((panel.Width-ok.Width)/2,80);
			panel.Controls.Add(ok);
			ok.Click += new EventHandler(ok_Click);
		}

		private void ok_Click(object sender, EventArgs e)
		{
			// Indexes 0 to 2 follow the order of the combo items. encryptUpdate becomes true only
			// when the chosen strength differs from the current one.
			switch ( eType.SelectedIndex )
			{
				case 0:
					if ( thevault2.cApp.currentEncryption != EncryptionType.Aes64 )
					{
						thevault2.cApp.encryptUpdate = true;
						thevault2.cApp.currentEncryption = EncryptionType.Aes64;
					}
					else
						thevault2.cApp.encryptUpdate = false;
					break;
				case 1:
					if ( thevault2.cApp.currentEncryption != EncryptionType.Aes128 )
					{
						thevault2.cApp.encryptUpdate = true;
						thevault2.cApp.currentEncryption = EncryptionType.Aes128;
					}
					else
						thevault2.cApp.encryptUpdate = false;
					break;
				case 2:
					if ( thevault2.cApp.currentEncryption != EncryptionType.Aes256 )
					{
						thevault2.cApp.encryptUpdate = true;
						thevault2.cApp.currentEncryption = EncryptionType.Aes256;
					}
					else
					{
						thevault2.cApp.encryptUpdate = false;
					}
					break;
			}
			// If no item is selected (index -1), no case matches, so cApp stays unchanged and the
			// dialog still closes.
			this.Close();
		}
	}
}
