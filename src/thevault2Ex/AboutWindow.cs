/*
 * Fills a host panel with the about screen. The background bitmap is loaded from resources when
 * the object is built, and prep puts the localized about title on the owner form and shows the
 * bitmap.
 */
using System.Drawing;
using System.Windows.Forms;
using wppForms;

namespace thevault2Ex {
	public class AboutWindow:wppForm {
		private Bitmap bmp;
		private Form owner;
		public AboutWindow( Panel sv, System.Data.DataSet data, Form Owner ):base ( sv, data ) {
			owner=Owner;
			bmp=(Bitmap)thevault2.cApp.rm.GetObject("welvevel");
		}
		public AboutWindow( Panel sv, System.Data.DataSet data):base ( sv, data ) {
			bmp=(Bitmap)thevault2.cApp.rm.GetObject("welvevel");
		}
		public override void cleanUp() {

		}
		public override void prep() {
			// The constructor without an owner leaves owner null, so the title goes on the main
			// application instead.
			if (owner == null ) {
				thevault2.cApp.Text=data.Tables[0].Rows[0]["ID_aboutTV"].ToString();
			} else {
				owner.Text=data.Tables[0].Rows[0]["ID_aboutTV"].ToString();
			}
			try {
				sView.BackgroundImage=bmp;
			}catch {

			}
		}
		public override void layout() {

		}
		public override void resetPositions() {

		}
		public override void setFocus() {

		}

	}
}
