using System.Data;
using System.Windows.Forms;

namespace wppForms {
	/// <summary>
	/// A view drawn into a host panel with the program's strings; the host calls cleanUp, prep
	/// and layout in turn, then Focus.
	/// </summary>
	public abstract class wppForm {
		protected Control sView;
		protected DataSet data;
		public wppForm( Panel sv, DataSet Data ) {
			sView=sv;
			data=Data;
		}
		public abstract void cleanUp();
		public abstract void prep();
		public abstract void layout();
		public abstract void resetPositions();
		public abstract void setFocus();
		public void Focus() {
			sView.Focus();
			setFocus();
		}
	}
}
