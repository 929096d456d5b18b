/*
 * Configuration screen for the monitor service. On load it reads config.txt from the executable's
 * directory into fields and shows whether FootballMonitorService.exe is running. The Choose Teams
 * and Notifications buttons hide this form, open modal dialogs seeded from those fields, and copy
 * the results back only on OK. Nothing reaches the disk until Save is confirmed; Save rewrites
 * config.txt and creates or deletes the startup shortcut. Status, start and stop use Windows CE
 * native calls: a process snapshot walked with Process32First/Next, CreateProcess to start, and
 * TerminateProcess to stop.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace FootballMonitor
{
    public class frmConfigure : System.Windows.Forms.Form
    {
        #region declares
        /// <summary>
        /// Native process functions from coredll.dll and toolhelp.dll. The snapshot loops below
        /// continue only while Process32First/Next return 1.
        /// </summary>
        [DllImport("CoreDll.DLL", SetLastError = true)]
        private static extern int CreateProcess(string imageName, string cmdLine, IntPtr lpProcessAttributes,
                                                IntPtr lpThreadAttributes, int boolInheritHandles, int dwCreationFlags,
                                                IntPtr lpEnvironment, IntPtr lpszCurrentDir, IntPtr lpsiStartInfo, ProcessInfo pi);

        [DllImport("CoreDll.dll")]
        private static extern int CloseHandle(IntPtr hProcess);


        /// <summary>
        /// Snapshot flags: include processes and leave out heap information.
        /// </summary>
        const int TH32CS_SNAPPROCESS = 0x00000002;
        const int TH32CS_SNAPNOHEAPS = 0x40000000;

        /// <summary>
        /// Access right requested from OpenProcess so the handle can be passed to TerminateProcess.
        /// </summary>
        const int PROCESS_TERMINATE = 1;
        /// <summary>
        /// Compared with the OpenProcess result before terminating.
        /// </summary>
        const int INVALID_HANDLE_VALUE = -1;

        [DllImport("toolhelp.dll")]
        public static extern IntPtr CreateToolhelp32Snapshot(uint flags, uint processid);

        [DllImport("coredll.dll")]
        static extern IntPtr OpenProcess(int flags, bool fInherit, int PID);

        [DllImport("coredll.dll")]
        static extern bool TerminateProcess(IntPtr hProcess, uint ExitCode);

        [DllImport("toolhelp.dll")]
        public static extern int CloseToolhelp32Snapshot(IntPtr handle);

        [DllImport("toolhelp.dll")]
        public static extern int Process32First(IntPtr handle, byte[] pe);

        [DllImport("toolhelp.dll")]
        public static extern int Process32Next(IntPtr handle, byte[] pe);
        #endregion
 
        private System.Windows.Forms.Button btnNotifications;
        private System.Windows.Forms.CheckBox chkRunAtStartup;
        private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.Label lblStatus;
        private Button btnStartService;
        private Button btnChooseTeams;

        /// <summary>
        /// Directory of the executable, set in Load; the paths to config.txt and the service
        /// executable are built from it.
        /// </summary>
        private string path;
        /// <summary>
        /// LoadSettings turns 0 into 1 and caps values above 45 at 45.
        /// </summary>
        private int refreshfreq;
        private bool showreminder;
        private bool showhalftime;
        private bool playsound;
        /// <summary>
        /// Passed to frmChooseTeams and saved back as read; this form never changes it.
        /// </summary>
        private bool usefile;
        private int uselog = 0;

        /// <summary>
        /// Names listed under [CTeams]; replaced by a new list when the team dialog returns OK.
        /// </summary>
        private ArrayList watchteams = new ArrayList();

        public frmConfigure()
        {
            InitializeComponent();
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.btnChooseTeams = new System.Windows.Forms.Button();
            this.btnNotifications = new System.Windows.Forms.Button();
            this.chkRunAtStartup = new System.Windows.Forms.CheckBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.lblStatus = new System.Windows.Forms.Label();
            this.btnStartService = new System.Windows.Forms.Button();
            // 
            // btnChooseTeams
            // 
            this.btnChooseTeams.Location = new System.Drawing.Point(8, 8);
            this.btnChooseTeams.Size = new System.Drawing.Size(224, 40);
            this.btnChooseTeams.Text = "Choose Teams";
            this.btnChooseTeams.Click += new System.EventHandler(this.btnChooseTeams_Click);
            // 
            // btnNotifications
            // 
            this.btnNotifications.Location = new System.Drawing.Point(8, 56);
            this.btnNotifications.Size = new System.Drawing.Size(224, 40);
            this.btnNotifications.Text = "Configure Notifications";
            this.btnNotifications.Click += new System.EventHandler(this.btnNotifications_Click);
            // 
            // chkRunAtStartup
            // 
            this.chkRunAtStartup.Location = new System.Drawing.Point(8, 176);
            this.chkRunAtStartup.Size = new System.Drawing.Size(224, 20);
            this.chkRunAtStartup.Text = "Run At Startup";
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(8, 232);
            this.btnSave.Size = new System.Drawing.Size(224, 32);
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(8, 152);
            this.lblStatus.Size = new System.Drawing.Size(224, 20);
            this.lblStatus.Text = "Current Status :";
            // 
            // btnStartService
            // 
            this.btnStartService.Location = new System.Drawing.Point(8, 104);
            this.btnStartService.Size = new System.Drawing.Size(224, 40);
            this.btnStartService.Text = "Start Service";
            this.btnStartService.Click += new System.EventHandler(this.btnStartService_Click);
            // 
            // frmConfigure
            // 
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnStartService);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.chkRunAtStartup);
            this.Controls.Add(this.btnChooseTeams);
            this.Controls.Add(this.btnNotifications);
            this.Menu = this.mainMenu1;
            this.Text = "Configure";
            this.Load += new System.EventHandler(this.frmConfigure_Load);

		}
		#endregion
        #region loading and buttons
        /// <summary>
        /// Ticks Run At Startup when the shortcut already exists, then loads the settings and shows
        /// the service status. path must be set first, because LoadSettings builds the config path
        /// from it.
        /// </summary>
        private void frmConfigure_Load(object sender, System.EventArgs e)
        {
            path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (File.Exists(@"\Windows\StartUp\FootballMonitorService.lnk") == true)
            {
                chkRunAtStartup.Checked = true;
            }

            LoadSettings();
            UpdateStatus();
        }

        /// <summary>
        /// Reads config.txt line by line. A header line selects a section, and every other line is
        /// a value for the most recent section, so all lines after [CTeams] become team names until
        /// another header appears. Lines before the first header are ignored. The header strings
        /// match those btnSave_Click writes. StreamReader throws if the file is missing, and
        /// nothing here catches it.
        /// </summary>
        private void LoadSettings()
        {
            // Cleared first so a reload replaces the list instead of appending to it.
            watchteams.Clear();

            StreamReader cfgfile;
            string linetxt;
            int currentsetting = 0;

            cfgfile = new StreamReader(path + @"\config.txt");

            linetxt = cfgfile.ReadLine();

            while (linetxt != null)
            {
                switch (linetxt)
                {
                    case "[CRefresh]":
                        {
                            currentsetting = 1;
                            break;
                        }
                    case "[CTeams]":
                        {
                            currentsetting = 2;
                            break;
                        }
                    case "[CUseFile]":
                        {
                            currentsetting = 3;
                            break;
                        }
                    case "[CShowReminderOnDay]":
                        {
                            currentsetting = 4;
                            break;
                        }
                    case "[CShowHalftimePopup]":
                        {
                            currentsetting = 5;
                            break;
                        }
                    case "[CPlaySound]":
                        {
                            currentsetting = 6;
                            break;
                        }
                    case "[CLog]":
                        {
                            currentsetting = 7;
                            break;
                        }
                    default:
                        {
                            switch (currentsetting)
                            {
                                case 1:
                                    {
                                        // For example, 0 becomes 1 and 60 becomes 45, while values
                                        // from 1 to 45 are kept; non-numeric text makes
                                        // Convert.ToInt32 throw.
                                        refreshfreq = Convert.ToInt32(linetxt);

                                        if (refreshfreq == 0)
                                        {
                                            refreshfreq = 1;
                                        }

                                        if (refreshfreq > 45)
                                        {
                                            refreshfreq = 45;
                                        }

                                        break;
                                    }

                                case 2:
                                    {
                                        watchteams.Add(linetxt);
                                        break;
                                    }
                                case 3:
                                    {
                                        // Boolean.Parse accepts the "True"/"False" text that
                                        // btnSave_Click writes, ignoring case.
                                        usefile = Boolean.Parse(linetxt);
                                        break;
                                    }
                                case 4:
                                    {
                                        showreminder = Boolean.Parse(linetxt);
                                        break;
                                    }
                                case 5:
                                    {
                                        showhalftime = Boolean.Parse(linetxt);
                                        break;
                                    }
                                case 6:
                                    {
                                        playsound = Boolean.Parse(linetxt);
                                        break;
                                    }
                                case 7:
                                    {
                                        uselog = int.Parse(linetxt);
                                        break;
                                    }
                            }

                            break;
                        }
                }

                linetxt = cfgfile.ReadLine();
            }

            cfgfile.Close();
        }

        /// <summary>
        /// Hands the current watch list to the team dialog while this form is hidden. On OK, a new
        /// list is built from the dialog's lvSelected items in their displayed order; on any other
        /// result the old list stays. The dialog is disposed only after its items have been read.
        /// </summary>
        private void btnChooseTeams_Click(object sender, System.EventArgs e)
        {
            frmChooseTeams f = new frmChooseTeams(watchteams, usefile);

            this.Hide();

            DialogResult result = f.ShowDialog();

            if (result == DialogResult.OK)
            {
                watchteams = new ArrayList();

                foreach (ListViewItem i in f.lvSelected.Items)
                {
                    watchteams.Add(i.Text);
                }
            }

            f.Dispose();

            this.Show();
        }

        /// <summary>
        /// Same pattern for the notification settings. The dialog is seeded with the current
        /// values, and on OK its checkboxes and combo boxes are copied back, with the selected
        /// frequency and log level converted to int.
        /// </summary>
        private void btnNotifications_Click(object sender, System.EventArgs e)
        {
            frmNotifications f = new frmNotifications(showreminder, showhalftime, playsound, refreshfreq, uselog);

            this.Hide();

            DialogResult result = f.ShowDialog();

            if (result == DialogResult.OK)
            {
                showreminder = f.chkReminderOnDay.Checked;
                showhalftime = f.chkHalftimePopup.Checked;
                playsound = f.chkPlaySound.Checked;
                refreshfreq = Convert.ToInt32(f.cmbFrequency.SelectedItem);
                uselog = Convert.ToInt32(f.cmbLogLevel.SelectedItem);
            }

            f.Dispose();

            this.Show();
        }

        /// <summary>
        /// Asks for confirmation with No preselected. Yes writes config.txt, updates the startup
        /// shortcut and closes with OK. No closes with OK without writing. Cancel keeps the form
        /// open. Any exception is shown, and the form stays open.
        /// </summary>
        private void btnSave_Click(object sender, System.EventArgs e)
        {
            try
            {
                DialogResult diares;
                StreamWriter fout;

                diares = MessageBox.Show("Are you sure?", "Save Configuration", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

                switch (diares)
                {
                    case DialogResult.Yes:
                        //write all settings to file
                        fout = new StreamWriter(path + @"\config.txt", false);
                        fout.AutoFlush = false;
                        // Each header is followed by its value. [CTeams] goes last because
                        // LoadSettings reads every line after it as a team name.
                        fout.WriteLine("[CRefresh]");
                        fout.WriteLine(refreshfreq);
                        fout.WriteLine("[CShowReminderOnDay]");
                        fout.WriteLine(showreminder);
                        fout.WriteLine("[CShowHalftimePopup]");
                        fout.WriteLine(showhalftime);
                        fout.WriteLine("[CPlaySound]");
                        fout.WriteLine(playsound);
                        fout.WriteLine("[CLog]");
                        fout.WriteLine(uselog);
                        fout.WriteLine("[CUseFile]");
                        fout.WriteLine(usefile);
                        fout.WriteLine("[CTeams]");
                        //write the watch teams now
                        foreach (string watchteam in watchteams)
                        {
                            fout.WriteLine(watchteam);
                        }

                        //close the file
                        fout.Close();

                        // The shortcut in \Windows\StartUp points at the service executable.
                        // Unchecking deletes it, and File.Delete raises no error if it is already
                        // gone.
                        if (chkRunAtStartup.Checked == true)
                        {
                            CreateLink(path + @"\FootballMonitorService.exe", @"\Windows\StartUp\FootballMonitorService.lnk", "");
                        }
                        else
                        {
                            File.Delete(@"\Windows\StartUp\FootballMonitorService.lnk");
                        }

                        this.DialogResult = DialogResult.OK;
                        break;
                    case DialogResult.No:
                        this.DialogResult = DialogResult.OK;
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("btnSave_Click - " + ex.ToString());
            }
        }

        /// <summary>
        /// Writes a shortcut file whose single line is a number, "#", then the target. The target
        /// is quoted if it contains a space, and non-empty parameters follow it after a space. The
        /// number is the length of the trimmed destination plus the parameters plus 1, counted
        /// before quoting. For "\a b\x.exe" with no parameters that is 10 + 0 + 1 = 11, giving
        /// 11#"\a b\x.exe". Returns false if anything throws.
        /// </summary>
        private bool CreateLink(string destination, String shortCut, String parameters)
        {
            try
            {
                Boolean needQuotes = false;
                destination = destination.Trim();

                if (destination.IndexOf(' ') > -1)
                {
                    needQuotes = true;
                }

                String link = destination;
                int size = destination.Length + parameters.Length + 1;

                if (needQuotes == true)
                {
                    link = "\"" + link + "\"";
                }

                if (parameters != null && parameters.Length > 0)
                {
                    link = link + " " + parameters;
                }

                // FileMode.Create replaces any existing shortcut file.
                FileStream datei = new FileStream(shortCut, FileMode.Create, System.IO.FileAccess.Write, FileShare.ReadWrite);

                StreamWriter writer = new StreamWriter(datei);
                writer.WriteLine(size.ToString() + "#" + link);
                writer.Close();
                datei.Close();
            }
            catch
            {
                return false;
            }

            return true;
        }
        #endregion

        #region status section

        /// <summary>
        /// The button text doubles as the running state that btnStartService_Click checks, so both
        /// are set together.
        /// </summary>
        private void UpdateStatus()
        {
            if (IsProcessRunning("FootballMonitorService.exe") == true)
            {
                lblStatus.Text = "Current Status = Running";
                btnStartService.Text = "Stop Service";
            }
            else
            {
                lblStatus.Text = "Current Status = Stopped";
                btnStartService.Text = "Start Service";
            }
        }

        private void btnStartService_Click(object sender, EventArgs e)
        {
            if (btnStartService.Text == "Start Service")
            {
                StartService();
            }
            else
            {
                StopService();
            }
        }

        /// <summary>
        /// Launches the service executable from the application directory with a single space as
        /// the command line, then refreshes the status from a new snapshot.
        /// </summary>
        private void StartService()
        {
            ProcessInfo pInfo = new ProcessInfo();

            CreateProcess(path + @"\footballmonitorservice.exe", " ", IntPtr.Zero, IntPtr.Zero, 0, 0,
                          IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, pInfo);

            UpdateStatus();
        }

        /// <summary>
        /// Terminates the service only after a Yes, but refreshes the status either way.
        /// </summary>
        private void StopService()
        {
            DialogResult diares;

            diares = MessageBox.Show("Are you sure?", "Terminate Process", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

            if (diares == DialogResult.Yes)
            {
                ShutDownApp("FootballMonitorService.exe");
            }

            UpdateStatus();
        }

        /// <summary>
        /// Walks a process snapshot and terminates the first process whose executable name matches
        /// appName, ignoring case. Each entry is read into a 552-byte buffer, (4*3)+(2*260)+20,
        /// whose first four bytes are set to that size before Process32First is called. The process
        /// ID is read at byte 8, and the name as 256 bytes of UTF-16 from byte 36, cut at the first
        /// null character.
        /// </summary>
        public static void ShutDownApp(string appName)
        {
            IntPtr handle = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS | TH32CS_SNAPNOHEAPS, 0);

            // A failed snapshot returns INVALID_HANDLE_VALUE (-1), which this check rejects.
            if ((int)handle > 0)
            {

                byte[] lppe = new byte[(4 * 3) + (2 * 260) + 20];
                byte[] temp = BitConverter.GetBytes(lppe.Length);
                Buffer.BlockCopy(temp, 0, lppe, 0, temp.Length);

                int next = Process32First(handle, lppe);

                uint pid;

                while (next == 1)
                {
                    pid = BitConverter.ToUInt32(lppe, 8);
                    string strEXE = System.Text.Encoding.Unicode.GetString(lppe, 36, 256);
                    strEXE = strEXE.Substring(0, strEXE.IndexOf("\0"));

                    if (strEXE.ToUpper() == appName.ToUpper())
                    {
                        IntPtr hp;

                        hp = OpenProcess(PROCESS_TERMINATE, false, (int)pid);

                        // On a valid handle the process is ended with exit code 0 and the walk
                        // stops; if OpenProcess fails, the walk moves on to the next entry.
                        if (hp != (IntPtr)INVALID_HANDLE_VALUE)
                        {
                            TerminateProcess(hp, 0);
                            CloseHandle(hp);

                            break;
                        }
                    }

                    next = Process32Next(handle, lppe);
                }

                // The snapshot is closed whether or not a match was found.
                CloseToolhelp32Snapshot(handle);

            }
            else
            {
                MessageBox.Show("No Handle");
            }
        }

        /// <summary>
        /// Same snapshot walk as ShutDownApp, but it only reports whether a process with this name
        /// exists. The snapshot is closed on both the found and the not-found paths, and a failed
        /// snapshot counts as not running.
        /// </summary>
        public static bool IsProcessRunning(string appName)
        {
            IntPtr handle = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS | TH32CS_SNAPNOHEAPS, 0);

            if ((int)handle > 0)
            {
                byte[] lppe = new byte[(4 * 3) + (2 * 260) + 20];
                byte[] temp = BitConverter.GetBytes(lppe.Length);
                Buffer.BlockCopy(temp, 0, lppe, 0, temp.Length);



                int next = Process32First(handle, lppe);

                while (next == 1)
                {

                    uint pid = BitConverter.ToUInt32(lppe, 8);

                    string strEXE = System.Text.Encoding.Unicode.GetString(lppe, 36, 256);

                    strEXE = strEXE.Substring(0, strEXE.IndexOf("\0"));

                    if (strEXE.ToUpper() == appName.ToUpper())
                    {
                        CloseToolhelp32Snapshot(handle);
                        return true;
                    }

                    next = Process32Next(handle, lppe);
                }

                CloseToolhelp32Snapshot(handle);

            }

            return false;
        }

        #endregion 

        /// <summary>
        /// Receives the process and thread handles and IDs from CreateProcess. Sequential layout
        /// keeps the fields in declaration order for marshalling, and as a class it is passed by
        /// reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class ProcessInfo
        {
            public IntPtr hProcess, hThread;
            public int ProcessId, ThreadId;
        }
    }
}
