/*
 * Fixed-size tool window that puts an AboutWindow inside a bordered panel and runs its cleanUp,
 * prep and layout steps once.
 */
using System.Drawing;
using System.Windows.Forms;
using wppForms;

namespace thevault2Ex {
	public class AboutDialog:System.Windows.Forms.Form {
		private System.Windows.Forms.Panel panel;
		private AboutWindow aboutWin;
		public AboutDialog() {
			InitializeComponent();
		}
		public void InitializeComponent() {
			Size=new System.Drawing.Size(300,180);
			MinimumSize=new System.Drawing.Size(300,180);
			MaximumSize=new System.Drawing.Size(300,180);
			Icon=(Icon)thevault2.cApp.rm.GetObject("icon");
			FormBorderStyle=System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			panel=new Panel();
			panel.BorderStyle=BorderStyle.Fixed3D;
			panel.Location=new Point( 1,2);
			panel.Size=new Size(this.ClientRectangle.Width,this.ClientRectangle.Height);
			panel.AutoScroll=true;
			panel.BackgroundImage=null;
			panel.BackColor=this.BackColor;
			panel.Refresh();
			Controls.Add(panel);
			panel.Show();
			aboutWin=new AboutWindow( panel, thevault2.cApp.data, this );
			aboutWin.cleanUp();
			aboutWin.prep();
			aboutWin.layout();
			aboutWin.Focus();
		}
	}
}
