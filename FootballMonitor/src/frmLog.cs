using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace FootballMonitor
{
	/// <summary>
	/// Summary description for frmLog.
	/// </summary>
	public class frmLog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox txtLog;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem MIRefresh;
		private System.Windows.Forms.Form upwindow;

		public frmLog(System.Windows.Forms.Form upwindow)
		{
			// Required for Windows Form Designer support
			InitializeComponent();
			this.upwindow = upwindow;
		}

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
			this.txtLog = new System.Windows.Forms.TextBox();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.MIRefresh = new System.Windows.Forms.MenuItem();

			this.txtLog.Multiline = true;
			this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtLog.Size = new System.Drawing.Size(240, 272);
			this.txtLog.Text = "";
			this.txtLog.WordWrap = false; // Force a horizontal scroll bar when text is too big so we have a break between each entry
			this.mainMenu1.MenuItems.Add(this.MIRefresh);
			this.MIRefresh.Text = "Refresh";
			this.MIRefresh.Click += new System.EventHandler(this.MIRefresh_Click);
			this.Controls.Add(this.txtLog);
			this.Menu = this.mainMenu1;
			this.Text = "Log";
			this.Resize += new System.EventHandler(this.frmLog_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmLog_Closing);
			this.Load += new System.EventHandler(this.frmLog_Load);
		}
		#endregion

		private void frmLog_Load(object sender, System.EventArgs e)
		{
			// The parent form is hidden here and shown again in Closing, so only one screen is
			// visible.
			upwindow.Hide();
			LoadFile();
			Cursor.Current = Cursors.Default;
		}

		private void MIRefresh_Click(object sender, System.EventArgs e)
		{
			LoadFile();
		}

		private void LoadFile()
		{
			// Local Variables
			string permpath;
			permpath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

			// The log is read from servicelog.bak in the application folder. When that file is
			// missing, "No log" is shown.
			if (File.Exists(permpath + "\\servicelog.bak"))
			{
				StreamReader r;
				r = new StreamReader(permpath + "\\servicelog.bak");
				string log = r.ReadToEnd ();
				r.Close();

				txtLog.Text = log;
			}
			else
			{
				txtLog.Text = "No log";
			}
		}

		private void frmLog_Resize(object sender, System.EventArgs e)
		{
			// The text box fills the whole form, so it follows every resize.
			txtLog.Size = this.Size;
		}

		private void frmLog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			upwindow.Show();
		}

	}
}
