/*
 * Runs the main window of a file vault that deposits files by compressing and encoding them into a
 * folder tree under the vault root, and withdraws them by decoding and decompressing them to a
 * desktop folder. The constructor creates the base directories, loads the profile data store and
 * the UI strings, and settles the state; InitializeComponent then builds either a configure/unlock
 * panel or the explorer with Deposits and Withdrawals tabs. Deposits and withdrawals run on worker
 * threads that change the UI only through cApp.Invoke and the delegate fields, and they share
 * pause, cancel and busy flags with the menu handlers. Each encoded chunk goes through a routine
 * picked from profile data by counters that are reset per file, so decoding replays the same
 * sequence. Window settings, paths and trial counters are kept in the current user's registry.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Threading;
using FileExplorerEx;
using DirectoryTreeEx;
using DirectoryListViewEx;
using TheVaultLib;
using VelsaVan;
using CompressionUtils;
using EncryptionUtils;
using Microsoft.Win32;
using System.Text;

namespace thevault2Ex
{
	public class thevault2 : System.Windows.Forms.Form
	{
        /// <summary>
        /// One delegate type per UI method that a worker thread needs. Each instance is created in
        /// InitializeComponent and passed to cApp.Invoke, so the call runs on the form's thread.
        /// </summary>
        public delegate void DelegateAddFileToDepListView(FileInfo fInf);
        public delegate void DelegatePrepDepositProgBar(int max);
        public delegate void DelegatePrepDepositProgBarStep(int max, int step);
        public delegate void DelegateSetDepositProgBar(int value);
        public delegate void DelegateHideDepositProgBar();
        public delegate void DelegateShowDepositProgBar();
        public delegate void DelegateIncrementDepositProgBar();
        public delegate void DelegateSetDepositStatBar(string s);
        public delegate void DelegateHideDepositStatBar();
        public delegate void DelegateShowDepositStatBar();
        public delegate void DelegatePrepWithdrawProgBar(int max);
        public delegate void DelegatePrepWithdrawProgBarStep(int max, int step);
        public delegate void DelegateSetWithdrawProgBar(int value);
        public delegate void DelegateHideWithdrawProgBar();
        public delegate void DelegateShowWithdrawProgBar();
        public delegate void DelegateIncrementWithdrawProgBar();
        public delegate void DelegateSetWithdrawStatBar(string s);
        public delegate void DelegateHideWithdrawStatBar();
        public delegate void DelegateShowWithdrawStatBar();
        public delegate void DelegateDepRemoveItemAt(int index);
        public delegate void DelegateWithRemoveItemAt(int index);
        public delegate void DelegateHandeDeposit();
        public delegate void DelegateMoveVaultPrep();
        public delegate void DelegateMoveVaultComplete();
        /// <summary>
        /// Milliseconds lockOut sleeps after three wrong PINs: 360000 ms is six minutes.
        /// </summary>
        private const int LOCKOUTTICKS = 360000;
        /// <summary>
        /// Every delegate field is assigned in InitializeComponent. Before that call it is null,
        /// and invoking it through cApp.Invoke would fail.
        /// </summary>
        public DelegateMoveVaultPrep delMoveVaultPrep = null;
        public DelegateMoveVaultComplete delMoveVaultComp = null;
        public DelegateAddFileToDepListView delAddToDepLView;
        public DelegatePrepDepositProgBar delPrepDepProgBar;
        public DelegatePrepDepositProgBarStep delPrepDepProgBarStep;
        public DelegateSetDepositProgBar delSetDepProgBar;
        public DelegateHideDepositProgBar delHideDepProgBar;
        public DelegateShowDepositProgBar delShowDepProgBar;
        public DelegateIncrementDepositProgBar delIncDepProgBar;
        public DelegateSetDepositStatBar delSetDepStatBar;
        public DelegateHideDepositStatBar delHideDepStatBar;
        public DelegateShowDepositStatBar delShowDepStatBar;
        public DelegatePrepWithdrawProgBar delPrepWitProgBar;
        public DelegatePrepWithdrawProgBarStep delPrepWitProgBarStep;
        public DelegateSetWithdrawProgBar delSetWitProgBar;
        public DelegateHideWithdrawProgBar delHideWitProgBar;
        public DelegateShowWithdrawProgBar delShowWitProgBar;
        public DelegateIncrementWithdrawProgBar delIncWitProgBar;
        public DelegateSetWithdrawStatBar delSetWitStatBar;
        public DelegateHideWithdrawStatBar delHideWitStatBar;
        public DelegateShowWithdrawStatBar delShowWitStatBar;
        public DelegateDepRemoveItemAt delDepRemoveItm;
        public DelegateWithRemoveItemAt delWithRemoveItm;
        public DelegateHandeDeposit delHandleDep;
        /// <summary>
        /// Set only by loadDataStore on success. The locked-state PIN check, runInitSteps (cpuId),
        /// the encoder and decoder (data and checkSumArray) and EncrytionMatrix.init all read it.
        /// </summary>
        private Profile profile;
        private System.ComponentModel.Container components;
        private FileExplorer fex;
        private System.Windows.Forms.ProgressBar withdrawProgBar;
        private System.Windows.Forms.ProgressBar depositProgBar;
        private System.Windows.Forms.Panel cfgPanel;
        private System.Windows.Forms.Panel centerPanel;
        private System.Windows.Forms.Label st1;
        private System.Windows.Forms.Label wppFileLB;
        private System.Windows.Forms.TextBox wppfile;
        private System.Windows.Forms.Button fileBtn;
        private System.Windows.Forms.Label pinLB;
        private System.Windows.Forms.Label rPinLB;
        private System.Windows.Forms.TextBox pin;
        private System.Windows.Forms.TextBox rPin;
        private System.Windows.Forms.Button cfg;
        private System.Windows.Forms.Label message;
        private System.Windows.Forms.OpenFileDialog fdialog;
        /// <summary>
        /// Wrong PINs since the last reset. The third one triggers a lockout, or disposal once two
        /// lockouts have passed. It is reset by lockOut, by displayNormalWindow and when the Locked
        /// panel is built.
        /// </summary>
        private int loginError = 0;
        /// <summary>
        /// Static handle to the single form. Worker threads and handlers call cApp.Invoke through
        /// it so that control changes run on the UI thread.
        /// </summary>
        public static thevault2 cApp = null;
        private string appName = "The Vault 2 PE";
        public string regkeyName = "The Vault2 PE";
        private string datName = "thevault2profile.dat";
        private string wppDatName = "webpasspro.dat";
        private string rsrcName = "thevault2.data.thevault";
        /// <summary>
        /// Overwritten by the constructor, but also the value it falls back to when strings.xml
        /// cannot be loaded. That fallback wins over any state decided from the data store.
        /// </summary>
        private TheVaultState state = TheVaultState.StringsMissing;
        private MainMenu menu;
        private System.Windows.Forms.MenuItem file;
        private System.Windows.Forms.MenuItem options;
        private System.Windows.Forms.MenuItem hideMin, edit, about, help, helpItm, settings;
        private System.Windows.Forms.MenuItem moveTheVaultItm;
        private System.Windows.Forms.MenuItem exit;
        public MenuItem purchase;
        private System.Windows.Forms.MenuItem withdrawItm;
        private System.Windows.Forms.MenuItem depositItm;
        private System.Windows.Forms.MenuItem withPauseItm;
        private System.Windows.Forms.MenuItem depPauseItm;
        private System.Windows.Forms.MenuItem withRemove;
        private System.Windows.Forms.MenuItem depRemove;
        private System.Windows.Forms.MenuItem withCheck;
        private System.Windows.Forms.MenuItem depCheck;
        private System.Windows.Forms.MenuItem withUnCheck;
        private System.Windows.Forms.MenuItem depUnCheck;
        private System.Windows.Forms.ListView deposit;
        private System.Windows.Forms.ListView withdraw;
        private System.Windows.Forms.ColumnHeader depName;
        private System.Windows.Forms.ColumnHeader depSize;
        private System.Windows.Forms.ColumnHeader depCDate;
        private System.Windows.Forms.ColumnHeader depMDate;
        private System.Windows.Forms.ColumnHeader depStatus;
        private System.Windows.Forms.ColumnHeader withName;
        private System.Windows.Forms.ColumnHeader withSize;
        private System.Windows.Forms.ColumnHeader withCDate;
        private System.Windows.Forms.ColumnHeader withMDate;
        private System.Windows.Forms.ColumnHeader withStatus;
        private System.Windows.Forms.StatusBar statBar;
        private System.Windows.Forms.Label depositStatus;
        private System.Windows.Forms.Label withdrawStatus;
        private System.Windows.Forms.TabControl wdTabs;
        private System.Windows.Forms.TabPage deposits;
        private System.Windows.Forms.TabPage withdrawals;
        private System.Windows.Forms.NotifyIcon nIcon;
        private System.Windows.Forms.StatusBarPanel statBarPanel;
        /// <summary>
        /// Filled by prepareBaseDirs. homeDir holds the profile .dat file. rootDir is the vault
        /// tree from the registry's vaultDir value. depositDir and withdrawDir are staging folders,
        /// errorDir receives leftovers, and the desk* paths are folders on the Desktop.
        /// </summary>
        public string homeDir = "";
		private string rootDir = "";
		public string depositDir = "";
		public string withdrawDir = "";
		public string otherDir = "";
		public string errorDir = "";
        public string deskDirDp = "";
        public string deskDirWd = "";
        /// <summary>
        /// Completed lockouts. Once it reaches 2, the next third wrong PIN disposes the form
        /// instead of locking again; displayNormalWindow resets it.
        /// </summary>
        private int lockOuts = 0;
        private AboutDialog aboutDlg;
        public DataTable strings;
        public DataSet data;
        /// <summary>
        /// Makes openTheVaultPanel restore the saved folder focus and splitter position only on its
        /// first call, not after a vault move.
        /// </summary>
        private bool splitSet = false;
        /// <summary>
        /// -1 means no saved splitter position was read, so the explorer keeps its own.
        /// </summary>
        private int splitPos = -1;
        private string focusFolder = "";
        private ViewState viewType = ViewState.Icons;
        private int nameColWidth = 240;
        private int sizeColWidth = 60;
        private int typeColWidth = 60;
        private int modifiedColWidth = 160;
        private MoveVaultDialog mvd;
        private PurchaseDialog pd;
        /// <summary>
        /// While true, processDeposits builds a fresh dMatrix from currentEncryption and the
        /// profile for every file. When false, an existing dMatrix is reused for later files.
        /// </summary>
        public bool encryptUpdate = true;
        /// <summary>
        /// dSwThrd runs the desktop deposit-folder watcher, depThrd runs processDeposits and
        /// withThrd runs processWithdrawals. They are kept so killThreads and runInitSteps can
        /// abort them.
        /// </summary>
        private Thread dSwThrd = null;
        private Thread depThrd = null;
        private Thread withThrd = null;
        private depSystemWatcher dSw = null;
        /// <summary>
        /// The trial counter is stored with an offset: the stored value minus 45500 is the number
        /// of deposits left, so 45550 stands for 50.
        /// </summary>
        private int MAXUSES = 45550;
        /// <summary>
        /// While true, the constructor skips CheckTrialTrim and addFileToListView skips CheckTrial.
        /// Since only those two methods set trial, it keeps its false default in this class.
        /// </summary>
        public bool ignoreTrial = true;
        public bool trial = false;
        public int uses = 0;
        public bool trialover = false;
        /// <summary>
        /// Maps a file extension to an Ext holding its index in iList. The icon is fetched once per
        /// extension and shared by the deposit and withdraw list views.
        /// </summary>
        private System.Collections.Hashtable ImageHash;
        private System.Windows.Forms.ImageList iList;
        /// <summary>
        /// Drag mode set by fex_DragEnter: 0 rejected, 1 copy, 2 move. It is copied into every
        /// queued item, and processDeposits deletes the source file after a deposit only when the
        /// item's value is 2.
        /// </summary>
        private int dState = 0;
        /// <summary>
        /// Sum of character codes computed in runInitSteps. Encrypt writes it into each file header
        /// and Decrypt refuses files whose stored value differs.
        /// </summary>
        public int pcCode = 0;
        /// <summary>
        /// Paths captured from the FileDrop data in fex_DragEnter and read later by handleDeposit
        /// on the drop thread.
        /// </summary>
        private String[] depositFiles;
        /// <summary>
        /// True while the matching worker loop runs. The handlers test it so they never start a
        /// second worker, and tab switching uses it to decide whether to show the progress bar.
        /// </summary>
        private bool processingDeposits = false;
        private bool processingWithdrawals = false;
        public Font bft;
        public Font ft;
        public System.Resources.ResourceManager rm;
        private SettingsDialog sd;
        /// <summary>
        /// Decode-side state. The matrix plus three counters pick the routine for each chunk in
        /// matrixDecode, and resetMatrixDecode must zero the counters before each file so they
        /// follow the same path the encoder took.
        /// </summary>
        private EncrytionMatrix wMatrix = null;
        private int wMatrixDecodePos = 0;
        private int wCheckSumArrayPos = 0;
        private int wTotalCycles = 0;
        /// <summary>
        /// Encode-side counterpart of the w* fields, advanced by matrixEncode and zeroed by
        /// resetMatrixEncode before each deposited file.
        /// </summary>
        private EncrytionMatrix dMatrix = null;
        private int dMatrixEncodePos = 0;
        private int dCheckSumArrayPos = 0;
        private int dTotalCycles = 0;
        /// <summary>
        /// Created in loadDataStore, or again during configuration, with fixed constructor
        /// arguments. Encrypt and Decrypt pass the header fields through its encode and decode.
        /// </summary>
        private EncryptionRoutine bb = null;
        /// <summary>
        /// Pause and cancel flags are set on the UI thread and polled by the worker loops every 100
        /// ms. A cancel is only seen while the matching pause is on, and the worker clears it when
        /// it acts on it.
        /// </summary>
        private bool withPause = false;
        /// <summary>
        /// Index of the list item the worker is processing. The remove handlers compare it with
        /// each checked index to decide whether to raise the cancel flag.
        /// </summary>
        private int currentWithdrawal = -1;
        private int currentDeposit = -1;
        private bool withCancel = false;
        private bool depPause = false;
        private bool depCancel = false;
        private Panel imgPanel;
        /// <summary>
        /// Defaults to Aes256. loadRegistryWindowSettings may replace it from ecType,
        /// storeAppSettings writes it back, and deposits use it to choose the matrix key size and
        /// the header code.
        /// </summary>
        public EncryptionType currentEncryption = EncryptionType.Aes256;

		/// <summary>
		/// Order matters here. The directories come first because homeDir locates the data store,
		/// and the strings are loaded afterwards so a missing strings.xml overrides any state from
		/// the store. InitializeComponent runs last because its layout branches on state and trial.
		/// Any exception is shown with its stack trace and then swallowed.
		/// </summary>
		public thevault2()
		{
			try
			{
				cApp = this;
                prepareBaseDirs();
                // A data file that loads gives Locked, one that fails to load gives ConfigError,
                // and no file gives Unconfigured, which shows the setup panel.
                if (File.Exists((homeDir + "\\" + datName)))
                {
                    if (loadDataStore((homeDir + "\\" + datName)))
                    {
                        state = TheVaultState.Locked;
                    }
                    else
                    {
                        state = TheVaultState.ConfigError;
                    }
                }
                else
                {
                    state = TheVaultState.Unconfigured;
                }
                if (!loadStrings())
                {
                    state = TheVaultState.StringsMissing;
                }
                if (!ignoreTrial)
                {
                    CheckTrialTrim();
                }
                InitializeComponent();
			}
			catch (Exception er)
			{
				System.Windows.Forms.MessageBox.Show((er.Message + "\n" + er.StackTrace));
			}
		}

        /// <summary>
        /// Start-up trial check that never decrements the counter. It reads the SKEY value from the
        /// application's key, base64-decodes it, decrypts it and compares the result with the bytes
        /// of "TVPE" zero-padded to the decrypted length; a match turns trial off. Otherwise it
        /// reads the remaining uses from a separate counter key. Any exception, including a missing
        /// application key, leaves trial on and trialover off.
        /// </summary>
        public void CheckTrialTrim()
        {
            RegistryKey vKey = null;
            object val = null;
            RijndaelEnhanced ie = null;
            string s = "";
            byte[] t = null;
            byte[] q = null;
            string st = "";
            try
            {
                vKey = Registry.CurrentUser.OpenSubKey(("SOFTWARE\\WELVEVEL\\"
                                + (regkeyName + "")));
                // When the key is absent, vKey is null and GetValue throws. The catch then sets
                // trial on.
                val = vKey.GetValue("SKEY");
                if ((val == null))
                {
                    trial = true;
                }
                else
                {
                    if ((val.ToString().Trim() != ""))
                    {
                        s = val.ToString();
                        s = base64Decode(s);
                        ie = new RijndaelEnhanced("PASSPHRASE_PLACEHOLDER", "IV_PLACEHOLDER16", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, 64);
                        t = ie.decode(StrToByteArray(s));
                        st = ByteArrayToStr(t);
                        // q has the same length as the decrypted bytes and is all zeros except its
                        // first four bytes, taken from "TVPE". A match therefore needs exactly
                        // those four bytes followed only by zero bytes; fewer than four decrypted
                        // bytes throws and lands in the catch.
                        q = new byte[t.Length];
                        string p = "TVPE";
                        char[] pc = p.ToCharArray();
                        for (int i = 0; i < pc.Length; i++)
                        {
                            q[i] += Convert.ToByte(pc[i]);
                        }
                        string q1 = ByteArrayToStr(q);
                        if (q1 == st)
                        {
                            trial = false;
                        }
                        else
                        {
                            trial = true;
                        }
                    }
                    else
                    {
                        trial = true;
                    }
                }
                if (trial)
                {
                    // The counter lives in its own key under SOFTWARE, and its unnamed default
                    // value holds the offset count. This variant only reads it, except on first
                    // creation.
                    vKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\V-{342c747c-d7b2-4b13-a263-26fbb8fd3519}", true);
                    if (vKey == null)
                    {
                        vKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\", true);
                        vKey = vKey.CreateSubKey(@"V-{342c747c-d7b2-4b13-a263-26fbb8fd3519}");
                        // First run: creates the counter key holding MAXUSES and sets uses to
                        // MAXUSES as stored.
                        vKey.SetValue("", MAXUSES);
                        uses = this.MAXUSES;
                        trialover = false;
                    }
                    else
                    {
                        object val1 = vKey.GetValue("");
                        if (val1 == null)
                        {
                            // Key present but no default value: uses becomes 45550 - 45500 = 50
                            // and nothing is written.
                            uses = this.MAXUSES-45500;
                            trialover = false;
                        }
                        else
                        {
                            // The stored value is read through double and then int. For example
                            // 45512 gives 12 deposits left, while exactly 45500 gives 0 and marks
                            // the trial over.
                            double ival1 = Convert.ToDouble(val1);
                            int itival1 = Convert.ToInt32(ival1);
                            itival1 = itival1 - 45500;
                            if (itival1 == 0)
                            {
                                trialover = true;
                                uses = 0;
                            }
                            else
                            {
                                trialover = false;
                                uses = itival1;
                            }
                        }
                    }
                }
            }
            catch (Exception er)
            {
                trialover = false;
                trial = true;
            }
        }

        /// <summary>
        /// One byte per character. Convert.ToByte throws OverflowException for a character above
        /// 255, so only strings in that range convert. ByteArrayToStr is the inverse.
        /// </summary>
        public static byte[] StrToByteArray(string str)
        {
            byte[] by = new byte[str.Length];
            char[] p = str.ToCharArray();
            for (int i = 0; i < by.Length; i++)
            {
                by[i] += Convert.ToByte(p[i]);
            }
            return by;
        }

        /// <summary>
        /// Maps each byte to the char with the same code, building the string by repeated
        /// concatenation; an empty array gives "".
        /// </summary>
        public static string ByteArrayToStr(byte[] b)
        {
            String s = "";
            for (int i = 0; i < b.Length; i++)
            {
                s += Convert.ToChar(b[i]);
            }
            return s;
        }
        /// <summary>
        /// Tears down the explorer and stops every worker thread so the vault directory can be
        /// moved. Until MoveVaultComplete rebuilds it, fex is null, and resize, storeAppSettings
        /// and cleanUpWorkDirs all test for that.
        /// </summary>
        public void MoveVaultPrep()
        {
            this.Controls.Remove(fex);
            killThreads();
            if (fex != null)
            {
                fex.dtree.CloseTree();
                fex.dtree.tree = null;
                fex.dtree = null;
                fex.lview = null;
                fex = null;
            }
        }
        /// <summary>
        /// Base64 text is turned into bytes and then into UTF-8 characters; for example "QUJD"
        /// decodes to "ABC". Any failure is rethrown as a plain Exception whose message is
        /// prefixed, so the original exception type is lost.
        /// </summary>
        public string base64Decode(string data)
        {
            try
            {
                System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
                System.Text.Decoder utf8Decode = encoder.GetDecoder();

                byte[] todecode_byte = Convert.FromBase64String(data);
                int charCount = utf8Decode.GetCharCount(todecode_byte, 0, todecode_byte.Length);
                char[] decoded_char = new char[charCount];
                utf8Decode.GetChars(todecode_byte, 0, todecode_byte.Length, decoded_char, 0);
                string result = new String(decoded_char);
                return result;
            }
            catch (Exception e)
            {
                throw new Exception("Error in base64Decode" + e.Message);
            }
        }
        /// <summary>
        /// UTF-8 encodes the string and returns it as base64, so "ABC" becomes "QUJD". The first
        /// array allocation is replaced at once by GetBytes.
        /// </summary>
        public string base64Encode(string data)
        {
            try
            {
                byte[] encData_byte = new byte[data.Length];
                encData_byte = System.Text.Encoding.UTF8.GetBytes(data);
                string encodedData = Convert.ToBase64String(encData_byte);
                return encodedData;
            }
            catch (Exception e)
            {
                throw new Exception("Error in base64Encode" + e.Message);
            }
        }
        /// <summary>
        /// Counting trial check, called before each file is queued for deposit when ignoreTrial is
        /// false. It runs the same license test, but on SKEY read from the counter key. In trial
        /// mode each call with a stored value above 45500 lowers it by one and writes it back:
        /// 45510 gives uses 9 and stores 45509. A stored 45500 gives uses 0 and sets trialover.
        /// </summary>
        public void CheckTrial()
        {
            RegistryKey vKey = null;
            object val = null;
            RijndaelEnhanced ie = null;
            string s = "";
            byte[] t = null;
            byte[] q = null;
            string st = "";
            try
            {
                vKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\V-{342c747c-d7b2-4b13-a263-26fbb8fd3519}", true);
                // A missing counter key makes vKey null, so GetValue throws and the catch leaves
                // trial on and trialover off, letting the deposit proceed.
                val = vKey.GetValue("SKEY");
                if (val == null)
                {
                    trial = true;
                }
                else
                {
                    if (val.ToString().Trim() != "")
                    {
                        s = val.ToString();
                        s = base64Decode(s);
                        ie = new RijndaelEnhanced("PASSPHRASE_PLACEHOLDER", "IV_PLACEHOLDER16", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, 64);
                        t = ie.decode(StrToByteArray(s));
                        st = ByteArrayToStr(t);
                        q = new byte[t.Length];
                        string p = "TVPE";
                        char[] pc = p.ToCharArray();
                        for (int i = 0; i < pc.Length; i++)
                        {
                            q[i] += Convert.ToByte(pc[i]);
                        }
                        string q1 = ByteArrayToStr(q);
                        if (q1 == st)
                        {
                            trial = false;
                        }
                        else
                        {
                            trial = true;
                        }
                    }
                    else
                    {
                        trial = true;
                    }
                }
                if (trial)
                {
                    vKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\V-{342c747c-d7b2-4b13-a263-26fbb8fd3519}", true);
                    if (vKey == null)
                    {
                        vKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\", true);
                        vKey = vKey.CreateSubKey(@"V-{342c747c-d7b2-4b13-a263-26fbb8fd3519}");
                        vKey.SetValue("", MAXUSES);
                        // First run in this variant: stores MAXUSES and sets uses to 45550 - 45500
                        // = 50.
                        uses = this.MAXUSES-45500;
                        trialover = false;
                    }
                    else
                    {
                        object val1 = vKey.GetValue("");
                        if (val1 == null)
                        {
                            // Key present without a default value: uses is set to MAXUSES as
                            // stored and nothing is written back.
                            uses = this.MAXUSES;
                            trialover = false;
                        }
                        else
                        {
                            double ival1 = Convert.ToDouble(val1);
                            int itival1 = Convert.ToInt32(ival1);
                            itival1 = itival1 - 45500;
                            if (itival1 == 0)
                            {
                                trialover = true;
                                uses = 0;
                            }
                            else
                            {
                                trialover = false;
                                // One use is consumed per call, and the write below stores the
                                // reduced count with the 45500 offset added back.
                                uses = itival1-1;
                            }
                            vKey.SetValue("", uses + 45500);
                        }
                    }
                }
            }
            catch
            {
                trialover = false;
                trial = true;
            }
        }

        /// <summary>
        /// Reads each saved setting from the application's key. A missing or unparsable value keeps
        /// the field's default. Size, position and maximized state go straight to the form; column
        /// widths, view mode, splitter and focused folder are cached for openTheVaultPanel.
        /// InitializeComponent calls it after setting the size to 650x500, so a saved size
        /// overrides that.
        /// </summary>
        private void loadRegistryWindowSettings()
		{
            RegistryKey key = null;
			object valX = null;
			object valY = null;
			object valWid = null;
			object valHei = null;
			object objVal = null;
			int wid = 0;
			int hei = 0;
			int px = 0;
			int py = 0;
			int val = 0;

            key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\WELVEVEL\\" + regkeyName);

            if (key != null)
			{
                // Explorer column widths. The value named "viewType" holds the type column's
                // width; the view mode itself is stored under "view".
                objVal = key.GetValue("viewModified");
                if (objVal != null)
                {
                    try
                    {
                        val = Convert.ToInt32(objVal);
                        modifiedColWidth = val;
                    }
                    catch { }
                }
                objVal = key.GetValue("viewType");
                if (objVal != null)
                {
                    try
                    {
                        val = Convert.ToInt32(objVal);
                        typeColWidth = val;
                    }
                    catch { }
                }
                objVal = key.GetValue("viewSize");
                if (objVal != null)
                {
                    try
                    {
                        val = Convert.ToInt32(objVal);
                        sizeColWidth = val;
                    }
                    catch { }
                }
                objVal = key.GetValue("viewName");
                if (objVal != null)
                {
                    try
                    {
                        val = Convert.ToInt32(objVal);
                        nameColWidth = val;
                    }
                    catch { }
                }
                // The view mode is stored as the enum name by storeAppSettings. An unknown name
                // keeps the Icons default, and a missing value gives Details.
                objVal = key.GetValue("view");
                if (objVal != null)
                {
                    try
                    {
                        string tVal = objVal.ToString();
                        if (tVal == "Tiles")
                        {
                            viewType = DirectoryListViewEx.ViewState.Tiles;
                        }
                        else if (tVal == "Icons")
                        {
                            viewType = DirectoryListViewEx.ViewState.Icons;
                        }
                        else if (tVal == "List")
                        {
                            viewType = DirectoryListViewEx.ViewState.List;
                        }
                        else if (tVal == "Details")
                        {
                            viewType = DirectoryListViewEx.ViewState.Details;
                        }
                    }
                    catch
                    {
                        viewType = DirectoryListViewEx.ViewState.Details;
                    }
                }
                else
                {
                    viewType = DirectoryListViewEx.ViewState.Details;
                }
                // ecType letters a, b and c map to 64, 128 and 256, and any other letter gives
                // Aes64. A missing ecType leaves currentEncryption at Aes256 and resets viewType
                // to Details, overriding the view read above.
                objVal = key.GetValue("ecType");
                if (objVal != null)
                {
                    try
                    {
                        string tVal = objVal.ToString();
                        if (tVal == "a")
                        {
                            currentEncryption = EncryptionType.Aes64;
                        }
                        else if (tVal == "b")
                        {
                            currentEncryption = EncryptionType.Aes128;
                        }
                        else if (tVal == "c")
                        {
                            currentEncryption = EncryptionType.Aes256;
                        }
                        else
                        {
                            currentEncryption = EncryptionType.Aes64;
                        }
                    }
                    catch
                    {
                        viewType = DirectoryListViewEx.ViewState.Details;
                    }
                }
                else
                {
                    viewType = DirectoryListViewEx.ViewState.Details;
                }
                objVal = key.GetValue("splitPos");
                if (objVal != null)
                {
                    try
                    {
                        splitPos = Convert.ToInt32(objVal);
                    }
                    catch
                    {
                        splitPos = -1;
                    }
                }
                else
                {
                    splitPos = -1;
                }
                objVal = key.GetValue("folderFocus");
                if (objVal != null)
                {
                    try
                    {
                        focusFolder = objVal.ToString();
                    }
                    catch
                    {
                        focusFolder = "";
                    }
                }
                else
                {
                    focusFolder = "";
                }
                // A saved size is applied only when both dimensions are at least the 650x500
                // MinimumSize.
                valWid = key.GetValue("width");
                valHei = key.GetValue("height");
                if (valWid != null && valHei != null)
                {
                    try
                    {
                        wid = Convert.ToInt32(valWid);
                        hei = Convert.ToInt32(valHei);
                        if (wid >= this.MinimumSize.Width)
                        {
                            if (hei >= this.MinimumSize.Height)
                            {
                                this.Size = new Size(wid, hei);
                            }
                        }
                    }
                    catch { }
                }
                // The saved position is used only if it lies inside the primary working area and
                // both coordinates are above zero; otherwise the window goes to (60,60). For
                // example posx 0 fails the strict test and gives (60,60).
                valX = key.GetValue("posx");
                valY = key.GetValue("posy");
                if (valX != null && valY != null)
                {
                    try
                    {
                        this.StartPosition = FormStartPosition.Manual;
                        px = Convert.ToInt32(valX);
                        py = Convert.ToInt32(valY);
                        if (px < Screen.PrimaryScreen.WorkingArea.Width)
                        {
                            if (py < Screen.PrimaryScreen.WorkingArea.Height)
                            {
                                if (px > 0 && py > 0)
                                {
                                    this.Location = new Point(px, py);
                                }
                                else
                                {
                                    this.Location = new Point(60, 60);
                                }
                            }
                            else
                            {
                                this.Location = new Point(60, 60);
                            }
                        }
                        else
                        {
                            this.Location = new Point(60, 60);
                        }
                    }
                    catch { }
                }
                // A stored 1 maximizes the window; any other number leaves the default state.
                objVal = key.GetValue("state");
                if (objVal != null)
                {
                    try
                    {
                        val = Convert.ToInt32(objVal);
                        if (val == 1)
                        {
                            this.WindowState = FormWindowState.Maximized;
                        }
                    }
                    catch
                    {
                        this.WindowState = FormWindowState.Normal;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the window and explorer settings back on exit or close. The whole body sits in
        /// one try, so the first failure, such as a missing key, silently skips the remaining
        /// values. Splitter, focused folder and column widths are saved only while fex and its
        /// splitter still exist.
        /// </summary>
        private void storeAppSettings()
        {
            try
            {
                RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\WELVEVEL\\" + regkeyName, true);
                key.SetValue("posx", this.Location.X);
                key.SetValue("posy", this.Location.Y);
                key.SetValue("width", this.Width);
                key.SetValue("height", this.Height);
                if (currentEncryption == EncryptionType.Aes64)
                {
                    key.SetValue("ecType", "a");
                }
                else if (currentEncryption == EncryptionType.Aes128)
                {
                    key.SetValue("ecType", "b");
                }
                else if (currentEncryption == EncryptionType.Aes256)
                {
                    key.SetValue("ecType", "c");
                }
                // This needs fex alive, which is why the exit paths call this method before
                // cleanUpWorkDirs nulls fex.
                if (fex != null && fex.split != null)
                {
                    key.SetValue("splitPos", fex.split.SplitPosition);
                    if (fex.dtree != null && fex.dtree.tree != null && fex.dtree.tree.LocalSelectedNode != null)
                    {
                        key.SetValue("folderFocus", fex.dtree.tree.LocalSelectedNode.Text);
                    }
                    if (fex.lview.lview != null)
                    {
                        key.SetValue("view", fex.lview.state.ToString());
                        key.SetValue("viewName", fex.lview.nameCol.Width);
                        key.SetValue("viewSize", fex.lview.sizeCol.Width);
                        key.SetValue("viewType", fex.lview.typeCol.Width);
                        key.SetValue("viewModified", fex.lview.modifiedCol.Width);
                        key.SetValue("depName", depName.Width);
                        key.SetValue("depSize", depSize.Width);
                        key.SetValue("depCdate", depCDate.Width);
                        key.SetValue("depMdate", depMDate.Width);
                        key.SetValue("depStatus", depStatus.Width);
                        key.SetValue("withName", withName.Width);
                        key.SetValue("withSize", withSize.Width);
                        key.SetValue("withCdate", withCDate.Width);
                        key.SetValue("withMdate", withMDate.Width);
                        key.SetValue("withStatus", withStatus.Width);
                    }
                }
                if (this.hideMin.Checked)
                {
                    key.SetValue("hideMin", 1);
                }
                else
                {
                    key.SetValue("hideMin", 0);
                }
                if (this.WindowState == FormWindowState.Maximized)
                {
                    key.SetValue("state", 1);
                }
                else
                {
                    key.SetValue("state", 0);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Runs on the UI thread through delDepRemoveItm. An index that is already gone, for
        /// instance after the remove handler deleted the row first, is ignored.
        /// </summary>
        public void depRemoveItemAt(int index)
        {
            try
            {
                this.deposit.Items.RemoveAt(index);
            }
            catch { }
        }
        /// <summary>
        /// Withdraw-list counterpart run through delWithRemoveItm; out-of-range indices are ignored
        /// in the same way.
        /// </summary>
        public void withRemoveItemAt(int index)
        {
            try
            {
                this.withdraw.Items.RemoveAt(index);
            }
            catch { }
        }
        /// <summary>
        /// Value is zeroed before Maximum changes so the current value never exceeds a smaller new
        /// maximum. Each step is null-guarded because the bar exists only after InitializeComponent
        /// has built the status bar.
        /// </summary>
        public void prepDepProgBar(int max)
        {
            if (depositProgBar != null)
            {
                depositProgBar.Value = 0;
                depositProgBar.Maximum = max;
            }
        }
        /// <summary>
        /// Same as prepDepProgBar but also sets the increment used by incDepProgBar's PerformStep.
        /// </summary>
        public void prepDepProgBarStep(int max, int step)
        {
            if (depositProgBar != null)
            {
                depositProgBar.Value = 0;
                depositProgBar.Maximum = max;
                depositProgBar.Step = step;
            }
        }
        /// <summary>
        /// Clamps at Maximum, so a value of 150 with a maximum of 100 shows 100. Negative values
        /// are passed through unchanged.
        /// </summary>
        public void setDepProgBar(int val)
        {
            if (depositProgBar != null)
            {
                if (val < depositProgBar.Maximum)
                {
                    depositProgBar.Value = val;
                }
                else
                {
                    depositProgBar.Value = depositProgBar.Maximum;
                }
            }
        }
        public void hideDepProgBar()
        {
            if (depositProgBar != null)
            {
                depositProgBar.Hide();
            }
        }
        public void showDepProgBar()
        {
            if (depositProgBar != null)
            {
                depositProgBar.Show();
            }
        }
        /// <summary>
        /// Advances by Step, which prepDepProgBarStep sets; otherwise the control's default step
        /// applies.
        /// </summary>
        public void incDepProgBar()
        {
            if (depositProgBar != null)
            {
                depositProgBar.PerformStep();
            }
        }
        public void hideDepStatBar()
        {
            if (depositStatus != null)
            {
                depositStatus.Hide();
            }
        }
        public void showDepStatBar()
        {
            if (depositStatus != null)
            {
                depositStatus.Show();
            }
        }
        /// <summary>
        /// The deposit label shares the status bar with the withdraw label, so workers write here
        /// and wdTabs_SelectedIndexChanged decides which one is visible.
        /// </summary>
        public void setDepStatBar(string s)
        {
            if (depositStatus != null)
            {
                depositStatus.Text = s;
            }
        }
        /// <summary>
        /// Withdraw counterparts of the deposit bar helpers, used by Decrypt, Decompress and
        /// processWithdrawals through the delW* fields.
        /// </summary>
        public void prepWitProgBar(int max)
        {
            if (withdrawProgBar != null)
            {
                withdrawProgBar.Value = 0;
                withdrawProgBar.Maximum = max;
            }
        }
        public void prepWitProgBarStep(int max, int step)
        {
            if (withdrawProgBar != null)
            {
                withdrawProgBar.Value = 0;
                withdrawProgBar.Maximum = max;
                withdrawProgBar.Step = step;
            }
        }
        /// <summary>
        /// Clamps at Maximum. This matters for Decompress, whose chunk count can pass the maximum
        /// computed from the compressed size.
        /// </summary>
        public void setWitProgBar(int val)
        {
            if (withdrawProgBar != null)
            {
                if (val < withdrawProgBar.Maximum)
                {
                    withdrawProgBar.Value = val;
                }
                else
                {
                    withdrawProgBar.Value = withdrawProgBar.Maximum;
                }
            }
        }
        public void hideWitProgBar()
        {
            if (withdrawProgBar != null)
            {
                withdrawProgBar.Hide();
            }
        }
        public void showWitProgBar()
        {
            if (withdrawProgBar != null)
            {
                withdrawProgBar.Show();
            }
        }
        public void incWitProgBar()
        {
            if (withdrawProgBar != null)
            {
                withdrawProgBar.PerformStep();
            }
        }
        public void hideWitStatBar()
        {
            if (withdrawStatus != null)
            {
                withdrawStatus.Hide();
            }
        }
        public void showWitStatBar()
        {
            if (withdrawStatus != null)
            {
                withdrawStatus.Show();
            }
        }
        public void setWitStatBar(string s)
        {
            if (withdrawStatus != null)
            {
                withdrawStatus.Text = s;
            }
        }
        /// <summary>
        /// Makes sure the application's registry key exists and holds vaultDir, then derives every
        /// directory field and creates any that are missing. The default vault folder is
        /// &lt;current dir&gt;\&lt;domain&gt;\&lt;user&gt;\thevault2 and depends on the current
        /// working directory; the first run stores that default so later runs reuse it. homeDir is
        /// recomputed from the working directory on every call. It also runs after a vault move, so
        /// a new vaultDir takes effect.
        /// </summary>
        private void prepareBaseDirs()
		{
			string tDir = "";
            Microsoft.Win32.RegistryKey skey = null;
            skey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE", true);
			// The SOFTWARE key is writable, but a subkey opened without the second argument is
			// read-only, so each missing subkey is created and then reopened for writing.
			if (skey.OpenSubKey("WELVEVEL") == null)
			{
				skey.CreateSubKey("WELVEVEL");
				skey = skey.OpenSubKey("WELVEVEL", true);
			}
			else
			{
				skey = skey.OpenSubKey("WELVEVEL", true);
			}
			
			if (skey.OpenSubKey(regkeyName) == null)
			{
				skey.CreateSubKey(regkeyName);
				skey = skey.OpenSubKey(regkeyName, true);
			}
			else
			{
				skey = skey.OpenSubKey(regkeyName, true);
			}
            // Example: working directory C:\App, domain D, user U gives C:\App\D\U\thevault2.
            tDir = Path.GetFullPath(".\\"+Environment.UserDomainName+"\\"+Environment.UserName);
			tDir = tDir + "\\" + "thevault2";
			object objVal = skey.GetValue("vaultDir");
			if (objVal == null)
			{
				skey.SetValue("vaultDir", tDir);
			}
			else
			{
				tDir = (string)objVal;
			}
            homeDir = Path.GetFullPath(".\\" + Environment.UserDomainName + "\\" + Environment.UserName);
			rootDir = Path.GetFullPath(tDir);
			depositDir = Path.GetFullPath(rootDir + "\\deposit");
			withdrawDir = Path.GetFullPath(rootDir + "\\withdraw");
			otherDir = Path.GetFullPath(rootDir + "\\other");
			errorDir = Path.GetFullPath(rootDir + "\\error");
			if (Directory.Exists(homeDir) == false)
			{
				Directory.CreateDirectory(homeDir);
			}
			if (Directory.Exists(rootDir) == false)
			{
				Directory.CreateDirectory(rootDir);
			}
			if (Directory.Exists(depositDir) == false)
			{
				Directory.CreateDirectory(depositDir);
			}
			if (Directory.Exists(withdrawDir) == false)
			{
				Directory.CreateDirectory(withdrawDir);
			}
			if (Directory.Exists(otherDir) == false)
			{
				Directory.CreateDirectory(otherDir);
			}
			if (Directory.Exists(errorDir) == false)
			{
				Directory.CreateDirectory(errorDir);
			}
			// The Desktop deposit folder is the one watched by the depSystemWatcher started in
			// runInitSteps. The Withdrawals folder receives every withdrawn file.
			if (Directory.Exists(System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\The Vault2 Deposits") == false) 
			{
				Directory.CreateDirectory(System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\The Vault2 Deposits");
			}
            deskDirDp = System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\The Vault2 Deposits";
			if (Directory.Exists(System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\The Vault2 Withdrawals") == false) 
			{
				Directory.CreateDirectory(System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\The Vault2 Withdrawals");
			}
            deskDirWd = System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\The Vault2 Withdrawals";
        }

        /// <summary>
        /// STAThread is required by Windows Forms for drag and drop, the clipboard and common
        /// dialogs.
        /// </summary>
        [STAThread]
		static void Main()
		{
			Application.Run(new thevault2());
		}

		/// <summary>
		/// Gathering the selection runs on a new thread so that walking large folders does not
		/// block the UI; handleWithdrawTree then starts the worker if none is running.
		/// </summary>
		private void withdrawal_Click_Tree(object sender, System.EventArgs e)
		{
			ThreadStart ts = new ThreadStart(handleWithdrawTree);
			Thread t = new Thread(ts);
			t.Start();
		}
        private void withdrawal_Click_Lview(object sender, System.EventArgs e)
        {
            ThreadStart ts = new ThreadStart(handleWithdrawLview);
            Thread t = new Thread(ts);
            t.Start();
        }

        /// <summary>
        /// The dialog is reused until its Closing handler clears mvd, so the next open creates a
        /// new one.
        /// </summary>
        private void moveTheVaultItm_Click(object sender, System.EventArgs e)
        {
            if (mvd == null)
            {
                mvd = new MoveVaultDialog(this.data);
            }
            mvd.Closing += new System.ComponentModel.CancelEventHandler(mvd_Closing);
            mvd.StartPosition = FormStartPosition.CenterParent;
            mvd.ShowDialog(this);
        }
        
		/// <summary>
		/// Both operations share one status bar spot. Switching tabs hides the other operation's
		/// label and bar, and shows this tab's progress bar only while its worker runs. Invoke from
		/// the UI thread runs synchronously.
		/// </summary>
		private void wdTabs_SelectedIndexChanged(object sender, System.EventArgs e)
		{
            if (wdTabs.SelectedTab == deposits)
            {
                cApp.Invoke(cApp.delHideWitStatBar);
                cApp.Invoke(cApp.delHideWitProgBar);
                cApp.Invoke(cApp.delShowDepStatBar);
                if (processingDeposits)
                {
                    cApp.Invoke(cApp.delShowDepProgBar);
                }
            }
            else
            {
                cApp.Invoke(cApp.delHideDepStatBar);
                cApp.Invoke(cApp.delHideDepProgBar);
                cApp.Invoke(cApp.delShowWitStatBar);
                if (processingWithdrawals)
                {
                    cApp.Invoke(cApp.delShowWitProgBar);
                }
            }
		}

		private void hideMin_Click(object sender, System.EventArgs e)
		{
			if (hideMin.Checked)
			{
				hideMin.Checked = false;
			}
			else
			{
				hideMin.Checked = true;
			}
		}

		/// <summary>
		/// When the hide option is checked, minimizing hides the window and shows the tray icon.
		/// Otherwise it lays the window out: the config panel fills the client area minus the
		/// status bar until Unlocked, and the explorer takes the height above the fixed 125-pixel
		/// tabs. For a 634x441 client area with a 22-pixel status bar, the explorer gets 441-22-125
		/// = 294 pixels.
		/// </summary>
		private void thevault2_Resize(object sender, System.EventArgs e)
		{
            // The tray icon and hideMin exist only when the strings loaded, so this check guards
            // against them being null.
            if (state != TheVaultState.StringsMissing)
            {
                if (hideMin.Checked && this.WindowState == FormWindowState.Minimized)
                {
                    nIcon.Visible = true;
                    this.Hide();
                }
            }
            if (this.WindowState != FormWindowState.Minimized)
            {
                if (cfgPanel != null)
                {
                    if (state != TheVaultState.Unlocked)
                    {
                        if (statBar != null)
                        {
                            cfgPanel.Size = new Size(this.ClientRectangle.Width, this.ClientRectangle.Height - statBar.Height);
                        }
                        else
                        {
                            cfgPanel.Size = new Size(this.ClientRectangle.Width, this.ClientRectangle.Height);
                        }
                        if (state == TheVaultState.Locked)
                        {
                            if (imgPanel != null)
                            {
                                // Centers the image panel, then the login box inside it. A
                                // cfgPanel of 800x578 puts the 638x428 image at (81,75).
                                imgPanel.Location = new Point((cfgPanel.Width - imgPanel.Width) / 2, (cfgPanel.Height - imgPanel.Height) / 2);
                            }
                            if (centerPanel != null)
                            {
                                centerPanel.Location = new Point((imgPanel.Width - centerPanel.Width) / 2, (imgPanel.Height - centerPanel.Height) / 2);
                            }
                        }
                        else
                        {
                            if (centerPanel != null)
                            {
                                centerPanel.Location = new Point((cfgPanel.Width - centerPanel.Width) / 2, (cfgPanel.Height - centerPanel.Height) / 2);
                            }
                        }
                    }
                }
                if (statBar != null)
                {
                    statBar.Width = this.ClientRectangle.Width;
                    if (statBarPanel != null)
                    {
                        statBarPanel.Width = statBar.Width;
                    }
                }
                if (fex != null)
			    {
				    fex.Size = new Size(this.ClientRectangle.Width, (this.ClientRectangle.Height - statBar.Height-wdTabs.Height));
			    }
                if (wdTabs != null)
                {
                    wdTabs.Size = new Size(this.ClientRectangle.Width, 125);
                    wdTabs.Location = new Point(0, fex.Bottom);
                    if (withdrawals != null)
                    {
                        withdrawals.Size = new Size(wdTabs.ClientRectangle.Width, wdTabs.ClientRectangle.Height);
                        if (withdraw != null)
                        {
                            withdraw.Size = new Size(withdrawals.ClientRectangle.Width, withdrawals.ClientRectangle.Height);
                        }
                    }
                    if (deposits != null)
                    {
                        deposits.Size = new Size(wdTabs.ClientRectangle.Width, wdTabs.ClientRectangle.Height);
                        if (deposit != null)
                        {
                            deposit.Size = new Size(deposits.ClientRectangle.Width, deposits.ClientRectangle.Height);
                        }
                    }
                }
			}
		}

		/// <summary>
		/// A single button serves configure, unlock, and (with exit_Click wired instead) Close, so
		/// processCfgClick decides by state.
		/// </summary>
		private void cfg_Click(object sender, System.EventArgs e)
		{
			processCfgClick();
		}

		/// <summary>
		/// Does nothing during a lockout, so the menu cannot close the program while the timer
		/// runs; Dispose also refuses in that state. Threads are stopped before settings are saved,
		/// and settings are saved before cleanUpWorkDirs nulls fex.
		/// </summary>
		private void exit_Click(object sender, System.EventArgs e)
		{
            if (state != TheVaultState.LockedOut)
            {
                killThreads();
                storeAppSettings();
                cleanUpWorkDirs();
                this.Dispose(true);
            }
        }

		/// <summary>
		/// Same teardown as exit_Click, in the same order, when the window closes by other means.
		/// During a lockout the cleanup is skipped but the close is not cancelled.
		/// </summary>
		private void vaultMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
            if (state != TheVaultState.LockedOut)
            {
                killThreads();
                storeAppSettings();
                cleanUpWorkDirs();
            }
		}

		/// <summary>
		/// Left empty so the effect chosen in DragEnter stays in force for the whole drag.
		/// </summary>
		private void fex_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
            return;
		}

		/// <summary>
		/// Chooses the drop effect and records the drag mode. Rows dragged from a ListView and
		/// string data are refused. KeyState bits: 4 Shift, 8 Ctrl, 32 Alt, and 40 is Ctrl+Alt.
		/// Shift with Move allowed gives Move and mode 2, Ctrl gives Copy and mode 1, and a plain
		/// drag where Move is allowed shows Copy with mode 1. For example, an unmodified drag from
		/// the shell offering Copy|Move|Link gives Copy and dState 1.
		/// </summary>
		private void fex_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			foreach (string format in e.Data.GetFormats()) 
			{
				if (format.Equals("System.Windows.Forms.ListView+SelectedListViewItemCollection"))
				{
					// we can't process the objects you're dragging, so bail
					e.Effect = DragDropEffects.None;
					return;
				} 
			} 
			if (fex != null && fex.Enabled)
			{
				if (e.Data.GetDataPresent(typeof(string))) 
				{
					dState = 0;
					e.Effect = DragDropEffects.None;
				} 
				else if ((e.KeyState & 40) == 40 && (e.AllowedEffect & DragDropEffects.Link) == DragDropEffects.Link ) 
				{
					dState = 0;
					e.Effect = DragDropEffects.None;
				} 
				else if ((e.KeyState & 32) == 32 && (e.AllowedEffect & DragDropEffects.Link) == DragDropEffects.Link) 
				{			
					//ignore alt
					dState = 0;
					e.Effect = DragDropEffects.None;
				} 
				else if ((e.KeyState & 4) == 4 && (e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move) 
				{			
					e.Effect = DragDropEffects.Move;
					dState = 2; //shift
				} 
				else if ((e.KeyState & 8) == 8 && (e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy) 
				{			
					e.Effect = DragDropEffects.Copy;
					dState = 1; //ctrl
				} 
				else if ((e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move) 
				{		
					e.Effect = DragDropEffects.Copy;
					dState = 1;
				} 
				else 
				{			
					dState = 0;
					e.Effect = DragDropEffects.None;
					return;			
				}
				// The dropped paths are read here rather than at drop time; fex_DragDrop only
				// starts handleDeposit, which uses this field and dState.
				depositFiles = (String[])e.Data.GetData(DataFormats.FileDrop);
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		}

		/// <summary>
		/// The deposit work runs on a new thread so the drop returns at once. It uses the
		/// depositFiles and dState captured at drag enter.
		/// </summary>
		private void fex_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			ThreadStart t = new ThreadStart(handleDeposit);
			Thread tt = new Thread(t);
			tt.Start();
		}

		private void fdialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
		{
			wppfile.Text = fdialog.FileName;
		}

		/// <summary>
		/// Enter (char 13) in either PIN box submits the form just like the button.
		/// </summary>
		private void pin_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (e.KeyChar == Convert.ToChar(13))
			{
				processCfgClick();
			}
		}

		private void rPin_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			pin_KeyPress(sender, e);
		}

		/// <summary>
		/// Opens the file picker in the folder of the saved data-file path, or else in the
		/// application's startup folder. fdialog_FileOk copies the chosen path into the text box.
		/// </summary>
		private void file_Click(object sender, System.EventArgs e)
		{
			RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\WELVEVEL\\" + regkeyName, true);
			object objVal = key.GetValue("wppPath");
			bool exDat = File.Exists(Application.StartupPath + "\\" + wppDatName);
			if (objVal != null && objVal.ToString() != "")
			{
				FileInfo f = new FileInfo(objVal.ToString());
				fdialog.InitialDirectory = f.DirectoryName;
			}
			else
			{
				if (exDat)
				{
					fdialog.InitialDirectory = Application.StartupPath;
				}
				else
				{
					fdialog.InitialDirectory = Application.StartupPath;
				}
			}
			fdialog.ShowDialog();
		}

		/// <summary>
		/// Handles the one button according to state. Unconfigured: validates the path and both
		/// PINs, saves the path, asks for confirmation, builds the profile store from the chosen
		/// file with the PIN and opens the vault. Locked: checks the PIN against the profile,
		/// counting failures toward a lockout. Every rejection shows a localized message and
		/// recenters it.
		/// </summary>
		private void processCfgClick()
		{
			switch (state)
			{
				case TheVaultState.Unconfigured:
					this.Cursor = Cursors.WaitCursor;
					if (wppfile.Text == "" || pin.Text == "" || rPin.Text == "")
					{
						message.Text = strings.Rows[0]["message1"].ToString();
						// The message label auto-sizes, so its new width is known right after Text
						// is set. In a 260-wide panel a 180-wide message lands at x = 40.
						message.Location = new Point((centerPanel.Width - message.Width) / 2, message.Location.Y);
						this.Cursor = Cursors.Arrow;
						return;
					}

					if (File.Exists(wppfile.Text) == false)
					{
						message.Text = strings.Rows[0]["message2"].ToString();
						message.Location = new Point((centerPanel.Width - message.Width) / 2, message.Location.Y);
						this.Cursor = Cursors.Arrow;
						return;
					}
					try
					{
						// With MaxLength 4, the length check means exactly four characters, and
						// they must parse as an int. Values such as "0042" or "-123" pass.
						if (pin.Text.Length < 4)
						{
							message.Text = strings.Rows[0]["message3"].ToString();
							message.Location = new Point((centerPanel.Width - message.Width) / 2, message.Location.Y);
							this.Cursor = Cursors.Arrow;
							return;
						}
						Convert.ToInt32(pin.Text);
					}
					catch
					{
						message.Text = strings.Rows[0]["message4"].ToString();
						message.Location = new Point((centerPanel.Width - message.Width) / 2, message.Location.Y);
						this.Cursor = Cursors.Arrow;
						return;
					}
					try
					{
						if (rPin.Text.Length < 4)
						{
							message.Text = strings.Rows[0]["message3"].ToString();
							message.Location = new Point((centerPanel.Width - message.Width) / 2, message.Location.Y);
							this.Cursor = Cursors.Arrow;
							return;
						}
						Convert.ToInt32(rPin.Text);
					}
					catch
					{
						message.Text = strings.Rows[0]["message3"].ToString();
						message.Location = new Point((centerPanel.Width - message.Width) / 2, message.Location.Y);
						this.Cursor = Cursors.Arrow;
						return;
					}
					if (pin.Text != rPin.Text)
					{
						message.Text = strings.Rows[0]["message5"].ToString();
						message.Location = new Point((centerPanel.Width - message.Width) / 2, message.Location.Y);
						this.Cursor = Cursors.Arrow;
						return;
					}
					RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\WELVEVEL\\" + regkeyName, true);
					key.SetValue("wppPath", wppfile.Text);
					// Choosing No leaves no data store written, though wppPath is already saved,
					// and the panel stays as it is.
					DialogResult res = MessageBox.Show(this, strings.Rows[0]["message13"].ToString(), strings.Rows[0]["notice"].ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
					if (res == DialogResult.Yes)
					{
						message.Text = strings.Rows[0]["message12"].ToString();
						message.Location = new Point((centerPanel.Width - message.Width) / 2, message.Location.Y);
						bb = new BlackBox(
						34499,
						74383,
						2566139117,
						4621,
						97177081);
						// The profile read from the chosen file gets the new PIN and is written to
						// the .dat file in homeDir. That file is then reloaded through
						// loadDataStore, so this.profile comes from what was written.
						WppDataStore wds = new WppDataStore(bb, wppfile.Text);
						TheVault2DataStore tvs = new TheVault2DataStore(bb, (homeDir + "\\" + datName));
						wds.nLoadDataStore();
						if (wds.state != WppDataStoreState.Error)
						{
							tvs.profile = wds.profile;
							tvs.profile.pinNbr = pin.Text;
							tvs.nSetDataStore();
							if (tvs.state != TheVault2DataStoreState.Error)
							{
								if (loadDataStore((homeDir + "\\" + datName)) == false)
								{
									message.Text = strings.Rows[0]["message6"].ToString();
									message.Location = new Point((centerPanel.Width - message.Width) / 2, message.Location.Y);
								}
								else
								{
									// displayNormalWindow also switches the state to Unlocked and
									// starts the desktop watcher.
									displayNormalWindow();
								}
							}
							else
							{
								message.Text = strings.Rows[0]["message7"].ToString();
								message.Location = new Point((centerPanel.Width - message.Width) / 2, message.Location.Y);
								this.Cursor = Cursors.Arrow;
								return;
							}
						}
						else
						{
							message.Text = strings.Rows[0]["message8"].ToString();
							message.Location = new Point((centerPanel.Width - message.Width) / 2, message.Location.Y);
							this.Cursor = Cursors.Arrow;
							return;
						}
					}
					this.Cursor = Cursors.Arrow;
					break;
				case TheVaultState.Locked:
					if (pin.Text == "")
					{
						message.Text = strings.Rows[0]["message9"].ToString();
						message.Location = new Point((centerPanel.Width - message.Width) / 2, message.Location.Y);
						return;
					}
					try
					{
						if (pin.Text.Length < 4)
						{
							message.Text = strings.Rows[0]["message4"].ToString();
							message.Location = new Point((centerPanel.Width - message.Width) / 2, message.Location.Y);
							return;
						}
						Convert.ToInt32(pin.Text);
					}
					catch
					{
						message.Text = strings.Rows[0]["message4"].ToString();
						message.Location = new Point((centerPanel.Width - message.Width) / 2, message.Location.Y);
						return;
					}
					// The PIN is compared as plain text with the pinNbr stored in the loaded
					// profile.
					if (pin.Text != profile.pinNbr)
					{
						this.loginError += 1;
						// On the third wrong PIN: with two lockouts already done the form is
						// disposed, otherwise a lockout starts. Trace: three misses gives lockOuts
						// 1, three more gives 2, and the next three dispose. The state here is
						// still Locked, so Dispose is not blocked.
						if (this.loginError >= 3)
						{
							if (lockOuts >= 2)
							{
								this.Dispose(true);
							}
							else
							{
								// The lockout runs on its own thread so its six-minute sleep does
								// not freeze the window.
								ThreadStart t = new ThreadStart(this.lockOut);
								Thread tt = new Thread(t);
								tt.Start();
							}
						}
						else
						{
							message.Text = strings.Rows[0]["message10"].ToString();
							message.Location = new Point((centerPanel.Width - message.Width) / 2, message.Location.Y);
						}
					}
					else
					{
						state = TheVaultState.Unlocked;
						this.displayNormalWindow();
					}
					break;
			}
		}

		/// <summary>
		/// Restores the window hidden by the minimize-to-tray logic in thevault2_Resize and removes
		/// the tray icon.
		/// </summary>
		private void nIcon_DoubleClick(object sender, System.EventArgs e)
		{
			this.Show();
			nIcon.Visible = false;
			this.WindowState = System.Windows.Forms.FormWindowState.Normal;
		}

		/// <summary>
		/// The dialog is kept until aboutDlg_Closing clears it, so each open after a close creates
		/// a new one.
		/// </summary>
		private void about_Click(object sender, System.EventArgs e)
		{
			if (aboutDlg == null)
			{
				aboutDlg = new AboutDialog();
			}
			aboutDlg.Closing += new System.ComponentModel.CancelEventHandler(aboutDlg_Closing);
			aboutDlg.StartPosition = FormStartPosition.CenterParent;
			aboutDlg.ShowDialog(this);
		}

		private void aboutDlg_Closing(object sender, CancelEventArgs e)
		{
			aboutDlg = null;
		}

		private void helpItm_Click(object sender, System.EventArgs e)
		{
            showHelpDoc();
		}

        /// <summary>
        /// Looks for the help file beside the executable; if it is missing, a localized error is
        /// shown instead.
        /// </summary>
        private void showHelpDoc()
        {
            if (System.IO.File.Exists(Application.StartupPath + "\\The Vault2 PE.chm"))
            {
                Help.ShowHelp(this, Application.StartupPath + "\\The Vault2 PE.chm");
            }
            else
            {
                MessageBox.Show(this, strings.Rows[0]["vmain_error_1"].ToString(), strings.Rows[0]["error"].ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

		private void settings_Click(object sender, System.EventArgs e)
		{
			if (sd == null)
			{
				sd = new SettingsDialog(this.data);
			}
			sd.Closing += new System.ComponentModel.CancelEventHandler(sd_Closing);
			sd.StartPosition = FormStartPosition.CenterParent;
			sd.ShowDialog(this);
		}

        private void mvd_Closing(object sender, CancelEventArgs e)
        {
            mvd = null;
        }

		private void sd_Closing(object sender, CancelEventArgs e)
		{
			sd = null;
		}

        /// <summary>
        /// Runs after the vault has been moved. prepareBaseDirs rereads vaultDir, runInitSteps
        /// restarts the watcher and recomputes pcCode, and a new explorer replaces the one
        /// MoveVaultPrep dropped. openTheVaultPanel then enables it; the saved splitter and folder
        /// are not reapplied because splitSet is already true.
        /// </summary>
        public void MoveVaultComplete()
        {
            prepareBaseDirs();
            runInitSteps();
            PerformFileExplorerInitOperation();
            this.openTheVaultPanel();
            fex.Focus();
        }
        
        /// <summary>
        /// Opens the profile data file with bb, creating bb with fixed arguments if needed. If the
        /// store reports an older format it is converted first. It returns false on any Error state
        /// or failed load, and replaces this.profile only on success. Exceptions from the store are
        /// not caught here; the constructor's catch handles them at start-up.
        /// </summary>
        public bool loadDataStore(string datFile)
		{
			bool res = false;
			TheVault2DataStore vs = null;
            if (bb == null)
            {
                bb = new BlackBox(
                34499,
                74383,
                2566139117,
                4621,
                97177081);
            }
            vs = new TheVault2DataStore(bb, datFile);
			if (vs.ConversionNeeded())
			{
				vs.ConvertDatFile();
				if (vs.state == TheVault2DataStoreState.Error)
				{
					return false;
				}
			}
			res = vs.nLoadDataStore();
			if (vs.state == TheVault2DataStoreState.Error)
			{
				return false;
			}
			if (res == false)
			{
				return false;
			}
			this.profile = vs.profile;
			return true;
		}

		#region create code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// While LockedOut neither the components nor the base form are disposed, so every
			// Dispose(true) call is ignored during a lockout.
			if (state != TheVaultState.LockedOut)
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
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Builds the whole window in one pass, so state, trial and uses must be settled first. It
		/// creates resources, fonts and the delegates, titles the form with the deposits left in
		/// trial mode, and unless Unlocked adds a state-specific panel: path and PIN fields, a PIN
		/// box on an image, or a message with Close. It applies registry settings, then builds
		/// menus, status bar, the hidden explorer and both tabs, or only File/Exit when strings are
		/// missing.
		/// </summary>
		private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ImageHash = new System.Collections.Hashtable();
            this.iList = new System.Windows.Forms.ImageList();
            rm = new System.Resources.ResourceManager(rsrcName, this.GetType().Assembly);
            this.Icon = (Icon)rm.GetObject("icon");
            bft = new Font("Arial", 9, FontStyle.Bold);
            ft = new Font("Arial", 9, FontStyle.Regular);
            this.delPrepDepProgBar = new DelegatePrepDepositProgBar(prepDepProgBar);
            this.delPrepDepProgBarStep = new DelegatePrepDepositProgBarStep(prepDepProgBarStep);
            this.delSetDepProgBar = new DelegateSetDepositProgBar(setDepProgBar);
            this.delHideDepProgBar = new DelegateHideDepositProgBar(hideDepProgBar);
            this.delShowDepProgBar = new DelegateShowDepositProgBar(showDepProgBar);
            this.delIncDepProgBar = new DelegateIncrementDepositProgBar(incDepProgBar);
            this.delSetDepStatBar = new DelegateSetDepositStatBar(setDepStatBar);
            this.delHideDepStatBar = new DelegateHideDepositStatBar(hideDepStatBar);
            this.delShowDepStatBar = new DelegateShowDepositStatBar(showDepStatBar);
            this.delPrepWitProgBar = new DelegatePrepWithdrawProgBar(prepWitProgBar);
            this.delPrepWitProgBarStep = new DelegatePrepWithdrawProgBarStep(prepWitProgBarStep);
            this.delSetWitProgBar = new DelegateSetWithdrawProgBar(setWitProgBar);
            this.delHideWitProgBar = new DelegateHideWithdrawProgBar(hideWitProgBar);
            this.delShowWitProgBar = new DelegateShowWithdrawProgBar(showWitProgBar);
            this.delIncWitProgBar = new DelegateIncrementWithdrawProgBar(incWitProgBar);
            this.delSetWitStatBar = new DelegateSetWithdrawStatBar(setWitStatBar);
            this.delHideWitStatBar = new DelegateHideWithdrawStatBar(hideWitStatBar);
            this.delShowWitStatBar = new DelegateShowWithdrawStatBar(showWitStatBar);
            this.delAddToDepLView = new DelegateAddFileToDepListView(addFileToDepListView);
            this.delDepRemoveItm = new DelegateDepRemoveItemAt(depRemoveItemAt);
            this.delWithRemoveItm = new DelegateWithRemoveItemAt(withRemoveItemAt);
            this.delHandleDep = new DelegateHandeDeposit(StartProcessingDeposits);
            this.delMoveVaultPrep = new DelegateMoveVaultPrep(MoveVaultPrep);
            this.delMoveVaultComp = new DelegateMoveVaultComplete(MoveVaultComplete);
            this.components = new System.ComponentModel.Container();
            this.MinimumSize = new Size(650, 500);
            if (trial)
            {
                if (uses == 0)
                {
                    this.Text = appName + " (No deposits left)";
                }
                else if (uses == 1)
                {
                    this.Text = appName + " (1 deposit left)";
                }
                else
                {
                    this.Text = appName + " (" + uses.ToString() + " deposits left)";
                }
            }
            else
            {
                this.Text = appName;
            }
            this.Resize += new System.EventHandler(thevault2_Resize);
			int x = this.ClientRectangle.Left + 5;
			int y = 5;
			int yInc = 27;
            if (state != TheVaultState.Unlocked)
            {
                this.cfgPanel = new System.Windows.Forms.Panel();
                this.cfgPanel.Location = new System.Drawing.Point(0, (this.ClientRectangle.Top));
                this.cfgPanel.BackColor = Color.White;
                this.cfgPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
                this.Controls.Add(this.cfgPanel);
                this.cfgPanel.Show();
                x = 5;
                y = 5;
                yInc = 27;
                switch (this.state)
                {
                    case TheVaultState.Unconfigured:
                        this.centerPanel = new System.Windows.Forms.Panel();
                        this.centerPanel.Width = 260;
                        this.centerPanel.Height = 310;
                        this.cfgPanel.Controls.Add(this.centerPanel);
                        this.centerPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                        this.centerPanel.Show();
                        this.st1 = new System.Windows.Forms.Label();
                        this.st1.Font = ft;
                        this.st1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                        this.st1.Text = strings.Rows[0]["config1"].ToString() + "\n\n";
                        this.st1.Text += strings.Rows[0]["config2"].ToString();
                        this.st1.Text += strings.Rows[0]["config3"].ToString() + "\n\n";
                        this.st1.Text += strings.Rows[0]["config4"].ToString();
                        this.centerPanel.Controls.Add(this.st1);
                        this.st1.Location = new System.Drawing.Point(5, 7);
                        this.st1.Width = this.centerPanel.Width - 10;
                        this.st1.Height = 150;
                        this.st1.Show();
                        y = this.centerPanel.Top + 165;
                        x = 5;
                        yInc = 27;
                        this.message = new System.Windows.Forms.Label();
                        this.message.AutoSize = true;
                        this.message.Font = bft;
                        this.message.ForeColor = System.Drawing.Color.Red;
                        this.message.Location = new System.Drawing.Point(x, y);
                        this.centerPanel.Controls.Add(this.message);
                        this.message.Show();
                        y += yInc;
                        this.wppFileLB = new System.Windows.Forms.Label();
                        this.wppFileLB.Text = strings.Rows[0]["wppfilelabel"].ToString();
                        this.wppFileLB.Location = new System.Drawing.Point(x, y + 2);
                        this.centerPanel.Controls.Add(this.wppFileLB);
                        this.wppFileLB.Width = 60;
                        this.wppFileLB.Font = bft;
                        this.wppFileLB.Height = 20;
                        this.wppFileLB.Show();
                        this.wppfile = new System.Windows.Forms.TextBox();
                        this.wppfile.Location = new System.Drawing.Point(x + 65, y);
                        this.wppfile.Size = new System.Drawing.Size(120, 20);
                        this.centerPanel.Controls.Add(this.wppfile);
                        this.wppfile.Show();
                        RegistryKey key = null;
                        key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\WELVEVEL\\" + regkeyName, true);
                        object objVal = key.GetValue("wppPath");
                        bool exDat = File.Exists(Application.StartupPath + "\\" + wppDatName);
                        if (objVal == null || objVal.ToString() == "")
                        {
                            if (exDat)
                            {
                                this.wppfile.Text = Application.StartupPath + "\\" + wppDatName;
                            }
                            else
                            {
                                this.wppfile.Text = "";
                            }
                        }
                        else
                        {
                            this.wppfile.Text = objVal.ToString();
                        }
                        this.fdialog = new OpenFileDialog();
                        this.fdialog.AddExtension = true;
                        this.fdialog.CheckFileExists = true;
                        this.fdialog.DefaultExt = "dat";
                        this.fdialog.FileOk += new System.ComponentModel.CancelEventHandler(this.fdialog_FileOk);
                        this.fdialog.Filter = "Dat files (*.dat)|*.dat";
                        this.fileBtn = new System.Windows.Forms.Button();
                        this.fileBtn.Width = 45;
                        this.fileBtn.Text = strings.Rows[0]["filebutton"].ToString();
                        this.fileBtn.Location = new System.Drawing.Point(x + 190, y - 2);
                        this.fileBtn.Click += new System.EventHandler(this.file_Click);
                        this.fileBtn.BackColor = this.BackColor;
                        this.centerPanel.Controls.Add(this.fileBtn);
                        this.fileBtn.Show();
                        y += yInc;
                        this.pinLB = new System.Windows.Forms.Label();
                        this.pinLB.Text = strings.Rows[0]["pin"].ToString();
                        this.pinLB.Location = new System.Drawing.Point(x, y + 2);
                        this.centerPanel.Controls.Add(this.pinLB);
                        this.pinLB.Width = 50;
                        this.pinLB.Font = bft;
                        this.pinLB.Height = 20;
                        this.pinLB.Show();
                        this.pin = new System.Windows.Forms.TextBox();
                        this.pin.Location = new System.Drawing.Point(x + 85, y);
                        this.pin.Size = new System.Drawing.Size(60, 20);
                        this.pin.PasswordChar = '*';
                        this.pin.MaxLength = 4;
                        this.centerPanel.Controls.Add(this.pin);
                        this.pin.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.pin_KeyPress);
                        this.pin.Show();
                        y += yInc;
                        this.rPinLB = new System.Windows.Forms.Label();
                        this.rPinLB.Text = strings.Rows[0]["repin"].ToString();
                        this.rPinLB.Location = new System.Drawing.Point(x, y + 2);
                        this.centerPanel.Controls.Add(this.rPinLB);
                        this.rPinLB.Width = 80;
                        this.rPinLB.Font = bft;
                        this.rPinLB.Height = 20;
                        this.rPinLB.Show();
                        this.rPin = new System.Windows.Forms.TextBox();
                        this.rPin.Location = new System.Drawing.Point(x + 85, y);
                        this.rPin.Size = new System.Drawing.Size(60, 20);
                        this.rPin.PasswordChar = '*';
                        this.rPin.MaxLength = 4;
                        this.centerPanel.Controls.Add(this.rPin);
                        this.rPin.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.rPin_KeyPress);
                        this.rPin.Show();
                        y += yInc;
                        this.cfg = new System.Windows.Forms.Button();
                        this.cfg.Text = strings.Rows[0]["configure"].ToString();
                        this.cfg.Width = 80;
                        this.centerPanel.Controls.Add(this.cfg);
                        this.cfg.BackColor = this.BackColor;
                        this.cfg.Location = new System.Drawing.Point((this.centerPanel.Width - this.cfg.Width) / 2, y);
                        this.cfg.Click += new System.EventHandler(this.cfg_Click);
                        break;
                    case TheVaultState.Locked:
                        this.centerPanel = new System.Windows.Forms.Panel();
                        this.centerPanel.Width = 260;
                        this.centerPanel.Height = 90;
                        this.imgPanel = new System.Windows.Forms.Panel();
                        this.imgPanel.Width = 638;
                        this.imgPanel.Height = 428;
                        this.imgPanel.BackgroundImage = (Image)rm.GetObject("add");
                        this.cfgPanel.Controls.Add(this.imgPanel);
                        this.imgPanel.Controls.Add(this.centerPanel);
                        this.centerPanel.BorderStyle = System.Windows.Forms.BorderStyle.None;
                        this.centerPanel.BackColor = System.Drawing.Color.Transparent;
                        this.centerPanel.Show();
                        this.loginError = 0;
                        this.message = new System.Windows.Forms.Label();
                        this.message.AutoSize = true;
                        this.message.Font = bft;
                        this.message.ForeColor = System.Drawing.Color.Red;
                        this.centerPanel.Controls.Add(this.message);
                        this.message.Location = new System.Drawing.Point(20, 10);
                        this.message.Show();
                        y += yInc;
                        x = (this.centerPanel.Width - 90) / 2;
                        this.pinLB = new System.Windows.Forms.Label();
                        this.pinLB.Text = strings.Rows[0]["pin"].ToString();
                        this.pinLB.Location = new System.Drawing.Point(x, y + 2);
                        this.centerPanel.Controls.Add(this.pinLB);
                        this.pinLB.ForeColor = System.Drawing.Color.Black;
                        this.pinLB.Width = 30;
                        this.pinLB.Font = bft;
                        this.pinLB.Height = 20;
                        this.pinLB.Show();
                        this.pin = new System.Windows.Forms.TextBox();
                        this.pin.Location = new System.Drawing.Point(x + 32, y);
                        this.pin.Size = new System.Drawing.Size(60, 20);
                        this.pin.PasswordChar = '*';
                        this.pin.MaxLength = 4;
                        this.pin.BackColor = Color.White;
                        this.centerPanel.Controls.Add(this.pin);
                        this.pin.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.pin_KeyPress);
                        this.pin.Show();
                        y += yInc;
                        this.cfg = new System.Windows.Forms.Button();
                        this.cfg.Text = strings.Rows[0]["unlock"].ToString();
                        this.cfg.Width = 80;
                        this.centerPanel.Controls.Add(this.cfg);
                        this.cfg.BackColor = this.BackColor;
                        this.cfg.Location = new System.Drawing.Point((this.centerPanel.Width - this.cfg.Width) / 2, y);
                        this.cfg.Click += new System.EventHandler(this.cfg_Click);
                        break;
                    case TheVaultState.ConfigError:
                        this.centerPanel = new System.Windows.Forms.Panel();
                        this.centerPanel.Width = 260;
                        this.centerPanel.Height = 280;
                        this.cfgPanel.Controls.Add(this.centerPanel);
                        this.centerPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                        this.centerPanel.Show();
                        this.st1 = new System.Windows.Forms.Label();
                        this.st1.Font = ft;
                        this.st1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                        this.st1.Text = strings.Rows[0]["error1"].ToString();
                        this.st1.Text += strings.Rows[0]["error2"].ToString();
                        this.st1.Text += strings.Rows[0]["error3"].ToString() + "\n\n";
                        this.st1.Text += strings.Rows[0]["error4"].ToString();
                        this.st1.Text += strings.Rows[0]["error5"].ToString();
                        this.st1.Text += strings.Rows[0]["error6"].ToString();
                        this.centerPanel.Controls.Add(this.st1);
                        this.st1.Location = new System.Drawing.Point(5, 7);
                        this.st1.Width = this.centerPanel.Width - 10;
                        this.st1.Height = 210;
                        this.st1.Show();
                        y += this.st1.Bottom + 10;
                        this.cfg = new System.Windows.Forms.Button();
                        this.cfg.Text = strings.Rows[0]["close"].ToString();
                        this.cfg.Width = 80;
                        this.centerPanel.Controls.Add(this.cfg);
                        this.cfg.BackColor = this.BackColor;
                        this.cfg.Location = new System.Drawing.Point((this.centerPanel.Width - this.cfg.Width) / 2, y);
                        this.cfg.Click += new System.EventHandler(this.exit_Click);
                        break;
                    case TheVaultState.StringsMissing:
                        this.centerPanel = new System.Windows.Forms.Panel();
                        this.centerPanel.Width = 260;
                        this.centerPanel.Height = 280;
                        this.cfgPanel.Controls.Add(this.centerPanel);
                        this.centerPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                        this.centerPanel.Show();
                        this.st1 = new System.Windows.Forms.Label();
                        this.st1.Font = ft;
                        this.st1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                        this.st1.Text = "      There has been an error reading your strings.  Perhaps it has been corrupted.";
                        this.st1.Text += "  If you have a backup of your 'strings.xml' restore it to your vault home directory";
                        this.st1.Text += " and attempt to unlock the program.\n\n";
                        this.st1.Text += "      If you do not have any backups of your 'strings.xml' you should uninstall 'The Vault 2' and reinstall it.";
                        this.centerPanel.Controls.Add(this.st1);
                        this.st1.Location = new System.Drawing.Point(5, 5);
                        this.st1.Width = this.centerPanel.Width - 10;
                        this.st1.Height = 210;
                        this.st1.Show();
                        y += this.st1.Bottom + 10;
                        this.cfg = new System.Windows.Forms.Button();
                        this.cfg.Text = "Close";
                        this.cfg.Width = 80;
                        this.centerPanel.Controls.Add(this.cfg);
                        this.cfg.BackColor = this.BackColor;
                        this.cfg.Location = new System.Drawing.Point((this.centerPanel.Width - this.cfg.Width) / 2, y);
                        this.cfg.Click += new System.EventHandler(this.exit_Click);
                        break;
                }
            }
            this.Size = new System.Drawing.Size(650, 500);

            loadRegistryWindowSettings();

            this.menu = new MainMenu();
            this.Menu = this.menu;
            if (state != TheVaultState.StringsMissing)
            {
                this.file = new System.Windows.Forms.MenuItem(strings.Rows[0]["file"].ToString());
                menu.MenuItems.Add(this.file);
                this.exit = new System.Windows.Forms.MenuItem(strings.Rows[0]["exit"].ToString());
                this.exit.Click += new System.EventHandler(this.exit_Click);
                this.file.MenuItems.Add(exit);
                this.edit = new System.Windows.Forms.MenuItem(strings.Rows[0]["edit"].ToString());
                menu.MenuItems.Add(this.edit);
                this.edit.Enabled = false;
                this.options = new System.Windows.Forms.MenuItem(strings.Rows[0]["options"].ToString());
                this.menu.MenuItems.Add(this.options);
                this.options.Enabled = false;
                this.hideMin = new System.Windows.Forms.MenuItem(strings.Rows[0]["hide"].ToString());
                this.options.MenuItems.Add(this.hideMin);
                this.hideMin.Enabled = true;
                this.hideMin.Click += new System.EventHandler(this.hideMin_Click);
                object val = null;
                try
                {
                    RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\WELVEVEL\\" + regkeyName, false);
                    val = key.GetValue("hideMin");
                }
                catch { }

                int tVal = 0;
                if (val != null)
                {
                    tVal = (int)val;
                }

                if (tVal == 0)
                {
                    this.hideMin.Checked = false;
                }
                else
                {
                    this.hideMin.Checked = true;
                }
                this.nIcon = new System.Windows.Forms.NotifyIcon(this.components);
                this.nIcon.Text = strings.Rows[0]["dclick"].ToString();
                this.nIcon.Visible = false;
                this.nIcon.Icon = (Icon)rm.GetObject("icon");
                this.nIcon.DoubleClick += new System.EventHandler(this.nIcon_DoubleClick);
                this.moveTheVaultItm = new System.Windows.Forms.MenuItem(strings.Rows[0]["movethevault"].ToString());
                edit.MenuItems.Add(moveTheVaultItm);
                this.moveTheVaultItm.Click += new System.EventHandler(this.moveTheVaultItm_Click);
                this.moveTheVaultItm.Enabled = false;
                this.settings = new System.Windows.Forms.MenuItem(strings.Rows[0]["settings"].ToString());
                edit.MenuItems.Add(this.settings);
                this.settings.Click += new System.EventHandler(this.settings_Click);
                this.settings.Enabled = false;
                this.withdrawItm = new System.Windows.Forms.MenuItem(strings.Rows[0]["withdrawals"].ToString());
                this.depositItm = new System.Windows.Forms.MenuItem(strings.Rows[0]["deposits"].ToString());
                this.withPauseItm = new System.Windows.Forms.MenuItem(strings.Rows[0]["pause"].ToString());
                this.withPauseItm.Click += new System.EventHandler(this.withPauseItm_Click);
                this.depPauseItm = new System.Windows.Forms.MenuItem(strings.Rows[0]["pause"].ToString());
                this.depPauseItm.Click += new System.EventHandler(this.depPauseItm_Click);
                this.withRemove = new System.Windows.Forms.MenuItem(strings.Rows[0]["remove"].ToString());
                this.withRemove.Click += new System.EventHandler(this.withRemove_Click);
                this.depRemove = new System.Windows.Forms.MenuItem(strings.Rows[0]["remove"].ToString());
                this.depRemove.Click += new System.EventHandler(this.depRemove_Click);
                this.withCheck = new System.Windows.Forms.MenuItem(strings.Rows[0]["check_all"].ToString());
                this.withCheck.Click += new System.EventHandler(this.withCheck_Click);
                this.depCheck = new System.Windows.Forms.MenuItem(strings.Rows[0]["check_all"].ToString());
                this.depCheck.Click += new System.EventHandler(this.depCheck_Click);
                this.withUnCheck = new System.Windows.Forms.MenuItem(strings.Rows[0]["uncheck_all"].ToString());
                this.withUnCheck.Click += new System.EventHandler(this.withUnCheck_Click);
                this.depUnCheck = new System.Windows.Forms.MenuItem(strings.Rows[0]["uncheck_all"].ToString());
                this.depUnCheck.Click += new System.EventHandler(this.depUnCheck_Click);
                this.withdrawItm.MenuItems.AddRange(
                    new System.Windows.Forms.MenuItem[]{this.withPauseItm,
                    new MenuItem("-"),
                    this.withRemove,
                    new MenuItem("-"),
                    this.withCheck,
                    this.withUnCheck});
                this.depositItm.MenuItems.AddRange(
                    new System.Windows.Forms.MenuItem[]{this.depPauseItm,
                    new MenuItem("-"),
                    this.depRemove,
                    new MenuItem("-"),
                    this.depCheck,
                    this.depUnCheck});
                this.withdrawItm.Enabled = false;
                this.depositItm.Enabled = false;
                this.edit.MenuItems.Add(this.withdrawItm);
                this.edit.MenuItems.Add(this.depositItm);
                this.help = new System.Windows.Forms.MenuItem(strings.Rows[0]["help"].ToString());
                this.menu.MenuItems.Add(this.help);
                this.help.Enabled = false;
                this.about = new System.Windows.Forms.MenuItem(strings.Rows[0]["about"].ToString());
                this.help.MenuItems.Add(this.about);
                this.about.Click += new System.EventHandler(this.about_Click);
                this.helpItm = new System.Windows.Forms.MenuItem(strings.Rows[0]["help"].ToString());
                this.help.MenuItems.Add(this.helpItm);
                this.helpItm.Click += new System.EventHandler(this.helpItm_Click);
                this.statBar = new StatusBar();
                this.Controls.Add(statBar);
                this.withdrawStatus = new Label();
                this.withdrawStatus.Location = new Point(10, 5);
                this.withdrawStatus.Width = 200;
                this.withdrawStatus.Height = 15;
                statBar.Controls.Add(this.withdrawStatus);
                this.withdrawStatus.Hide();
                this.depositStatus = new Label();
                this.depositStatus.Location = new Point(10, 5);
                this.depositStatus.Width = 200;
                this.depositStatus.Height = 15;
                this.statBar.Controls.Add(this.depositStatus);
                this.statBar.Width = this.Width;
                this.depositStatus.Show();
                this.statBarPanel = new StatusBarPanel();
                this.statBarPanel.Alignment = HorizontalAlignment.Center;
                this.statBarPanel.Width = this.statBar.Width;
                this.statBar.Panels.Add(statBarPanel);
                this.statBar.ShowPanels = true;
                this.depositProgBar = new ProgressBar();
                statBar.Controls.Add(this.depositProgBar);
                this.depositProgBar.Location = new Point(210, 8);
                this.depositProgBar.Size = new Size(100, 10);
                this.depositProgBar.Hide();
                this.withdrawProgBar = new ProgressBar();
                statBar.Controls.Add(this.withdrawProgBar);
                this.withdrawProgBar.Location = new Point(210, 8);
                this.withdrawProgBar.Size = new Size(100, 10);
                this.withdrawProgBar.Hide();
                switch (this.state)
                {
                    case TheVaultState.Unconfigured:
                        depositStatus.Text = strings.Rows[0]["unconfigured"].ToString();
                        break;
                    case TheVaultState.Locked:
                        depositStatus.Text = strings.Rows[0]["locked"].ToString();
                        break;
                    case TheVaultState.ConfigError:
                        depositStatus.Text = strings.Rows[0]["configerror"].ToString();
                        break;
                }
                
                PerformFileExplorerInitOperation();

                this.wdTabs = new TabControl();
                this.wdTabs.KeyDown += new System.Windows.Forms.KeyEventHandler(this.App_KeyDown);
                wdTabs.Location = new Point(0, fex.Bottom);
                wdTabs.Size = new Size(this.ClientRectangle.Width, 125);
                this.Controls.Add(wdTabs);
                this.wdTabs.SelectedIndexChanged += new System.EventHandler(this.wdTabs_SelectedIndexChanged);
                this.wdTabs.Hide();
                this.deposits = new TabPage(strings.Rows[0]["deposits"].ToString());
                this.wdTabs.TabPages.Add(deposits);
                this.withdrawals = new TabPage(strings.Rows[0]["withdrawals"].ToString());
                this.wdTabs.TabPages.Add(withdrawals);
                this.depName = new System.Windows.Forms.ColumnHeader();
                this.depName.Text = strings.Rows[0]["name"].ToString();
                this.depName.Width = 120;
                this.depSize = new System.Windows.Forms.ColumnHeader();
                this.depSize.Text = strings.Rows[0]["size"].ToString();
                this.depSize.Width = 80;
                this.depCDate = new System.Windows.Forms.ColumnHeader();
                this.depCDate.Text = strings.Rows[0]["creationdate"].ToString();
                this.depCDate.Width = 90;
                this.depMDate = new System.Windows.Forms.ColumnHeader();
                this.depMDate.Text = strings.Rows[0]["modifieddate"].ToString();
                this.depMDate.Width = 90;
                this.depStatus = new System.Windows.Forms.ColumnHeader();
                this.depStatus.Text = strings.Rows[0]["status"].ToString();
                this.depStatus.Width = 100;
                this.withName = new System.Windows.Forms.ColumnHeader();
                this.withName.Text = strings.Rows[0]["name"].ToString();
                this.withName.Width = 120;
                this.withSize = new System.Windows.Forms.ColumnHeader();
                this.withSize.Text = strings.Rows[0]["size"].ToString();
                this.withSize.Width = 80;
                this.withCDate = new System.Windows.Forms.ColumnHeader();
                this.withCDate.Text = strings.Rows[0]["creationdate"].ToString();
                this.withCDate.Width = 90;
                this.withMDate = new System.Windows.Forms.ColumnHeader();
                this.withMDate.Text = strings.Rows[0]["modifieddate"].ToString();
                this.withMDate.Width = 90;
                this.withStatus = new System.Windows.Forms.ColumnHeader();
                this.withStatus.Text = strings.Rows[0]["status"].ToString();
                this.withStatus.Width = 100;
                this.deposit = new ListView();
                this.deposit.View = System.Windows.Forms.View.Details;
                this.deposit.Columns.Clear();
                this.deposit.Columns.Add(this.depName);
                this.deposit.Columns.Add(this.depSize);
                this.deposit.Columns.Add(this.depCDate);
                this.deposit.Columns.Add(this.depMDate);
                this.deposit.Columns.Add(this.depStatus);
                this.deposit.MultiSelect = true;
                this.deposit.CheckBoxes = true;
                this.deposit.Resize += new EventHandler(deposit_Resize);
                this.deposit.FullRowSelect = true;
                this.deposit.SmallImageList = this.iList;
                this.deposit.Location = new Point(0, 0);
                this.deposit.Size = new Size(this.deposits.ClientRectangle.Width, this.deposits.ClientRectangle.Height);
                this.deposit.DragEnter += new System.Windows.Forms.DragEventHandler(this.fex_DragEnter);
                this.deposit.DragDrop += new System.Windows.Forms.DragEventHandler(this.fex_DragDrop);
                this.deposit.AllowDrop = true;
                this.deposits.Controls.Add(deposit);
                this.withdraw = new ListView();
                this.withdraw.View = System.Windows.Forms.View.Details;
                this.withdraw.Columns.Add(this.withName);
                this.withdraw.Columns.Add(this.withSize);
                this.withdraw.Columns.Add(this.withCDate);
                this.withdraw.Columns.Add(this.withMDate);
                this.withdraw.Columns.Add(this.withStatus);
                this.withdraw.MultiSelect = true;
                this.withdraw.FullRowSelect = true;
                this.withdraw.Resize += new EventHandler(withdraw_Resize);
                this.withdraw.SmallImageList = this.iList;
                this.withdraw.CheckBoxes = true;
                this.withdraw.Location = new Point(0, 0);
                this.withdraw.Size = new Size(this.withdrawals.ClientRectangle.Width, this.withdrawals.ClientRectangle.Height);
                this.withdrawals.Controls.Add(withdraw);

                this.Closing += new System.ComponentModel.CancelEventHandler(this.vaultMain_Closing);
            }
            else
            {
                this.file = new System.Windows.Forms.MenuItem("File");
                menu.MenuItems.Add(this.file);
                this.exit = new System.Windows.Forms.MenuItem("Exit");
                this.exit.Click += new System.EventHandler(this.exit_Click);
                this.file.MenuItems.Add(exit);
                thevault2_Resize(this, EventArgs.Empty);
            }
            if (trial)
            {
                this.purchase = new System.Windows.Forms.MenuItem();
                purchase.Text = "Purchase";
                menu.MenuItems.Add(purchase);
                purchase.Click += new System.EventHandler(purchase_Click);
            }
            this.ResumeLayout();
        }
        #endregion
		#endregion

		/// <summary>
		/// Builds a new explorer rooted at rootDir and wires it into the window. The exclusion
		/// tables are keyed by lower-cased full paths, so every lookup must lower-case too. Drops
		/// go to the deposit handlers, the withdrawal menu items and the list view's double click
		/// and Enter go to the withdraw path. It is added hidden and disabled, 125 pixels short of
		/// the client height to leave room for the tabs, until openTheVaultPanel shows it.
		/// </summary>
		private void PerformFileExplorerInitOperation()
		{
            fex = new FileExplorer(strings);
            fex.Location = new Point(ClientRectangle.Left, ClientRectangle.Top);
            fex.AllowDrop = true;
            fex.Enabled = false;
            fex.DragEnter += new System.Windows.Forms.DragEventHandler(this.fex_DragEnter);
            fex.DragOver += new System.Windows.Forms.DragEventHandler(this.fex_DragOver);
            fex.DragDrop += new System.Windows.Forms.DragEventHandler(this.fex_DragDrop);
            fex.Size = new Size(this.ClientRectangle.Width, this.ClientRectangle.Height - 125);
            // Hides the staging folders from view, keeps the vault's structural and staging
            // folders from being deleted, and keeps staging and error folders out of withdrawals.
            // addDirToListView consults the list view's WithdrawDirsExclusion for both queues.
            fex.lview.DisplayDirsExclusion.Add(this.depositDir.ToLower(), 0);
            fex.lview.DisplayDirsExclusion.Add(this.withdrawDir.ToLower(), 0);
            fex.lview.DeleteDirsExclusion.Add(this.errorDir.ToLower(), 0);
            fex.lview.DeleteDirsExclusion.Add(this.depositDir.ToLower(), 0);
            fex.lview.DeleteDirsExclusion.Add(this.withdrawDir.ToLower(), 0);
            fex.lview.DeleteDirsExclusion.Add(this.homeDir.ToLower(), 0);
            fex.lview.DeleteDirsExclusion.Add(this.rootDir.ToLower(), 0);
            fex.lview.DeleteFilesExclusion.Add(this.depositDir.ToLower(), 0);
            fex.lview.DeleteFilesExclusion.Add(this.withdrawDir.ToLower(), 0);
            fex.lview.WithdrawDirsExclusion.Add(this.errorDir.ToLower(), 0);
            fex.lview.WithdrawDirsExclusion.Add(this.depositDir.ToLower(), 0);
            fex.lview.WithdrawDirsExclusion.Add(this.withdrawDir.ToLower(), 0);
            fex.lview.WithdrawFilesExclusion.Add(this.rootDir.ToLower(), 0);
            fex.lview.WithdrawFilesExclusion.Add(this.errorDir.ToLower(), 0);
            fex.lview.ManipulateItemsExclusion.Add(this.rootDir.ToLower(), 0);
            fex.lview.ManipulateItemsExclusion.Add(this.errorDir.ToLower(), 0);
            fex.dtree.DisplayDirsExclusion.Add(this.depositDir.ToLower(), 0);
            fex.dtree.DisplayDirsExclusion.Add(this.withdrawDir.ToLower(), 0);
            fex.dtree.DisplayDirsExclusion.Add(this.homeDir.ToLower(), 0);
            fex.dtree.DisplayDirsExclusion.Add(this.rootDir.ToLower(), 0);
            fex.dtree.DeleteDirsExclusion.Add(this.errorDir.ToLower(), 0);
            fex.dtree.DeleteDirsExclusion.Add(this.depositDir.ToLower(), 0);
            fex.dtree.DeleteDirsExclusion.Add(this.withdrawDir.ToLower(), 0);
            fex.dtree.DeleteDirsExclusion.Add(this.homeDir.ToLower(), 0);
            fex.dtree.DeleteDirsExclusion.Add(this.rootDir.ToLower(), 0);
            fex.dtree.WithdrawDirsExclusion.Add(this.errorDir.ToLower(), 0);
            fex.dtree.WithdrawDirsExclusion.Add(this.depositDir.ToLower(), 0);
            fex.dtree.WithdrawDirsExclusion.Add(this.withdrawDir.ToLower(), 0);
            fex.dtree.withdrawal.Click += new EventHandler(this.withdrawal_Click_Tree);
            fex.dtree.tree.KeyDown += new System.Windows.Forms.KeyEventHandler(this.App_KeyDown);
			fex.lview.withdrawal.Click += new System.EventHandler(this.withdrawal_Click_Lview);
			fex.lview.DoubleClick += new System.EventHandler(this.lview_DoubleClick);
			fex.lview.lview.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lview_KeyDown);
            fex.init(rootDir);
            this.Controls.Add(fex);
			fex.Hide();
		}

        /// <summary>
        /// Reads strings.xml from the current working directory and keeps its first table. Every UI
        /// text is read from Rows[0] by column name, so that row must hold every column used. A
        /// missing file returns false quietly, and a read error shows a message box and returns
        /// false.
        /// </summary>
        private bool loadStrings()
        {
            data = null;
            try
            {
                if (System.IO.File.Exists(".\\strings.xml"))
                {
                    data = new System.Data.DataSet();
                    data.ReadXml(".\\strings.xml");
                    strings = data.Tables[0];
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception er)
            {
                System.Windows.Forms.MessageBox.Show(this, "Could not load strings.xml!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Runs on its own thread. It disables the button and the File menu and sets LockedOut,
        /// which makes exit and Dispose do nothing. It then sleeps for LOCKOUTTICKS, clears the
        /// error count, counts the lockout and re-enables the controls.
        /// </summary>
        private void lockOut()
        {
            this.cfg.Enabled = false;
            this.file.Enabled = false;
            state = TheVaultState.LockedOut;
            message.Text = strings.Rows[0]["message11"].ToString();
            this.message.Location = new System.Drawing.Point((centerPanel.Width - message.Width) / 2, message.Location.Y);
            Thread.Sleep(LOCKOUTTICKS);
            this.loginError = 0;
            lockOuts += 1;
            state = TheVaultState.Locked;
            cfg.Enabled = true;
            this.file.Enabled = true;
        }

        /// <summary>
        /// Order matters: the login panel goes first, then the vault UI is shown, the state and
        /// counters are reset, and runInitSteps computes pcCode and starts the watcher. pcCode must
        /// be set before any deposit or withdrawal runs.
        /// </summary>
        private void displayNormalWindow()
        {
            closeConfigurationPanel();
            openTheVaultPanel();
            this.state = TheVaultState.Unlocked;
            lockOuts = 0;
            loginError = 0;
            runInitSteps();
        }

        /// <summary>
        /// Removes the login panel and drops every reference to its controls. After this, message,
        /// pin and cfg are null, so the configure and lockout paths cannot run again.
        /// </summary>
        private void closeConfigurationPanel()
        {
            this.cfgPanel.Hide();
            this.Controls.Remove(cfgPanel);
            cfgPanel = null;
            centerPanel.Hide();
            this.Controls.Remove(centerPanel);
            centerPanel = null;
            st1 = null;
            wppFileLB = null;
            wppfile = null;
            fileBtn = null;
            pinLB = null;
            rPinLB = null;
            pin = null;
            rPin = null;
            cfg = null;
            message = null;
            fdialog = null;
        }

        /// <summary>
        /// Enables the menus and the explorer. Only on the first call does it restore the saved
        /// folder focus and splitter position; every call applies the cached column widths and view
        /// type, shows the tabs and sets the status text.
        /// </summary>
        private void openTheVaultPanel()
        {
            edit.Enabled = true;
            help.Enabled = true;
            settings.Enabled = true;
            withdrawItm.Enabled = true;
            depositItm.Enabled = true;
            moveTheVaultItm.Enabled = true;
            options.Enabled = true;
            fex.Enabled = true;
            if (!splitSet)
            {
                splitSet = true;
                if (focusFolder != "")
                {
                    fex.dtree.SetNode(focusFolder);
                    fex.lview.SetDirectory(fex.dtree.tree.LocalSelectedNode.dir);
                }
                fex.split.Focus();
                if (splitPos != -1)
                {
                    fex.split.SplitPosition = splitPos;
                 }
            }
		    fex.lview.lview.Focus();
            fex.lview.nameColWidth = nameColWidth;
            fex.lview.sizeColWidth = sizeColWidth;
            fex.lview.typeColWidth = typeColWidth;
            fex.lview.modifiedColWidth = modifiedColWidth;
            fex.lview.SetViewType(viewType);
            fex.Show();
            fex.Focus();
			// Called on the UI thread, so Invoke runs the delegate synchronously; the same code
			// also works from a worker.
			cApp.Invoke(cApp.delSetDepStatBar, new Object[] {"Unlocked"});
			cApp.Invoke(cApp.delShowDepStatBar);
            wdTabs.Show();
			deposits.Show();
			withdrawals.Show();
        }

        /// <summary>
        /// Releases the explorer, then moves any files left in the deposit and withdraw staging
        /// folders to errorDir. A name collision gets a counter: report.txt becomes "report
        /// (1).txt", then "report (2).txt". A failure on one file is ignored and the rest continue.
        /// </summary>
        private void cleanUpWorkDirs()
        {
            if (fex != null)
            {
                fex.dtree.CloseTree();
                fex.dtree.tree = null;
                fex.dtree = null;
                fex.lview = null;
                fex = null;
            }
            string[] temp = Directory.GetFiles(depositDir);
            int len = temp.Length;
            string tmpStr = "";
            int cnt = 0;
            string prefix = "";
            string suffix = "";
            for (int i = 0; i < len; i++)
            {
                try
                {
                    tmpStr = errorDir + "\\" + Path.GetFileName(temp[i]);
                    prefix = Path.GetFileNameWithoutExtension(temp[i]);
                    suffix = Path.GetExtension(temp[i]);
                    cnt = 0;
                    while (File.Exists(tmpStr))
                    {
                        cnt += 1;
                        tmpStr = errorDir + "\\" + prefix + " (" + cnt + ")" + suffix;
                    }
                    File.Move(temp[i], tmpStr);
                }
                catch { }
            }
            temp = Directory.GetFiles(withdrawDir);
            len = temp.Length;
            tmpStr = "";
            cnt = 0;
            prefix = "";
            suffix = "";
            for (int i = 0; i < len; i++)
            {
                try
                {
                    tmpStr = errorDir + "\\" + Path.GetFileName(temp[i]);
                    prefix = Path.GetFileNameWithoutExtension(temp[i]);
                    suffix = Path.GetExtension(temp[i]);
                    cnt = 0;
                    while (File.Exists(tmpStr))
                    {
                        cnt += 1;
                        tmpStr = errorDir + "\\" + prefix + " (" + cnt + ")" + suffix;
                    }
                    File.Move(temp[i], tmpStr);
                }
                catch { }
            }
        }

        /// <summary>
        /// Stops the watcher through its running flag and Abort, and aborts the deposit and
        /// withdraw threads. Each step has its own try, so one failure does not skip the others.
        /// Files left half-written in staging are swept into errorDir by cleanUpWorkDirs on exit.
        /// </summary>
        private void killThreads()
        {
            try
            {
                if (dSw != null)
                {
                    dSw.running = false;
                }
                if (dSwThrd != null)
                {
                    dSwThrd.Abort();
                }
            }
            catch { }
            try
            {
                if (depThrd != null)
                {
                    depThrd.Abort();
                }
            }
            catch { }
            try
            {
                if (withThrd != null)
                {
                    withThrd.Abort();
                }
            }
            catch { }
        }

        /// <summary>
        /// pcCode is the sum of the character codes of the user name, the machine name and the
        /// profile's cpuId. For user "ab" (97+98), machine "C" (67) and cpuId "1" (49) it is 311.
        /// Because Encrypt stores it and Decrypt rejects mismatches, a file deposited under one
        /// combination cannot be withdrawn under another. Any previous desktop watcher is stopped
        /// before a new one starts on deskDirDp.
        /// </summary>
        private void runInitSteps()
        {
            char[] arr = Environment.UserName.ToCharArray();
            int ii = 0;
            pcCode = 0;
            for (ii = 0; ii < arr.Length; ii++)
            { pcCode += arr[ii]; }
            arr = Environment.MachineName.ToCharArray();
            for (ii = 0; ii < arr.Length; ii++)
            { pcCode += arr[ii]; }
            arr = profile.cpuId.ToCharArray();
            for (ii = 0; ii < arr.Length; ii++)
            { pcCode += arr[ii]; }
            if (deskDirDp != "")
            {
                if (dSw != null)
                {
                    dSw.running = false;
                }
                if (dSwThrd != null)
                {
                    try { dSwThrd.Abort(); }
                    catch { }
                }
                dSw = new depSystemWatcher(this, deskDirDp);
                ThreadStart t = new ThreadStart(dSw.Run);
                dSwThrd = new Thread(t);
                dSwThrd.Start();
            }
        }

        /// <summary>
        /// Linear scan comparing lower-cased full paths of each row's FileInfo tag, so the same
        /// file is never queued twice in one list. Every row's Tag must be a FileInfo.
        /// </summary>
        private bool fileExists(FileInfo file, System.Windows.Forms.ListView lv)
        {
            System.Windows.Forms.ListViewItem lvItm = null;
            System.IO.FileInfo fInf = null;
            System.Collections.IEnumerator e = lv.Items.GetEnumerator();
            while (e.MoveNext())
            {
                lvItm = (System.Windows.Forms.ListViewItem)e.Current;
                fInf = (System.IO.FileInfo)lvItm.Tag;
                if (fInf.FullName.ToLower() == file.FullName.ToLower())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies creation, access and write times from the source to the file at tmpStr, so staged
        /// and final files keep the original timestamps. It throws if that file does not exist.
        /// </summary>
        private void updateAttributes(FileInfo fInf, string tmpStr)
        {
            FileInfo tfInf = new FileInfo(tmpStr);
            tfInf.CreationTime = fInf.CreationTime;
            tfInf.LastAccessTime = fInf.LastAccessTime;
            tfInf.LastWriteTime = fInf.LastWriteTime;
        }

        private void updateAttributes(FileInfo from, FileInfo to)
        {
            to.CreationTime = from.CreationTime;
            to.LastAccessTime = from.LastAccessTime;
            to.LastWriteTime = from.LastWriteTime;
        }

        /// <summary>
        /// Keeps the thread in depThrd so killThreads can abort it.
        /// </summary>
        private void runProcessDeposits()
        {
            ThreadStart ts = new ThreadStart(processDeposits);
            depThrd = new Thread(ts);
            depThrd.Start();
        }

        /// <summary>
        /// Streams the source in 4096-byte reads into the compressor writing fileName. Progress is
        /// bytes read * 100 / length, so 8192 of 16384 shows 50; an empty file never enters the
        /// loop. While paused it sleeps in 100 ms steps and returns false if a cancel arrives. Any
        /// error shows a localized message and returns false.
        /// </summary>
        private bool Compress(string fileName, FileInfo fInf)
        {
            CompressionRoutine cr = null;
            FileStream fs = null;
            byte[] buffer = null;
            int bytesRead;
            long readLong = 0;
            long length = 0;
            try
            {
                buffer = new byte[4096];
                length = fInf.Length;
                cr = new SharpZipper();
                cr.init(CompressType.Compress, fileName);
                fs = File.OpenRead(fInf.FullName);
                // Status text is cut to the first 50 characters of the name so it fits the
                // 200-pixel label.
                if (fInf.Name.Length < 50)
                {
                    cApp.Invoke(cApp.delSetDepStatBar, new Object[] { "Compressing: " + fInf.Name });
                }
                else
                {
                    cApp.Invoke(cApp.delSetDepStatBar, new Object[] { "Compressing: " + fInf.Name.Substring(0, 50) });
                }
                cApp.Invoke(cApp.delPrepDepProgBar, new Object[] {100});
                while ((bytesRead = fs.Read(buffer, 0, buffer.Length)) > 0)
                {
                    while (depPause)
                    {
                        if (depCancel)
                        {
                            depCancel = false;
                            return false;
                        }
                        System.Threading.Thread.Sleep(100);
                    }
                    cr.write(buffer, 0, bytesRead);
                    readLong += bytesRead;
                    cApp.Invoke(cApp.delSetDepProgBar, new Object[] {(int)(readLong * 100 / length)});
                }
                fs.Close();
                cr.close();
                cApp.Invoke(cApp.delSetDepStatBar, new Object[] {""});
                return true;
            }
            catch (Exception er)
            {
                cApp.Invoke(cApp.delSetDepStatBar, new Object[] { "" });
                try { fs.Close(); }
                catch { }
                try { cr.close(); }
                catch { }
                MessageBox.Show(this, (strings.Rows[0]["vmain_error_2"] + fInf.FullName + "."), strings.Rows[0]["error"].ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }


        /// <summary>
        /// Writes the deposit file format: an encoded encryption-type code, bytes 21 and 1, an
        /// encoded pcCode, then for each chunk the int 99, the chunk length and the encoded chunk.
        /// Decrypt reads exactly this layout, so any change must be mirrored there. Each chunk
        /// passes through matrixEncode, so the encoder counters must be reset before the call.
        /// </summary>
        private bool Encrypt(string fileName, FileInfo fInf)
        {
            long readLong = 0;
            long length = 0;
            byte[] buffer = null;
            int bytesRead;
            StreamReader sr = null;
            BinaryReader br = null;
            StreamWriter sw = null;
            BinaryWriter bw = null;
            byte[] myByteArray = null;
            try
            {
                buffer = new byte[4096];
                sr = new System.IO.StreamReader(fInf.FullName);
                br = new System.IO.BinaryReader(sr.BaseStream);
                if (fInf.Name.Length < 50)
                {
                    cApp.Invoke(cApp.delSetDepStatBar, new Object[] { "Encoding: " + fInf.Name });
                }
                else
                {
                    cApp.Invoke(cApp.delSetDepStatBar, new Object[] { "Encoding: " + fInf.Name.Substring(0, 50) });
                }
                cApp.Invoke(cApp.delPrepDepProgBar, new Object[] { 100 });
                sw = new System.IO.StreamWriter(fileName);
                bw = new System.IO.BinaryWriter(sw.BaseStream);
                // Type codes: Aes64 0, Aes128 1, Aes256 2, and anything else 0. Decrypt maps them
                // back to the matrix key size.
                switch (currentEncryption)
                {
                    case EncryptionType.Aes64:
                        bw.Write(bb.encode(System.BitConverter.GetBytes(0)));
                        break;
                    case EncryptionType.Aes128:
                        bw.Write(bb.encode(System.BitConverter.GetBytes(1)));
                        break;
                    case EncryptionType.Aes256:
                        bw.Write(bb.encode(System.BitConverter.GetBytes(2)));
                        break;
                    default:
                        bw.Write(bb.encode(System.BitConverter.GetBytes(0)));
                        break;
                }
                // Decrypt skips these two bytes without checking them.
                bw.Write((byte)21);
                bw.Write((byte)1);// version
                // Binds the file to the pcCode computed in runInitSteps; Decrypt returns false
                // when its own value differs.
                bw.Write(bb.encode(System.BitConverter.GetBytes(pcCode)));
                length = br.BaseStream.Length;
                readLong = 0;
                myByteArray = null;
                while ((bytesRead = br.Read(buffer, 0, buffer.Length)) > 0)
                {
                    while (depPause)
                    {
                        if (depCancel)
                        {
                            depCancel = false;
                            return false;
                        }
                        System.Threading.Thread.Sleep(100);
                    }
                    // The last short read shrinks the buffer so only real bytes are encoded. The
                    // next read then returns 0 and ends the loop.
                    if (bytesRead < buffer.Length) Array.Resize(ref buffer, bytesRead);
                    myByteArray = matrixEncode(buffer);
                    // The 99 is written as a 4-byte int marking each record. Decrypt stops with
                    // false on any other value.
                    bw.Write(99);
                    bw.Write(myByteArray.Length);
                    bw.Write(myByteArray);
                    readLong += bytesRead;
                    cApp.Invoke(cApp.delSetDepProgBar, new Object[] { (int)(readLong * 100 / length) });
                }
                try { br.Close(); }
                catch { }
                try { sr.Close(); }
                catch { }
                try { sw.Close(); }
                catch { }
                try { bw.Close(); }
                catch { }
                cApp.Invoke(cApp.delSetDepStatBar, new Object[] { "" });
            }
            catch (Exception er)
            {
                cApp.Invoke(cApp.delSetDepStatBar, new Object[] { "" });
                try { br.Close(); }
                catch { }
                try { sr.Close(); }
                catch { }
                try { sw.Close(); }
                catch { }
                try { bw.Close(); }
                catch { }
                MessageBox.Show(this, (strings.Rows[0]["vmain_error_3"] + fInf.FullName + "."), strings.Rows[0]["error"].ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // An empty source still produces a valid header with no records and counts as success.
            return true;
        }

        /// <summary>
        /// Worker loop over the deposit queue. Each file is compressed (or copied, for archive
        /// types) to depositDir\"a"+name, encoded to a timestamped name in depositDir, and moved
        /// into rootDir\&lt;ext&gt;_docs or other, with " (n)" added on a clash. With mode 2 the
        /// original is deleted; the row is then removed through Invoke. Leftover staging files go
        /// to errorDir. After a removal, i-- and the i++ revisit the same index.
        /// </summary>
        private void processDeposits()
        {
            processingDeposits = true; //set the global so we know we are processing
            cApp.Invoke(cApp.delShowDepProgBar);
            ListViewItemEx lvItm = null;
            FileInfo fInf = null;
            FileInfo zInf = null;
            FileInfo eInf = null;
            string tmpStr = "";
            string suffx = "";
            bool boolRes = false;
            // cnt is re-read at the end of every pass, so rows queued by handleDeposit while this
            // loop runs are processed by this same worker.
            int cnt = deposit.Items.Count;
            int i = 0;
            while (i < cnt)
            {
                try
                {
                    lvItm = (ListViewItemEx)deposit.Items[i];
                    currentDeposit = lvItm.Index;
                    fInf = (FileInfo)lvItm.Tag;
                    #region compress
                    // Files already in an archive format (.zip .bzip .gzip .rar .cab .msi) are
                    // copied rather than compressed. processWithdrawals uses the same list to skip
                    // decompression, so the two lists must stay in sync.
                    if (fInf.Extension.ToLower() != ".zip" && fInf.Extension.ToLower() != ".bzip" && fInf.Extension.ToLower() != ".gzip" && fInf.Extension.ToLower() != ".rar" && fInf.Extension.ToLower() != ".cab" && fInf.Extension.ToLower() != ".msi")
                    {
                        lvItm.status.Text = "Compressing";
                        boolRes = Compress(depositDir + "\\a" + fInf.Name, fInf);
                    }
                    else
                    {
                        boolRes = true;
                        try
                        {
                            if (File.Exists(depositDir + "\\a" + fInf.Name))
                            {
                                File.Delete(depositDir + "\\a" + fInf.Name);
                            }
                        }
                        catch { }
                        try
                        {
                            File.Copy(fInf.FullName, depositDir + "\\a" + fInf.Name, true);
                        }
                        catch
                        {
                            boolRes = false;
                        }
                    }
                    #endregion
                    if (boolRes)
                    {
                        #region encode
                        zInf = new FileInfo(depositDir + "\\a" + fInf.Name);
                        // The staged copy takes the original's times before it is encoded.
                        updateAttributes(fInf, zInf);
                        lvItm.status.Text = "Encoding";
                        // Each file starts the routine sequence from position zero.
                        // processWithdrawals resets the decoder the same way, which is what lets
                        // the chunks decode in order.
                        resetMatrixEncode();
                        // The key size follows currentEncryption, and init feeds the loaded
                        // profile to the matrix.
                        if (encryptUpdate || dMatrix == null)
                        {
                            switch (currentEncryption)
                            {
                                case EncryptionType.Aes64:
                                    dMatrix = new EncrytionMatrix(EncodeType.AES, 64);
                                    break;
                                case EncryptionType.Aes128:
                                    dMatrix = new EncrytionMatrix(EncodeType.AES, 128);
                                    break;
                                case EncryptionType.Aes256:
                                    dMatrix = new EncrytionMatrix(EncodeType.AES, 256);
                                    break;
                                default:
                                    dMatrix = new EncrytionMatrix(EncodeType.AES, 64);
                                    break;
                            }

                            dMatrix.init(profile);
                        }
                        else
                        {
                            encryptUpdate = false;
                        }
                        // Encoded name: the text before the first dot, "_", a 14-digit zero-padded
                        // stamp of year, month, day, hour, minute and second from LastWriteTime,
                        // then the extension. So "report.v2.pdf" becomes "report_<stamp>.pdf" and
                        // drops ".v2". A name without an extension, such as "README", becomes
                        // "README_<stamp>".
                        if (fInf.Extension.Length > 0)
                        {
                            tmpStr = fInf.Name.Substring(0, fInf.Name.IndexOf("."));
                            string tStr = "_";
                            tStr += fInf.LastWriteTime.Year;
                            if ((fInf.LastWriteTime.Month) < 10)
                                tStr += ("0" + fInf.LastWriteTime.Month);
                            else
                                tStr += (fInf.LastWriteTime.Month);
                            if ((fInf.LastWriteTime.Day) < 10)
                                tStr += ("0" + fInf.LastWriteTime.Day);
                            else
                                tStr += fInf.LastWriteTime.Day;
                            if ((fInf.LastWriteTime.Hour) < 10)
                                tStr += ("0" + fInf.LastWriteTime.Hour);
                            else
                                tStr += fInf.LastWriteTime.Hour;
                            if ((fInf.LastWriteTime.Minute) < 10)
                                tStr += ("0" + fInf.LastWriteTime.Minute);
                            else
                                tStr += fInf.LastWriteTime.Minute;
                            if ((fInf.LastWriteTime.Second) < 10)
                                tStr += ("0" + fInf.LastWriteTime.Second);
                            else
                                tStr += fInf.LastWriteTime.Second;
                            tmpStr += (tStr + fInf.Extension);
                        }
                        else
                        {
                            tmpStr = fInf.Name;
                            string tStr = "_";
                            tStr += fInf.LastWriteTime.Year;
                            if ((fInf.LastWriteTime.Month) < 10)
                                tStr += ("0" + fInf.LastWriteTime.Month);
                            else
                                tStr += (fInf.LastWriteTime.Month);
                            if ((fInf.LastWriteTime.Day) < 10)
                                tStr += ("0" + fInf.LastWriteTime.Day);
                            else
                                tStr += fInf.LastWriteTime.Day;
                            if ((fInf.LastWriteTime.Hour) < 10)
                                tStr += ("0" + fInf.LastWriteTime.Hour);
                            else
                                tStr += fInf.LastWriteTime.Hour;
                            if ((fInf.LastWriteTime.Minute) < 10)
                                tStr += ("0" + fInf.LastWriteTime.Minute);
                            else
                                tStr += fInf.LastWriteTime.Minute;
                            if ((fInf.LastWriteTime.Second) < 10)
                                tStr += ("0" + fInf.LastWriteTime.Second);
                            else
                                tStr += fInf.LastWriteTime.Second;
                            tmpStr += tStr;
                        }
                        // The encrypted output goes to depositDir under the stamped name built
                        // above, read from the compressed staging copy.
                        boolRes = Encrypt(depositDir + "\\" + tmpStr, zInf);
                        eInf = new FileInfo(depositDir + "\\" + tmpStr);
                        #endregion
                        if (boolRes)
                        {
                            updateAttributes(fInf, eInf);
                            // The compressed staging copy is no longer needed once encoding has
                            // succeeded.
                            try { File.Delete(zInf.FullName); }
                            catch { }
                            int cNum = 1;
                            string dpFile = "";
                            suffx = "";
                            if (fInf.Extension.Length > 0)
                            {
                                // Destination folder: the extension without its dot plus "_docs"
                                // under rootDir, so ".pdf" goes to pdf_docs. Files without an
                                // extension go to rootDir\other. addFileToListView has already
                                // created the folder.
                                tmpStr = rootDir + "\\" + fInf.Extension.Substring(1) + "_docs\\";
                                dpFile = fInf.Name.Substring(0, fInf.Name.IndexOf("."));
                                string tStr = "_";
                                tStr += fInf.LastWriteTime.Year;
                                if ((fInf.LastWriteTime.Month) < 10)
                                    tStr += ("0" + fInf.LastWriteTime.Month);
                                else
                                    tStr += (fInf.LastWriteTime.Month);
                                if ((fInf.LastWriteTime.Day) < 10)
                                    tStr += ("0" + fInf.LastWriteTime.Day);
                                else
                                    tStr += fInf.LastWriteTime.Day;
                                if ((fInf.LastWriteTime.Hour) < 10)
                                    tStr += ("0" + fInf.LastWriteTime.Hour);
                                else
                                    tStr += fInf.LastWriteTime.Hour;
                                if ((fInf.LastWriteTime.Minute) < 10)
                                    tStr += ("0" + fInf.LastWriteTime.Minute);
                                else
                                    tStr += fInf.LastWriteTime.Minute;
                                if ((fInf.LastWriteTime.Second) < 10)
                                    tStr += ("0" + fInf.LastWriteTime.Second);
                                else
                                    tStr += fInf.LastWriteTime.Second;
                                suffx = tStr + fInf.Extension;
                                tmpStr = tmpStr + dpFile + suffx;
                            }
                            else
                            {
                                tmpStr = rootDir + "\\other\\";
                                dpFile = fInf.Name;
                                string tStr = "_";
                                tStr += fInf.LastWriteTime.Year;
                                if ((fInf.LastWriteTime.Month) < 10)
                                    tStr += ("0" + fInf.LastWriteTime.Month);
                                else
                                    tStr += (fInf.LastWriteTime.Month);
                                if ((fInf.LastWriteTime.Day) < 10)
                                    tStr += ("0" + fInf.LastWriteTime.Day);
                                else
                                    tStr += fInf.LastWriteTime.Day;
                                if ((fInf.LastWriteTime.Hour) < 10)
                                    tStr += ("0" + fInf.LastWriteTime.Hour);
                                else
                                    tStr += fInf.LastWriteTime.Hour;
                                if ((fInf.LastWriteTime.Minute) < 10)
                                    tStr += ("0" + fInf.LastWriteTime.Minute);
                                else
                                    tStr += fInf.LastWriteTime.Minute;
                                if ((fInf.LastWriteTime.Second) < 10)
                                    tStr += ("0" + fInf.LastWriteTime.Second);
                                else
                                    tStr += fInf.LastWriteTime.Second;
                                suffx = tStr;
                                tmpStr = tmpStr + dpFile+suffx;
                            }

                            // On a clash the counter goes between the stamp and the extension:
                            // "report_<stamp> (1).pdf", then " (2)", and so on, until the name is
                            // free.
                            while (File.Exists(tmpStr))
                            {
                                if (fInf.Extension.Length > 0)
                                {
                                    tmpStr = rootDir + "\\" + fInf.Extension.Substring(1) + "_docs\\";
                                    dpFile = fInf.Name.Substring(0, fInf.Name.IndexOf("."));
                                    string tStr = "_";
                                    tStr += fInf.LastWriteTime.Year;
                                    if ((fInf.LastWriteTime.Month) < 10)
                                        tStr += ("0" + fInf.LastWriteTime.Month);
                                    else
                                        tStr += (fInf.LastWriteTime.Month);
                                    if ((fInf.LastWriteTime.Day) < 10)
                                        tStr += ("0" + fInf.LastWriteTime.Day);
                                    else
                                        tStr += fInf.LastWriteTime.Day;
                                    if ((fInf.LastWriteTime.Hour) < 10)
                                        tStr += ("0" + fInf.LastWriteTime.Hour);
                                    else
                                        tStr += fInf.LastWriteTime.Hour;
                                    if ((fInf.LastWriteTime.Minute) < 10)
                                        tStr += ("0" + fInf.LastWriteTime.Minute);
                                    else
                                        tStr += fInf.LastWriteTime.Minute;
                                    if ((fInf.LastWriteTime.Second) < 10)
                                        tStr += ("0" + fInf.LastWriteTime.Second);
                                    else
                                        tStr += fInf.LastWriteTime.Second;
                                    suffx = tStr;
                                    tmpStr = tmpStr + dpFile + suffx + " (" + cNum + ")" + fInf.Extension;
                                }
                                else
                                {
                                    tmpStr = rootDir + "\\other\\";
                                    dpFile = fInf.Name;
                                    string tStr = "_";
                                    tStr += fInf.LastWriteTime.Year;
                                    if ((fInf.LastWriteTime.Month) < 10)
                                        tStr += ("0" + fInf.LastWriteTime.Month);
                                    else
                                        tStr += (fInf.LastWriteTime.Month);
                                    if ((fInf.LastWriteTime.Day) < 10)
                                        tStr += ("0" + fInf.LastWriteTime.Day);
                                    else
                                        tStr += fInf.LastWriteTime.Day;
                                    if ((fInf.LastWriteTime.Hour) < 10)
                                        tStr += ("0" + fInf.LastWriteTime.Hour);
                                    else
                                        tStr += fInf.LastWriteTime.Hour;
                                    if ((fInf.LastWriteTime.Minute) < 10)
                                        tStr += ("0" + fInf.LastWriteTime.Minute);
                                    else
                                        tStr += fInf.LastWriteTime.Minute;
                                    if ((fInf.LastWriteTime.Second) < 10)
                                        tStr += ("0" + fInf.LastWriteTime.Second);
                                    else
                                        tStr += fInf.LastWriteTime.Second;
                                    suffx = tStr;
                                    tmpStr = tmpStr + dpFile + suffx +" (" + cNum + ")";
                                }
                                cNum += 1;
                            }
                            try
                            {
                                // If the move fails, the staging files are sent to errorDir. The
                                // updateAttributes call below then throws on the missing target
                                // and the outer catch reports the file.
                                File.Move(eInf.FullName, tmpStr);
                            }
                            catch
                            {
                                processDepositsCleanup(fInf, zInf, eInf);
                            }
                            updateAttributes(fInf, tmpStr);
                            // Mode 2 comes from a Shift-drag or from addFileToDepListView. Only
                            // then is the original deleted after a successful deposit.
                            if (lvItm.dState == 2)
                            {
                                try { File.Delete(fInf.FullName); }
                                catch 
                                {
                                    processDepositsCleanup(fInf, zInf, eInf);
                                }
                            }
                        }
                        else
                        {
                            processDepositsCleanup(fInf, zInf, eInf);
                        }
                        // The row is removed on the UI thread, and i-- keeps the loop on the row
                        // that moves into this index.
                        if (deposit.Items.Contains(lvItm))
                        {
                            cApp.Invoke(cApp.delDepRemoveItm, new Object[] { i });
                            i--;
                        }
                    }
                    else
                    {
                        processDepositsCleanup(fInf, zInf, eInf);
                        if (deposit.Items.Contains(lvItm))
                        {
                            cApp.Invoke(cApp.delDepRemoveItm, new Object[] { i });
                            i--;
                        }
                    }
                    // Runs after every item. It moves to errorDir any remaining staging file, and
                    // any source still sitting in the desktop deposit folder. Sources outside
                    // those folders are left alone.
                    processDepositsCleanup(fInf, zInf, eInf);
                }
                catch (Exception er)
                {
                    // Any unexpected error cleans up, drops the row and names the file in a
                    // localized message, then the loop continues with the next row.
                    processDepositsCleanup(fInf, zInf, eInf);
                    if (deposit.Items.Contains(lvItm))
                    {
                        cApp.Invoke(cApp.delDepRemoveItm, new Object[] { i });
                        i--;
                    }
                    MessageBox.Show(this, (strings.Rows[0]["vmain_error_7"] + "" + lvItm.Tag + "."), strings.Rows[0]["error"].ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                cnt = deposit.Items.Count;
                i++;
            }
            processingDeposits = false; //reset the global so we know we are finished
            cApp.Invoke(cApp.delSetDepStatBar, new Object[] {""});
            cApp.Invoke(cApp.delHideDepProgBar);
        }

        /// <summary>
        /// Moves each given file into errorDir, replacing a file of the same name there, but only
        /// if it exists and its path contains depositDir (or, for the source, the desktop deposit
        /// folder). The test is a case-sensitive substring match; null arguments are skipped. Every
        /// step swallows its own errors.
        /// </summary>
        private void processDepositsCleanup(FileInfo fInf, FileInfo zInf, FileInfo cInf)
        {
            if (fInf != null && fInf.FullName.IndexOf(depositDir, 0) != -1 && System.IO.File.Exists(fInf.FullName))
            {
                try
                {
                    if (System.IO.File.Exists((errorDir + "\\" + fInf.Name)))
                    {
                        System.IO.File.Delete((errorDir + "\\" + fInf.Name));
                    }
                }
                catch { }
                try
                {
                    System.IO.File.Move(fInf.FullName, (errorDir + "\\" + fInf.Name));
                }
                catch { }
            }
            if (fInf != null && fInf.FullName.IndexOf(deskDirDp, 0) != -1 && System.IO.File.Exists(fInf.FullName))
            {
                try
                {
                    if (System.IO.File.Exists((errorDir + "\\" + fInf.Name)))
                    {
                        System.IO.File.Delete((errorDir + "\\" + fInf.Name));
                    }
                }
                catch { }
                try
                {
                    System.IO.File.Move(fInf.FullName, (errorDir + "\\" + fInf.Name));
                }
                catch { }
            }
            if (zInf != null && zInf.FullName.IndexOf(depositDir, 0) != -1 && System.IO.File.Exists(zInf.FullName))
            {
                try
                {
                    if (System.IO.File.Exists((errorDir + "\\" + zInf.Name)))
                    {
                        System.IO.File.Delete((errorDir + "\\" + zInf.Name));
                    }
                }
                catch { }
                try
                {
                    System.IO.File.Move(zInf.FullName, (errorDir + "\\" + zInf.Name));
                }
                catch { }
            }
            if (cInf != null && cInf.FullName.IndexOf(depositDir, 0) != -1 && System.IO.File.Exists(cInf.FullName))
            {
                try
                {
                    if (System.IO.File.Exists((errorDir + "\\" + cInf.Name)))
                    {
                        System.IO.File.Delete((errorDir + "\\" + cInf.Name));
                    }
                }
                catch { }
                try
                {
                    System.IO.File.Move(cInf.FullName, (errorDir + "\\" + cInf.Name));
                }
                catch { }
            }
        }
            
        /// <summary>
        /// Runs on the drop thread. Each dropped path is queued with the captured drag mode,
        /// directories recursively, unless the trial has no uses left. It then selects the Deposits
        /// tab and starts the worker if none is running; otherwise the running worker picks up the
        /// new rows.
        /// </summary>
        private void handleDeposit()
		{
			FileInfo fInf = null;
			DirectoryInfo dInf = null;
			// The drag mode is copied once so that a later drag cannot change this batch.
			int dds = dState;
			for (int i = 0; i < depositFiles.Length; i++) 
			{	
                if ((!trial) || (trial && uses > 0))
                {
                    if (Directory.Exists(depositFiles[i]))
                    {
                        dInf = new DirectoryInfo(depositFiles[i]);
                        addDirToListView(dInf, deposit, dds);
                    }
                    else
                    {
                        fInf = new FileInfo(depositFiles[i]);
                        addFileToListView(fInf, deposit, dds);
                    }
                }
			} 
            wdTabs.SelectedIndex = 0;
            if (!processingDeposits)
            {
                runProcessDeposits();
            }
        }

        /// <summary>
        /// Bound to delHandleDep. It starts the deposit worker unless one is already running.
        /// </summary>
        public void StartProcessingDeposits()
        {
            if (!processingDeposits)
            {
                runProcessDeposits();
            }
        }

        /// <summary>
        /// Bound to delAddToDepLView. It queues with mode 2, so the source file is deleted after it
        /// is deposited.
        /// </summary>
        public void addFileToDepListView(FileInfo fInf)
        {
            addFileToListView(fInf, deposit, 2);
        }

        /// <summary>
        /// Queues every file under dir and its subfolders, skipping any folder whose lower-cased
        /// path is in the list view's WithdrawDirsExclusion (staging and error folders). The same
        /// rule applies to the deposit and withdraw queues, and files already queued are skipped.
        /// </summary>
        private void addDirToListView(DirectoryInfo dir, ListView lv, int dds)
		{			
			if (fex.lview.WithdrawDirsExclusion.Contains(dir.FullName.ToLower()) == false) 
			{				
				FileInfo[] tFIa = dir.GetFiles();
				DirectoryInfo[] tDIa = dir.GetDirectories();
				for (int i = 0; i < tFIa.Length; i++) 
				{	
					if (fileExists(tFIa[i], lv) == false)
					{
						this.addFileToListView(tFIa[i], lv, dds);
					}				
				} 
				for (int i = 0; i < tDIa.Length; i++) 
				{
					this.addDirToListView(tDIa[i], lv, dds);
				}
			}			
		}

		/// <summary>
		/// Adds one row unless the file is already queued. For the deposit list in trial mode it
		/// runs CheckTrial per file, which consumes a use, and refuses once the trial is over,
		/// updating the title with the count. It makes sure the destination folder exists, sets the
		/// icon, fills Name, Size, Created, Modified and Status "Queued", and stores the FileInfo
		/// in Tag for the workers.
		/// </summary>
		private void addFileToListView(FileInfo fInf, ListView lv, int dds)
		{
			if (fileExists(fInf, lv))
			{
				return;
			}
            if ((trial) && (lv.Equals(deposit)))
            {
                if (ignoreTrial == false)
                {
                    CheckTrial();
                }
                if (trialover)
                {
                    MessageBox.Show("You have NO deposits left.\nYou can purchase The Vault 2 at www.vaultstore.example.", "Notice", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    return;
                }
                if (trial)
                {
                    if (uses == 0)
                    {
                        this.Text = appName + " (No deposits left)";
                    }
                    else if (uses == 1)
                    {
                        this.Text = appName + " (1 deposit left)";
                    }
                    else
                    {
                        this.Text = appName + " (" + uses.ToString() + " deposits left)";
                    }
                }
                else
                {
                    this.Text = appName;
                }
            }
            string tmpStr = "";
			ListViewItemEx item = null;
			Ext ext = null;
			tmpStr = "";
			// ".pdf" becomes "pdf"; a file without an extension leaves tmpStr empty and is routed
			// to "other".
			if (fInf.Extension.IndexOf(".") != -1) 
			{
				tmpStr = fInf.Extension.Substring(1);
			}
			fex.dtree.root.dir.GetDirectories((tmpStr + "_docs"));
			if ((!Directory.Exists((tmpStr + "_docs"))) && (tmpStr.Trim() != "")) 
			{
				tmpStr = tmpStr + "_docs";
				tmpStr = tmpStr.ToLower();
				// CreateSubdirectory on the tree root creates rootDir\pdf_docs (lower-cased),
				// which processDeposits moves finished files into. The call also succeeds when the
				// folder already exists.
				fex.dtree.root.dir.CreateSubdirectory(tmpStr);
			}
			else if (tmpStr.Trim() == "" && (!Directory.Exists("other")))
			{
				fex.dtree.root.dir.CreateSubdirectory("other");
			}
			item = new ListViewItemEx();
            lv.Items.Add(item);
			// The first file of an extension supplies the icon for it, read from that file; later
			// files reuse its index, so all .txt rows show the first .txt file's icon.
			if (!ImageHash.Contains(fInf.Extension)) 
			{
				
				int iPos = iList.Images.Count;
				ImageHash.Add(fInf.Extension, new Ext(fInf.Extension, iPos));
				iList.Images.Add(IconReader.GetFileIcon(fInf.FullName, IconReader.EnumIconSize.Small, false));
                lv.SmallImageList = iList;
				item.ImageIndex = iPos;
			} 
			else
			{
				ext = (Ext)ImageHash[fInf.Extension];
				item.ImageIndex = ext.ImageListPos;
			}
			item.dState = dds;
			// A new ListViewItem already holds its first subitem, so the name is written there and
			// the other columns are appended in header order.
			System.Collections.IEnumerator e = item.SubItems.GetEnumerator();
			e.MoveNext();
			System.Windows.Forms.ListViewItem.ListViewSubItem lvsi = (System.Windows.Forms.ListViewItem.ListViewSubItem)e.Current;
			lvsi.Text = fInf.Name; 
			item.SubItems.Add(new System.Windows.Forms.ListViewItem.ListViewSubItem(item, DirectoryListView.ConvertSize(fInf.Length)));
			item.SubItems.Add(new System.Windows.Forms.ListViewItem.ListViewSubItem(item, fInf.CreationTime.ToShortDateString()));
			item.SubItems.Add(new System.Windows.Forms.ListViewItem.ListViewSubItem(item, fInf.LastWriteTime.ToShortDateString()));
			// The status subitem is kept on the item so workers can change its text, for example
			// to "Compressing" or "Decoding".
			item.status = new System.Windows.Forms.ListViewItem.ListViewSubItem(item, "Queued");
			item.SubItems.Add(item.status);
			item.Tag = fInf;
			item.size = fInf.Length;
        }

        /// <summary>
        /// Wraps a position around profile.data by repeated subtraction. With a length of 10,
        /// position 23 becomes 13 and then 3. An empty profile.data never reaches the base case.
        /// </summary>
        private char getMatrixVal(int pos)
        {
            if (pos >= profile.data.Length)
            {
                return getMatrixVal(pos - profile.data.Length);
            }
            else
            {
                return profile.data[pos];
            }
        }

        /// <summary>
        /// Encodes one chunk with one of the 77 routines in dMatrix.bbArray, chosen by the
        /// profile.data character at encode position + checkSumArray entry + cycle count. '0'-'9'
        /// pick 0-9, 'a'-'z' 10-35, 'A'-'Z' 36-61, the 14 symbols !@#$%^&amp;*()_-+= pick 62-75,
        /// and anything else 76. The position advances per call. Example: data length 3,
        /// checkSumArray [5,1], counters at zero: calls read positions 5, 6 and 7, which wrap to 2,
        /// 0 and 1.
        /// </summary>
        private byte[] matrixEncode(byte[] valIn)
        {
            byte[] tmp = null;
            // After a full pass over profile.data the position restarts and the next checksum
            // entry is used. After all entries, the cycle count increases, shifting every later
            // position by one.
            if (dMatrixEncodePos >= profile.data.Length)
            {
                dMatrixEncodePos = 0;
                dCheckSumArrayPos += 1;
            }
            if (dCheckSumArrayPos >= profile.checkSumArray.Length)
            {
                dCheckSumArrayPos = 0;
                dTotalCycles += 1;
            }
            char tmpChar = getMatrixVal(dMatrixEncodePos + profile.checkSumArray[dCheckSumArrayPos] + dTotalCycles);
            switch (tmpChar)
            {
                case '0':
                    tmp = dMatrix.bbArray[0].encode(valIn);
                    break;
                case '1':
                    tmp = dMatrix.bbArray[1].encode(valIn);
                    break;
                case '2':
                    tmp = dMatrix.bbArray[2].encode(valIn);
                    break;
                case '3':
                    tmp = dMatrix.bbArray[3].encode(valIn);
                    break;
                case '4':
                    tmp = dMatrix.bbArray[4].encode(valIn);
                    break;
                case '5':
                    tmp = dMatrix.bbArray[5].encode(valIn);
                    break;
                case '6':
                    tmp = dMatrix.bbArray[6].encode(valIn);
                    break;
                case '7':
                    tmp = dMatrix.bbArray[7].encode(valIn);
                    break;
                case '8':
                    tmp = dMatrix.bbArray[8].encode(valIn);
                    break;
                case '9':
                    tmp = dMatrix.bbArray[9].encode(valIn);
                    break;
                case 'a':
                    tmp = dMatrix.bbArray[10].encode(valIn);
                    break;
                case 'b':
                    tmp = dMatrix.bbArray[11].encode(valIn);
                    break;
                case 'c':
                    tmp = dMatrix.bbArray[12].encode(valIn);
                    break;
                case 'd':
                    tmp = dMatrix.bbArray[13].encode(valIn);
                    break;
                case 'e':
                    tmp = dMatrix.bbArray[14].encode(valIn);
                    break;
                case 'f':
                    tmp = dMatrix.bbArray[15].encode(valIn);
                    break;
                case 'g':
                    tmp = dMatrix.bbArray[16].encode(valIn);
                    break;
                case 'h':
                    tmp = dMatrix.bbArray[17].encode(valIn);
                    break;
                case 'i':
                    tmp = dMatrix.bbArray[18].encode(valIn);
                    break;
                case 'j':
                    tmp = dMatrix.bbArray[19].encode(valIn);
                    break;
                case 'k':
                    tmp = dMatrix.bbArray[20].encode(valIn);
                    break;
                case 'l':
                    tmp = dMatrix.bbArray[21].encode(valIn);
                    break;
                case 'm':
                    tmp = dMatrix.bbArray[22].encode(valIn);
                    break;
                case 'n':
                    tmp = dMatrix.bbArray[23].encode(valIn);
                    break;
                case 'o':
                    tmp = dMatrix.bbArray[24].encode(valIn);
                    break;
                case 'p':
                    tmp = dMatrix.bbArray[25].encode(valIn);
                    break;
                case 'q':
                    tmp = dMatrix.bbArray[26].encode(valIn);
                    break;
                case 'r':
                    tmp = dMatrix.bbArray[27].encode(valIn);
                    break;
                case 's':
                    tmp = dMatrix.bbArray[28].encode(valIn);
                    break;
                case 't':
                    tmp = dMatrix.bbArray[29].encode(valIn);
                    break;
                case 'u':
                    tmp = dMatrix.bbArray[30].encode(valIn);
                    break;
                case 'v':
                    tmp = dMatrix.bbArray[31].encode(valIn);
                    break;
                case 'w':
                    tmp = dMatrix.bbArray[32].encode(valIn);
                    break;
                case 'x':
                    tmp = dMatrix.bbArray[33].encode(valIn);
                    break;
                case 'y':
                    tmp = dMatrix.bbArray[34].encode(valIn);
                    break;
                case 'z':
                    tmp = dMatrix.bbArray[35].encode(valIn);
                    break;
                case 'A':
                    tmp = dMatrix.bbArray[36].encode(valIn);
                    break;
                case 'B':
                    tmp = dMatrix.bbArray[37].encode(valIn);
                    break;
                case 'C':
                    tmp = dMatrix.bbArray[38].encode(valIn);
                    break;
                case 'D':
                    tmp = dMatrix.bbArray[39].encode(valIn);
                    break;
                case 'E':
                    tmp = dMatrix.bbArray[40].encode(valIn);
                    break;
                case 'F':
                    tmp = dMatrix.bbArray[41].encode(valIn);
                    break;
                case 'G':
                    tmp = dMatrix.bbArray[42].encode(valIn);
                    break;
                case 'H':
                    tmp = dMatrix.bbArray[43].encode(valIn);
                    break;
                case 'I':
                    tmp = dMatrix.bbArray[44].encode(valIn);
                    break;
                case 'J':
                    tmp = dMatrix.bbArray[45].encode(valIn);
                    break;
                case 'K':
                    tmp = dMatrix.bbArray[46].encode(valIn);
                    break;
                case 'L':
                    tmp = dMatrix.bbArray[47].encode(valIn);
                    break;
                case 'M':
                    tmp = dMatrix.bbArray[48].encode(valIn);
                    break;
                case 'N':
                    tmp = dMatrix.bbArray[49].encode(valIn);
                    break;
                case 'O':
                    tmp = dMatrix.bbArray[50].encode(valIn);
                    break;
                case 'P':
                    tmp = dMatrix.bbArray[51].encode(valIn);
                    break;
                case 'Q':
                    tmp = dMatrix.bbArray[52].encode(valIn);
                    break;
                case 'R':
                    tmp = dMatrix.bbArray[53].encode(valIn);
                    break;
                case 'S':
                    tmp = dMatrix.bbArray[54].encode(valIn);
                    break;
                case 'T':
                    tmp = dMatrix.bbArray[55].encode(valIn);
                    break;
                case 'U':
                    tmp = dMatrix.bbArray[56].encode(valIn);
                    break;
                case 'V':
                    tmp = dMatrix.bbArray[57].encode(valIn);
                    break;
                case 'W':
                    tmp = dMatrix.bbArray[58].encode(valIn);
                    break;
                case 'X':
                    tmp = dMatrix.bbArray[59].encode(valIn);
                    break;
                case 'Y':
                    tmp = dMatrix.bbArray[60].encode(valIn);
                    break;
                case 'Z':
                    tmp = dMatrix.bbArray[61].encode(valIn);
                    break;
                case '!':
                    tmp = dMatrix.bbArray[62].encode(valIn);
                    break;
                case '@':
                    tmp = dMatrix.bbArray[63].encode(valIn);
                    break;
                case '#':
                    tmp = dMatrix.bbArray[64].encode(valIn);
                    break;
                case '$':
                    tmp = dMatrix.bbArray[65].encode(valIn);
                    break;
                case '%':
                    tmp = dMatrix.bbArray[66].encode(valIn);
                    break;
                case '^':
                    tmp = dMatrix.bbArray[67].encode(valIn);
                    break;
                case '&':
                    tmp = dMatrix.bbArray[68].encode(valIn);
                    break;
                case '*':
                    tmp = dMatrix.bbArray[69].encode(valIn);
                    break;
                case '(':
                    tmp = dMatrix.bbArray[70].encode(valIn);
                    break;
                case ')':
                    tmp = dMatrix.bbArray[71].encode(valIn);
                    break;
                case '_':
                    tmp = dMatrix.bbArray[72].encode(valIn);
                    break;
                case '-':
                    tmp = dMatrix.bbArray[73].encode(valIn);
                    break;
                case '+':
                    tmp = dMatrix.bbArray[74].encode(valIn);
                    break;
                case '=':
                    tmp = dMatrix.bbArray[75].encode(valIn);
                    break;
                default:
                    tmp = dMatrix.bbArray[76].encode(valIn);
                    break;
            }
            dMatrixEncodePos += 1;
            return tmp;
        }

        /// <summary>
        /// Mirror of matrixEncode using the w* counters and wMatrix. Chunks must be decoded in the
        /// order they were written, from a reset state and with the same profile, or a different
        /// routine is chosen and the output is wrong.
        /// </summary>
        private byte[] matrixDecode(byte[] valIn)
        {
            byte[] tmp = null;
            if (wMatrixDecodePos >= profile.data.Length)
            {
                wMatrixDecodePos = 0;
                wCheckSumArrayPos += 1;
            }
            if (wCheckSumArrayPos >= profile.checkSumArray.Length)
            {
                wCheckSumArrayPos = 0;
                wTotalCycles += 1;
            }
            char tmpChar = getMatrixVal(wMatrixDecodePos + profile.checkSumArray[wCheckSumArrayPos] + wTotalCycles);
            switch (tmpChar)
            {
                case '0':
                    tmp = wMatrix.bbArray[0].decode(valIn);
                    break;
                case '1':
                    tmp = wMatrix.bbArray[1].decode(valIn);
                    break;
                case '2':
                    tmp = wMatrix.bbArray[2].decode(valIn);
                    break;
                case '3':
                    tmp = wMatrix.bbArray[3].decode(valIn);
                    break;
                case '4':
                    tmp = wMatrix.bbArray[4].decode(valIn);
                    break;
                case '5':
                    tmp = wMatrix.bbArray[5].decode(valIn);
                    break;
                case '6':
                    tmp = wMatrix.bbArray[6].decode(valIn);
                    break;
                case '7':
                    tmp = wMatrix.bbArray[7].decode(valIn);
                    break;
                case '8':
                    tmp = wMatrix.bbArray[8].decode(valIn);
                    break;
                case '9':
                    tmp = wMatrix.bbArray[9].decode(valIn);
                    break;
                case 'a':
                    tmp = wMatrix.bbArray[10].decode(valIn);
                    break;
                case 'b':
                    tmp = wMatrix.bbArray[11].decode(valIn);
                    break;
                case 'c':
                    tmp = wMatrix.bbArray[12].decode(valIn);
                    break;
                case 'd':
                    tmp = wMatrix.bbArray[13].decode(valIn);
                    break;
                case 'e':
                    tmp = wMatrix.bbArray[14].decode(valIn);
                    break;
                case 'f':
                    tmp = wMatrix.bbArray[15].decode(valIn);
                    break;
                case 'g':
                    tmp = wMatrix.bbArray[16].decode(valIn);
                    break;
                case 'h':
                    tmp = wMatrix.bbArray[17].decode(valIn);
                    break;
                case 'i':
                    tmp = wMatrix.bbArray[18].decode(valIn);
                    break;
                case 'j':
                    tmp = wMatrix.bbArray[19].decode(valIn);
                    break;
                case 'k':
                    tmp = wMatrix.bbArray[20].decode(valIn);
                    break;
                case 'l':
                    tmp = wMatrix.bbArray[21].decode(valIn);
                    break;
                case 'm':
                    tmp = wMatrix.bbArray[22].decode(valIn);
                    break;
                case 'n':
                    tmp = wMatrix.bbArray[23].decode(valIn);
                    break;
                case 'o':
                    tmp = wMatrix.bbArray[24].decode(valIn);
                    break;
                case 'p':
                    tmp = wMatrix.bbArray[25].decode(valIn);
                    break;
                case 'q':
                    tmp = wMatrix.bbArray[26].decode(valIn);
                    break;
                case 'r':
                    tmp = wMatrix.bbArray[27].decode(valIn);
                    break;
                case 's':
                    tmp = wMatrix.bbArray[28].decode(valIn);
                    break;
                case 't':
                    tmp = wMatrix.bbArray[29].decode(valIn);
                    break;
                case 'u':
                    tmp = wMatrix.bbArray[30].decode(valIn);
                    break;
                case 'v':
                    tmp = wMatrix.bbArray[31].decode(valIn);
                    break;
                case 'w':
                    tmp = wMatrix.bbArray[32].decode(valIn);
                    break;
                case 'x':
                    tmp = wMatrix.bbArray[33].decode(valIn);
                    break;
                case 'y':
                    tmp = wMatrix.bbArray[34].decode(valIn);
                    break;
                case 'z':
                    tmp = wMatrix.bbArray[35].decode(valIn);
                    break;
                case 'A':
                    tmp = wMatrix.bbArray[36].decode(valIn);
                    break;
                case 'B':
                    tmp = wMatrix.bbArray[37].decode(valIn);
                    break;
                case 'C':
                    tmp = wMatrix.bbArray[38].decode(valIn);
                    break;
                case 'D':
                    tmp = wMatrix.bbArray[39].decode(valIn);
                    break;
                case 'E':
                    tmp = wMatrix.bbArray[40].decode(valIn);
                    break;
                case 'F':
                    tmp = wMatrix.bbArray[41].decode(valIn);
                    break;
                case 'G':
                    tmp = wMatrix.bbArray[42].decode(valIn);
                    break;
                case 'H':
                    tmp = wMatrix.bbArray[43].decode(valIn);
                    break;
                case 'I':
                    tmp = wMatrix.bbArray[44].decode(valIn);
                    break;
                case 'J':
                    tmp = wMatrix.bbArray[45].decode(valIn);
                    break;
                case 'K':
                    tmp = wMatrix.bbArray[46].decode(valIn);
                    break;
                case 'L':
                    tmp = wMatrix.bbArray[47].decode(valIn);
                    break;
                case 'M':
                    tmp = wMatrix.bbArray[48].decode(valIn);
                    break;
                case 'N':
                    tmp = wMatrix.bbArray[49].decode(valIn);
                    break;
                case 'O':
                    tmp = wMatrix.bbArray[50].decode(valIn);
                    break;
                case 'P':
                    tmp = wMatrix.bbArray[51].decode(valIn);
                    break;
                case 'Q':
                    tmp = wMatrix.bbArray[52].decode(valIn);
                    break;
                case 'R':
                    tmp = wMatrix.bbArray[53].decode(valIn);
                    break;
                case 'S':
                    tmp = wMatrix.bbArray[54].decode(valIn);
                    break;
                case 'T':
                    tmp = wMatrix.bbArray[55].decode(valIn);
                    break;
                case 'U':
                    tmp = wMatrix.bbArray[56].decode(valIn);
                    break;
                case 'V':
                    tmp = wMatrix.bbArray[57].decode(valIn);
                    break;
                case 'W':
                    tmp = wMatrix.bbArray[58].decode(valIn);
                    break;
                case 'X':
                    tmp = wMatrix.bbArray[59].decode(valIn);
                    break;
                case 'Y':
                    tmp = wMatrix.bbArray[60].decode(valIn);
                    break;
                case 'Z':
                    tmp = wMatrix.bbArray[61].decode(valIn);
                    break;
                case '!':
                    tmp = wMatrix.bbArray[62].decode(valIn);
                    break;
                case '@':
                    tmp = wMatrix.bbArray[63].decode(valIn);
                    break;
                case '#':
                    tmp = wMatrix.bbArray[64].decode(valIn);
                    break;
                case '$':
                    tmp = wMatrix.bbArray[65].decode(valIn);
                    break;
                case '%':
                    tmp = wMatrix.bbArray[66].decode(valIn);
                    break;
                case '^':
                    tmp = wMatrix.bbArray[67].decode(valIn);
                    break;
                case '&':
                    tmp = wMatrix.bbArray[68].decode(valIn);
                    break;
                case '*':
                    tmp = wMatrix.bbArray[69].decode(valIn);
                    break;
                case '(':
                    tmp = wMatrix.bbArray[70].decode(valIn);
                    break;
                case ')':
                    tmp = wMatrix.bbArray[71].decode(valIn);
                    break;
                case '_':
                    tmp = wMatrix.bbArray[72].decode(valIn);
                    break;
                case '-':
                    tmp = wMatrix.bbArray[73].decode(valIn);
                    break;
                case '+':
                    tmp = wMatrix.bbArray[74].decode(valIn);
                    break;
                case '=':
                    tmp = wMatrix.bbArray[75].decode(valIn);
                    break;
                default:
                    tmp = wMatrix.bbArray[76].decode(valIn);
                    break;
            }
            wMatrixDecodePos += 1;
            return tmp;
        }

        /// <summary>
        /// Zeroes the encoder counters. processDeposits calls it before each file because Decrypt
        /// always starts from the zeroed decoder state.
        /// </summary>
        private void resetMatrixEncode()
        {
            dMatrixEncodePos = 0;
            dCheckSumArrayPos = 0;
            dTotalCycles = 0;
        }

        private void resetMatrixDecode()
        {
            wMatrixDecodePos = 0;
            wCheckSumArrayPos = 0;
            wTotalCycles = 0;
        }

        /// <summary>
        /// Runs on a background thread started by the menu, a double click or Enter. It queues the
        /// selected explorer items (folders recursively) for withdrawal, selects the Withdrawals
        /// tab and starts the worker if idle. The mode value has no effect on withdrawals.
        /// </summary>
        private void handleWithdrawLview()
        {
            ListViewItemEx item = null;
            int cnt = 0;
            int dds=0;
            cnt = fex.lview.lview.SelectedItems.Count;
            for (int i=0; i<cnt; i++)
            {
                item = (ListViewItemEx)fex.lview.lview.SelectedItems[i];
                if (item.isDir)
                {
                    addDirToListView(item.dir, withdraw, dds);
                }
                else
                {
                    addFileToListView(item.fInf, withdraw, dds);
                }
            }
            wdTabs.SelectedIndex = 1;
            if (!processingWithdrawals)
            {
                runprocessWithdrawals();
            }
        }

		
		/// <summary>
		/// With nothing in SelectedNodes, it queues the current node's folder; with more than one,
		/// it queues each of them. With exactly one entry, neither branch runs and nothing is
		/// queued, though the tab still switches and an idle worker still starts.
		/// </summary>
		private void handleWithdrawTree()
		{
			TreeNodeEx tNode = null;
            int cnt = 0;
            int dds=0;
			if (fex.dtree.tree.SelectedNodes.Count == 0) 
			{	
				tNode = fex.dtree.tree.LocalSelectedNode;
				addDirToListView(tNode.dir.dir, withdraw, dds);
			}
			else if (fex.dtree.tree.SelectedNodes.Count > 1) 
			{
                cnt = fex.dtree.tree.SelectedNodes.Count;
				for (int i = 0; i < cnt; i++) 
				{
					tNode = (TreeNodeEx) fex.dtree.tree.SelectedNodes[i];
					addDirToListView(tNode.dir.dir, withdraw, dds);
				}
			}
            wdTabs.SelectedIndex = 1;
			if (!processingWithdrawals) 
			{
				runprocessWithdrawals();
			}
		}

		/// <summary>
		/// Keeps the thread in withThrd so killThreads can abort it.
		/// </summary>
		private void runprocessWithdrawals()
		{
			ThreadStart ts = new ThreadStart(processWithdrawals);
			withThrd = new Thread(ts);
			withThrd.Start();
		}

        /// <summary>
        /// Decodes a vault file to fileName. The header is read as an 8-byte encoded type, two
        /// skipped bytes and an 8-byte encoded pcCode, 18 bytes in all, hence readLong starts at
        /// 18. A pcCode mismatch returns false. Each record must begin with 99 followed by a
        /// length; each chunk then goes through matrixDecode, and the record adds its length plus 8
        /// to readLong, so a 4096-byte chunk advances it by 4104.
        /// </summary>
        private bool Decrypt(string fileName, FileInfo fInf)
        {
            long readLong = 0;
            long length = 0;
            byte[] buffer = null;
            int bytesRead;
            ulong encoding = 0;
            int pc = 0;
            StreamReader sr = null;
            BinaryReader br = null;
            StreamWriter sw = null;
            BinaryWriter bw = null;

            try
            {
                buffer = new byte[4096];
                sr = new System.IO.StreamReader(fInf.FullName);
                br = new System.IO.BinaryReader(sr.BaseStream);
                if (fInf.Name.Length < 50)
                {
                    cApp.Invoke(cApp.delSetWitStatBar, new Object[] { "Decoding: " + fInf.Name });
                }
                else
                {
                    cApp.Invoke(cApp.delSetWitStatBar, new Object[] { "Decoding: " + fInf.Name.Substring(0, 50) });
                }
                cApp.Invoke(cApp.delPrepWitProgBar, new Object[] { 100 });
                sw = new System.IO.StreamWriter(fileName);
                bw = new System.IO.BinaryWriter(sw.BaseStream);
                encoding = BitConverter.ToUInt64(bb.decode(System.BitConverter.GetBytes(br.ReadUInt64())), 0);
                br.ReadByte();
                br.ReadByte();
                pc = Convert.ToInt32(System.BitConverter.ToUInt64(bb.decode(System.BitConverter.GetBytes(br.ReadUInt64())), 0));
                // This refuses files deposited under another user name, machine name or profile,
                // because runInitSteps derives pcCode from all three.
                if (pcCode != pc)
                {
                    return false;
                }
                // The type code chooses the key size: 0 gives 64, 1 gives 128, 2 gives 256, and
                // anything else 64, matching Encrypt's header.
                switch (encoding)
                {
                    case 0:
                        wMatrix = new EncrytionMatrix(EncodeType.AES, 64);
                        break;
                    case 1:
                        wMatrix = new EncrytionMatrix(EncodeType.AES, 128);
                        break;
                    case 2:
                        wMatrix = new EncrytionMatrix(EncodeType.AES, 256);
                        break;
                    default:
                        wMatrix = new EncrytionMatrix(EncodeType.AES, 64);
                        break;
                }
                wMatrix.init(profile);
                length = br.BaseStream.Length;
                readLong = 18;
                int ident = 0;
                int bufLen = 0;
                while ((length - readLong) > 0)
                {
                    while (withPause)
                    {
                        System.Threading.Thread.Sleep(100);
                        if (withCancel)
                        {
                            withCancel = false;
                            return false;
                        }
                    }
                    ident = br.ReadInt32();
                    if (ident == 99)
                    {
                        bufLen = br.ReadInt32();
                        // A length that is negative or longer than the bytes left means the file
                        // is damaged, so decoding stops. For example 5000 with 3000 bytes
                        // remaining returns false.
                        if (bufLen < 0 || bufLen > (length - br.BaseStream.Position))
                        {
                            return false;
                        }
                        buffer = new byte[bufLen];
                        bytesRead = br.Read(buffer, 0, buffer.Length);
                    }
                    else
                    {
                        return false;
                    }
                    bw.Write(matrixDecode(buffer));
                    readLong += bytesRead + 8;
                    cApp.Invoke(cApp.delSetWitProgBar, new Object[] { (int)(readLong * 100 / length) });
                }
                try { br.Close(); }
                catch { }
                try { sr.Close(); }
                catch { }
                try { sw.Close(); }
                catch { }
                try { bw.Close(); }
                catch { }
                cApp.Invoke(cApp.delSetWitStatBar, new Object[] { "" });
            }
            catch (Exception er)
            {
                cApp.Invoke(cApp.delSetWitStatBar, new Object[] { "" });
                try { br.Close(); }
                catch { }
                try { sr.Close(); }
                catch { }
                try { sw.Close(); }
                catch { }
                try { bw.Close(); }
                catch { }
                MessageBox.Show(this, (strings.Rows[0]["vmain_error_4"] + fInf.FullName+"."), strings.Rows[0]["error"].ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same as processDepositsCleanup but for withdrawDir. A file is moved to errorDir,
        /// replacing one of the same name, only if it exists and its path contains withdrawDir, so
        /// files on the Desktop are never touched.
        /// </summary>
        private void processWithdrawalsCleanup(FileInfo fInf, FileInfo zInf, FileInfo cInf)
        {
            if (fInf != null && fInf.FullName.IndexOf(withdrawDir, 0) != -1 && System.IO.File.Exists(fInf.FullName))
            {
                try
                {
                    if (System.IO.File.Exists((errorDir + "\\" + fInf.Name)))
                    {
                        System.IO.File.Delete((errorDir + "\\" + fInf.Name));
                    }
                }
                catch { }
                try
                {
                    System.IO.File.Move(fInf.FullName, (errorDir + "\\" + fInf.Name));
                }
                catch { }
            }
            if (zInf != null && zInf.FullName.IndexOf(withdrawDir, 0) != -1 && System.IO.File.Exists(zInf.FullName))
            {
                try
                {
                    if (System.IO.File.Exists((errorDir + "\\" + zInf.Name)))
                    {
                        System.IO.File.Delete((errorDir + "\\" + zInf.Name));
                    }
                }
                catch { }
                try
                {
                    System.IO.File.Move(zInf.FullName, (errorDir + "\\" + zInf.Name));
                }
                catch { }
            }
            if (cInf != null && cInf.FullName.IndexOf(withdrawDir, 0) != -1 && System.IO.File.Exists(cInf.FullName))
            {
                try
                {
                    if (System.IO.File.Exists((errorDir + "\\" + cInf.Name)))
                    {
                        System.IO.File.Delete((errorDir + "\\" + cInf.Name));
                    }
                }
                catch { }
                try
                {
                    System.IO.File.Move(cInf.FullName, (errorDir + "\\" + cInf.Name));
                }
                catch { }
            }
        }
		
		/// <summary>
		/// Expands fInf into fileName through the compressor. Progress counts 4096-byte chunks: the
		/// maximum is the compressed size rounded up to whole chunks, so 10000 bytes gives 3. The
		/// decompressed output usually takes more reads, and setWitProgBar clamps the value at the
		/// maximum. It pauses and cancels like the deposit side, and an error shows a message and
		/// returns false.
		/// </summary>
		private bool Decompress(string fileName, FileInfo fInf)
		{
            CompressionRoutine cr = null;
            FileStream fs = null;
            byte[] buffer = null;
            long bytesRead;
			long readLong = 0;
			long length = 0;
			try
			{
				buffer = new byte[4096];
				length = fInf.Length / 4096;
				if ((fInf.Length % 4096) > 0)
					length++;
                cr = new SharpZipper();
                cr.init(CompressType.Expand, fInf.FullName);
                fs = File.OpenWrite(fileName);
                if (fInf.Name.Length < 50)
                {
                    cApp.Invoke(cApp.delSetWitStatBar, new Object[] { "Decompressing: " + fInf.Name });
                }
                else
                {
                    cApp.Invoke(cApp.delSetWitStatBar, new Object[] { "Decompressing: " + fInf.Name.Substring(0, 50) });
                }
				cApp.Invoke(cApp.delPrepWitProgBar, new Object[] {(int)length});
				while ((bytesRead = cr.read(buffer, 0, buffer.Length)) > 0)
				{
                    while (withPause)
                    {
                        System.Threading.Thread.Sleep(100);
                        if (withCancel)
                        {
                            withCancel = false;
                            return false;
                        }
                    }
					fs.Write(buffer, 0, (int)bytesRead);
					readLong += 1;
					cApp.Invoke(cApp.delSetWitProgBar, new Object[] {(int)readLong});
				}
				fs.Close();
				cr.close();
                cApp.Invoke(cApp.delSetWitStatBar, new Object[] {""});
				return true;
			}
			catch (Exception er)
			{
                cApp.Invoke(cApp.delSetWitStatBar, new Object[] { "" });
                try { fs.Close(); }
                catch { }
                try { cr.close(); }
                catch { }
				MessageBox.Show(this, (strings.Rows[0]["vmain_error_5"] + fInf.FullName+"."), strings.Rows[0]["error"].ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
		}

		/// <summary>
		/// Worker loop over the withdraw queue. Each vault file is decoded to withdrawDir under the
		/// same name, then decompressed, or copied for archive types, into the desktop Withdrawals
		/// folder, replacing any file of that name. Its times are copied from the vault file and
		/// the row is removed through Invoke. The stamped vault name is kept on the Desktop. After
		/// a removal, i-- and a fresh cnt keep the index on the next row.
		/// </summary>
		private void processWithdrawals()
		{
            processingWithdrawals = true;
            cApp.Invoke(cApp.delShowWitProgBar);
            ListViewItemEx lvItm = null;
			FileInfo lInf = null;
			FileInfo zInf = null;
			FileInfo cInf = null;
			bool boolRes = false;
            int cnt = withdraw.Items.Count;
			for (int i=0;i<cnt;i++)
			{
                try
                {
                    lvItm = (ListViewItemEx)withdraw.Items[i];
                    currentWithdrawal = lvItm.Index;
                    cInf = (FileInfo)lvItm.Tag;

                    #region decode
                    lvItm.status.Text = "Decoding";
                    resetMatrixDecode();
                    // The decoder is reset per file to match the encoder reset in processDeposits,
                    // so every file starts from the first routine position.
                    boolRes = Decrypt(withdrawDir + "\\" + cInf.Name, cInf);
                    #endregion

                    if (boolRes)
                    {
                        #region decompress
                        zInf = new FileInfo(withdrawDir + "\\" + cInf.Name);
                        updateAttributes(cInf, zInf);
                        // Same archive extension list as in processDeposits: those files were
                        // stored without compression, so they are only copied out.
                        if (cInf.Extension.ToLower() != ".zip" && cInf.Extension.ToLower() != ".bzip" && cInf.Extension.ToLower() != ".gzip" && cInf.Extension.ToLower() != ".rar" && cInf.Extension.ToLower() != ".cab" && cInf.Extension.ToLower() != ".msi")
                        {
                            lvItm.status.Text = "Decompressing";
                            try
                            {
                                if (File.Exists(deskDirWd + "\\" + cInf.Name))
                                {
                                    File.Delete(deskDirWd + "\\" + cInf.Name);
                                }
                                boolRes = Decompress(deskDirWd + "\\" + cInf.Name, zInf);
                            }
                            catch { boolRes = false; }
                            try
                            {
                                if (File.Exists(zInf.FullName))
                                {
                                    File.Delete(zInf.FullName);
                                }
                            }
                            catch { }
                        }
                        else
                        {
                            try
                            {
                                if (File.Exists(deskDirWd + "\\" + cInf.Name))
                                {
                                    File.Delete(deskDirWd + "\\" + cInf.Name);
                                }
                                File.Copy(zInf.FullName, deskDirWd + "\\" + cInf.Name, true);
                                boolRes = true;
                            }
                            catch { boolRes = false; }
                            try
                            {
                                if (File.Exists(zInf.FullName))
                                {
                                    File.Delete(zInf.FullName);
                                }
                            }
                            catch { }
                        }
                        #endregion
                        if (boolRes)
                        {
                            // update timestamps
                            lInf = new FileInfo(deskDirWd + "\\" + cInf.Name);
                            updateAttributes(cInf, lInf);
                        }
                        else
                        {
                            processWithdrawalsCleanup(null, zInf, lInf);
                        }
                        if (withdraw.Items.Contains(lvItm))
                        {
                            cApp.Invoke(cApp.delWithRemoveItm, new Object[] { i });
                            i--;
                        }
                    }
                    else
                    {
                        if (withdraw.Items.Contains(lvItm))
                        {
                            cApp.Invoke(cApp.delWithRemoveItm, new Object[] { i });
                            i--;
                        }
                    }
                    // Sweeps the decoded staging file into errorDir when it is still in
                    // withdrawDir.
                    processWithdrawalsCleanup(null, zInf, lInf);
                }
                catch (Exception er)
                {
                    processWithdrawalsCleanup(null, zInf, lInf);
                    if (withdraw.Items.Contains(lvItm))
                    {
                        cApp.Invoke(cApp.delWithRemoveItm, new Object[] { i });
                        i--;
                    }
                    MessageBox.Show(this, (strings.Rows[0]["vmain_error_6"] + "" + lvItm.Tag+"."), strings.Rows[0]["error"].ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                cnt = withdraw.Items.Count;
			}
            processingWithdrawals = false; //all done
            cApp.Invoke(cApp.delSetWitStatBar, new Object[] { "" });
            cApp.Invoke(cApp.delHideWitProgBar);
		}

        /// <summary>
        /// F1 opens the help file from the tree and from the tabs; the list view has its own
        /// handler, lview_KeyDown.
        /// </summary>
        private void App_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.F1:
                    this.showHelpDoc();
                    break;
            }
        }

		private void lview_DoubleClick(object sender, EventArgs e)
		{
			PerformLviewDoubleClick();
		}

        /// <summary>
        /// One selected folder does nothing here, and no selection does nothing. One file, or any
        /// multiple selection, asks for confirmation and then withdraws on a new thread.
        /// </summary>
        private void PerformLviewDoubleClick()
        {
            bool b = false;
            DialogResult dr;
            if (fex.lview.lview.SelectedItems.Count == 1)
            {
                ListViewItemEx dItm = (ListViewItemEx)fex.lview.lview.SelectedItems[0];
                if (!dItm.isDir)
                {
                    b = true;
                }
                else
                {
                    return;
                }
            }
            else if (fex.lview.lview.SelectedItems.Count > 1)
            {
                b = true;
            }
            if (b)
            {
                if (fex.lview.lview.SelectedItems.Count == 1)
                {
                    dr = MessageBox.Show(this, "Do you want to withdraw this item?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                }
                else
                {
                    dr = MessageBox.Show(this, "Do you want to withdraw these items?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                }
                if (dr == DialogResult.Yes)
                {
                    ThreadStart ts = new ThreadStart(this.handleWithdrawLview);
                    Thread t = new Thread(ts);
                    t.Start();
                }
            }
        }
        private void lview_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Return:
                    PerformLviewDoubleClick();
                    break;
                case Keys.F1:
                    this.showHelpDoc();
                    break;
            }
        }

        private void withPauseItm_Click(object sender, EventArgs e)
        {
            setWithdrawPause();
        }
        
        /// <summary>
        /// Keeps the flag and the menu check mark in step. The withdraw worker polls the flag every
        /// 100 ms inside Decrypt and Decompress.
        /// </summary>
        private void setWithdrawPause()
        {
            if (withPauseItm.Checked)
            {
                withPause = false;
                withPauseItm.Checked = false;
            }
            else
            {
                withPause = true;
                withPauseItm.Checked = true;
            }
        }
        
        /// <summary>
        /// Deposit counterpart; Compress and Encrypt poll depPause between chunks.
        /// </summary>
        private void setDepositPause()
        {
            if (depPauseItm.Checked)
            {
                depPause = false;
                depPauseItm.Checked = false;
            }
            else
            {
                depPause = true;
                depPauseItm.Checked = true;
            }
        }

        private void depPauseItm_Click(object sender, EventArgs e)
        {
            setDepositPause();
        }

        private void setWaitCursor()
        {
            this.Cursor = Cursors.WaitCursor;
            fex.dtree.tree.Cursor = Cursors.WaitCursor;
            fex.lview.lview.Cursor = Cursors.WaitCursor;
            wdTabs.Cursor = Cursors.WaitCursor;
        }

        private void setArrowCursor()
        {
            this.Cursor = Cursors.Arrow;
            fex.dtree.tree.Cursor = Cursors.Arrow;
            fex.lview.lview.Cursor = Cursors.Arrow;
            wdTabs.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Pauses the worker and locks the pause item, waits 500 ms so the worker reaches its pause
        /// loop, then removes every checked row. If the row being processed is removed, withCancel
        /// is raised so the paused worker drops that file. The user's previous pause state is then
        /// restored. After a removal, i-- and len-- keep the loop on the row that shifts into that
        /// index.
        /// </summary>
        private void withRemove_Click(object sender, EventArgs e)
        {
            bool wp = withPause;
            withPause = true;
            withPauseItm.Checked = true;
            withPauseItm.Enabled = false;
            setWaitCursor();
            System.Threading.Thread.Sleep(500);
            int len = withdraw.Items.Count;
            for (int i = 0; i < len; i++)
            {
                if (withdraw.Items[i].Checked)
                {
                    if (i == currentWithdrawal)
                    {
                        withCancel = true;
                    }
                    cApp.Invoke(cApp.delWithRemoveItm, new Object[] { i });
                    i--;
                    len--;
                }
            }
            setArrowCursor();
            
            withPause = wp;
            if (withPause)
            {
                withPauseItm.Checked = true;
            }
            else
            {
                withPauseItm.Checked = false;
            }
            withPauseItm.Enabled = true;
        }
        
        /// <summary>
        /// Deposit counterpart of withRemove_Click. Raising depCancel makes Compress or Encrypt
        /// return false while the pause is still held.
        /// </summary>
        private void depRemove_Click(object sender, EventArgs e)
        {
            bool dp = depPause;
            depPause = true;
            depPauseItm.Checked = true;
            depPauseItm.Enabled = false;
            setWaitCursor();
            System.Threading.Thread.Sleep(500);
            int len = deposit.Items.Count;
            for (int i = 0; i < len; i++)
            {
                if (deposit.Items[i].Checked)
                {
                    if (i == currentDeposit)
                    {
                        depCancel = true;
                    }
                    cApp.Invoke(cApp.delDepRemoveItm, new Object[] { i });
                    i--;
                    len--;
                }
            }
            setArrowCursor();
            depPause = dp; 
            if (depPause)
            {
                depPauseItm.Checked = true;
            }
            else
            {
                depPauseItm.Checked = false;
            }
            depPauseItm.Enabled = true;
        }

        /// <summary>
        /// Holds the worker paused while it checks every row, then restores the user's pause
        /// setting. The check-all and uncheck-all handlers below follow the same pattern.
        /// </summary>
        private void withCheck_Click(object sender, EventArgs e)
        {
            bool wp = withPause;
            withPause = true;
            withPauseItm.Checked = true;
            withPauseItm.Enabled = false;
            setWaitCursor();
            System.Threading.Thread.Sleep(500);
            int len = withdraw.Items.Count;
            for (int i = 0; i < len; i++)
            {
                withdraw.Items[i].Checked = true;
            }
            setArrowCursor();
            withPause = wp;
            if (withPause)
            {
                withPauseItm.Checked = true;
            }
            else
            {
                withPauseItm.Checked = false;
            }
            withPauseItm.Enabled = true;
        }
        
        private void depCheck_Click(object sender, EventArgs e)
        {
            bool dp = depPause;
            depPause = true;
            depPauseItm.Checked = true;
            depPauseItm.Enabled = false;
            setWaitCursor();
            System.Threading.Thread.Sleep(500);
            int len = deposit.Items.Count;
            for (int i = 0; i < len; i++)
            {
                deposit.Items[i].Checked = true;
            }
            setArrowCursor();
            depPause = dp; 
            if (depPause)
            {
                depPauseItm.Checked = true;
            }
            else
            {
                depPauseItm.Checked = false;
            }
            depPauseItm.Enabled = true;
        }
        
        private void withUnCheck_Click(object sender, EventArgs e)
        {
            bool wp = withPause;
            withPause = true;
            withPauseItm.Checked = true;
            withPauseItm.Enabled = false;
            setWaitCursor();
            System.Threading.Thread.Sleep(500);
            int len = withdraw.Items.Count;
            for (int i = 0; i < len; i++)
            {
                withdraw.Items[i].Checked = false;
            }
            setArrowCursor();
            withPause = wp;
            if (withPause)
            {
                withPauseItm.Checked = true;
            }
            else
            {
                withPauseItm.Checked = false;
            }
            withPauseItm.Enabled = true;
        }
        
        private void depUnCheck_Click(object sender, EventArgs e)
        {
            bool dp = depPause;
            depPause = true;
            depPauseItm.Checked = true;
            depPauseItm.Enabled = false;
            setWaitCursor();
            System.Threading.Thread.Sleep(500);
            int len = deposit.Items.Count;
            for (int i = 0; i < len; i++)
            {
                deposit.Items[i].Checked = false;
            }
            setArrowCursor();
            depPause = dp; 
            if (depPause)
            {
                depPauseItm.Checked = true;
            }
            else
            {
                depPauseItm.Checked = false;
            }
            depPauseItm.Enabled = true;
        }

        /// <summary>
        /// A resize of either list relays out the whole window through thevault2_Resize.
        /// </summary>
        private void deposit_Resize(object sender, System.EventArgs e)
        {
            thevault2_Resize(sender, e);
        }
        private void withdraw_Resize(object sender, System.EventArgs e)
        {
            thevault2_Resize(sender, e);
        }
        /// <summary>
        /// Shown only in trial mode. The dialog is reused until pd_Closing clears it.
        /// </summary>
        private void purchase_Click(object sender, System.EventArgs e)
        {
            if (this.pd == null)
            {
                this.pd = new PurchaseDialog();
            }
            this.pd.Closing += new System.ComponentModel.CancelEventHandler(this.pd_Closing);
            this.pd.StartPosition = FormStartPosition.CenterParent;
            this.pd.ShowDialog(this);
        }

        private void pd_Closing(object sender, CancelEventArgs e)
        {
            pd = null;
        }
    }
}
