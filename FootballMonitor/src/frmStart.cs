/*
 * Runs the start menu of the program: Main hands this form to Application.Run, and each button
 * then opens another screen with ShowDialog, which blocks until that screen closes, before
 * disposing it. The four score buttons differ only in the mode number they pass to
 * frmCurrentScoreLeagues, along with this form as its parent. Each opening button except Configure
 * first sets the wait cursor, which the opened form resets on load.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Reflection;

namespace FootballMonitor
{
	/// <summary>
	/// Summary description for frmStart.
	/// </summary>
	public class frmStart : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnConfigure;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Button btnExit;
		private System.Windows.Forms.Button btnCurrentScores;
		private System.Windows.Forms.Button btnTodaysMatches;
		private System.Windows.Forms.Button btnViewLog;
		private System.Windows.Forms.MenuItem MIAbout;
		private System.Windows.Forms.Button btnResults;
		private System.Windows.Forms.Button btnTomorrow;

		// Global Variables
		private string path;

		public frmStart()
		{
			// Required for Windows Form Designer support
			InitializeComponent();

			// CodeBase gives the assembly location, and its directory is the application folder.
			path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase); 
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
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.MIAbout = new System.Windows.Forms.MenuItem();
			this.btnConfigure = new System.Windows.Forms.Button();
			this.btnExit = new System.Windows.Forms.Button();
			this.btnCurrentScores = new System.Windows.Forms.Button();
			this.btnTodaysMatches = new System.Windows.Forms.Button();
			this.btnViewLog = new System.Windows.Forms.Button();
			this.btnResults = new System.Windows.Forms.Button();
			this.btnTomorrow = new System.Windows.Forms.Button();

			// mainMenu1
			this.mainMenu1.MenuItems.Add(this.MIAbout);
			// MIAbout
			this.MIAbout.Text = "About";
			this.MIAbout.Click += new System.EventHandler(this.MIAbout_Click);
			// btnConfigure
			this.btnConfigure.Location = new System.Drawing.Point(8, 176);
			this.btnConfigure.Size = new System.Drawing.Size(224, 40);
			this.btnConfigure.Text = "Configure";
			this.btnConfigure.Click += new System.EventHandler(this.btnConfigure_Click);
			// btnExit
			this.btnExit.Location = new System.Drawing.Point(8, 224);
			this.btnExit.Size = new System.Drawing.Size(224, 40);
			this.btnExit.Text = "Exit";
			this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
			// btnCurrentScores
			this.btnCurrentScores.Location = new System.Drawing.Point(8, 8);
			this.btnCurrentScores.Size = new System.Drawing.Size(108, 40);
			this.btnCurrentScores.Text = "Live Scores";
			this.btnCurrentScores.Click += new System.EventHandler(this.btnCurrentScores_Click);
			// btnTodaysMatches
			this.btnTodaysMatches.Location = new System.Drawing.Point(124, 8);
			this.btnTodaysMatches.Size = new System.Drawing.Size(108, 40);
			this.btnTodaysMatches.Text = "All Today";
			this.btnTodaysMatches.Click += new System.EventHandler(this.btnTodaysMatches_Click);
			// btnViewLog
			this.btnViewLog.Location = new System.Drawing.Point(8, 104);
			this.btnViewLog.Size = new System.Drawing.Size(224, 40);
			this.btnViewLog.Text = "View Log";
			this.btnViewLog.Click += new System.EventHandler(this.btnViewLog_Click);
			// btnResults
			this.btnResults.Location = new System.Drawing.Point(8, 56);
			this.btnResults.Size = new System.Drawing.Size(108, 40);
			this.btnResults.Text = "Results";
			this.btnResults.Click += new System.EventHandler(this.btnResults_Click);
			// btnTomorrow
			this.btnTomorrow.Location = new System.Drawing.Point(124, 56);
			this.btnTomorrow.Size = new System.Drawing.Size(108, 40);
			this.btnTomorrow.Text = "All Tomorrow";
			this.btnTomorrow.Click += new System.EventHandler(this.btnTomorrow_Click);

			// frmStart
			this.ClientSize = new System.Drawing.Size(242, 272);
			this.Controls.Add(this.btnCurrentScores);
			this.Controls.Add(this.btnConfigure);
			this.Controls.Add(this.btnExit);
			this.Controls.Add(this.btnTodaysMatches);
			this.Controls.Add(this.btnViewLog);
			this.Controls.Add(this.btnResults);
			this.Controls.Add(this.btnTomorrow);
			this.Menu = this.mainMenu1;
			this.Text = "Football Monitor";
		}
		#endregion

		/// <summary>
		/// Application.Run keeps the message loop alive until this form closes, so all further work
		/// runs from the click handlers below.
		/// </summary>
		static void Main() 
		{
			Application.Run(new frmStart());
		}

		/// <summary>
		/// Configure gets no parent reference and no wait cursor, unlike the other screens.
		/// </summary>
		private void btnConfigure_Click(object sender, System.EventArgs e)
		{
			frmConfigure frmConfigure1;
			frmConfigure1 = new frmConfigure();
			frmConfigure1.ShowDialog();
			// A form shown with ShowDialog is not disposed when it closes, so it is disposed here
			// once ShowDialog returns.
			frmConfigure1.Dispose();
		}

		private void btnExit_Click(object sender, System.EventArgs e)
		{
			// Closing the start form ends Application.Run and so exits the application.
			this.Close();
		}

		private void btnCurrentScores_Click(object sender, System.EventArgs e)
		{
			// The wait cursor stays up until the opened form resets it to default in its Load
			// handler.
			Cursor.Current = Cursors.WaitCursor;
			frmCurrentScoreLeagues frmDisplayScores;
			// The number passed picks the view: 1 for live scores, 0 for today's fixtures, 2 for
			// yesterday's results, 3 for tomorrow.
			frmDisplayScores = new frmCurrentScoreLeagues(this, 1); // Display current (today)
			// ShowDialog blocks this handler until the scores form closes, so only one score view
			// is open at a time.
			frmDisplayScores.ShowDialog();
			frmDisplayScores.Dispose();
		}

		private void btnTodaysMatches_Click(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			frmCurrentScoreLeagues frmDisplayScores;
			frmDisplayScores = new frmCurrentScoreLeagues(this, 0); // Display fixtures (today)
			frmDisplayScores.ShowDialog();
			frmDisplayScores.Dispose();
		}

		private void btnViewLog_Click(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			frmLog frmLog1;
			// frmLog uses this reference to hide the start form while the log is shown and to show
			// it again when the log closes.
			frmLog1 = new frmLog(this);
			frmLog1.ShowDialog();
			frmLog1.Dispose();

		}

		private void MIAbout_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show("Built by Alex Carter\n\r\n\ralex.carter@mail.example", "Football Monitor", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
		}

		private void btnResults_Click(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			frmCurrentScoreLeagues frmDisplayScores;
			// Mode 2 follows the same open, wait and dispose steps as the other score buttons.
			frmDisplayScores = new frmCurrentScoreLeagues(this, 2); // Display results (yesterday)
			frmDisplayScores.ShowDialog();
			frmDisplayScores.Dispose();
		}

		private void btnTomorrow_Click(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			frmCurrentScoreLeagues frmDisplayScores;
			// Mode 3 is the last of the four score views.
			frmDisplayScores = new frmCurrentScoreLeagues(this, 3); // Display tomorrow
			frmDisplayScores.ShowDialog();
			frmDisplayScores.Dispose();
		}

	}
}
