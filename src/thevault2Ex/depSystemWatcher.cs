using System.Threading;
using System.IO;
namespace thevault2Ex {
	/// <summary>
	/// Polls rootDir on its own thread; every change to the main form goes through Invoke.
	/// </summary>
	public class depSystemWatcher {
		thevault2 vMain;
		public bool running=true;
		string rootDir="";
		public depSystemWatcher( thevault2 Vmain, string RootDir ) {
			vMain=Vmain;
			rootDir=RootDir;
		}
		public void Run() {
			// Stops only once running is false, after at most one more sleep and pass.
			while (running) {
				Thread.Sleep(5000);//only look for changes every five seconds.
				processFiles();//go
			}
		}
		public void processFiles() {
			string [] s=Directory.GetFiles(rootDir);
			if ( s!=null && s.Length > 0 ) {
				for ( int i=0; i<s.Length; i++) {
					// In trial mode files are added only while uses remain.
					if ( thevault2.cApp.trial==false || (thevault2.cApp.trial==true && thevault2.cApp.uses>0) ) {//trial restriction
						vMain.Invoke(vMain.delAddToDepLView,new FileInfo(s[i]));//add file to main depanneur list view.
					}
				}
			}
			Thread.Sleep(500);//wait to make sure the headers are all set correctly, before resuming.
			vMain.Invoke(vMain.delHandleDep);//turn XML file consuming back on...
			//this version doesn't erase the depanneur directory.
			//This allows us to go through more than one batch of files, each
			//time we use the depanneur.
		}
	}
}
