using System.Drawing;
using System.Windows.Forms;



namespace FootballMonitor
{
	/// <summary>
	/// Summary description for frmNotifications.
	/// </summary>
	public class frmNotifications : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lbl;
		public System.Windows.Forms.CheckBox chkReminderOnDay;
		public System.Windows.Forms.CheckBox chkHalftimePopup;
		public System.Windows.Forms.CheckBox chkPlaySound;
		private System.Windows.Forms.Label label1;
		public System.Windows.Forms.ComboBox cmbLogLevel;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem MIOK;
		public System.Windows.Forms.ComboBox cmbFrequency;

		/// <summary>
		/// Settings dialog that shows the values passed in and sets DialogResult to OK from its OK
		/// menu item. Its public controls let the caller read back the user's choices.
		/// </summary>
		public frmNotifications(bool ReminderOnDay, bool HalfTimePopup, bool PlaySound, int Frequency, int LogLevel)
		{
			// Required for Windows Form Designer support
			InitializeComponent();
			
			// Display variables
			chkReminderOnDay.Checked = ReminderOnDay;
			chkHalftimePopup.Checked = HalfTimePopup;
			chkPlaySound.Checked = PlaySound;
			// Frequency runs from 1 to 10 while the list index runs from 0 to 9, so Frequency 5
			// selects index 4, the item "5".
			cmbFrequency.SelectedIndex = Frequency - 1;
			// The log level items are "0" to "3", so the index equals the level.
			cmbLogLevel.SelectedIndex = LogLevel;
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
			this.lbl = new System.Windows.Forms.Label();
			this.cmbFrequency = new System.Windows.Forms.ComboBox();
			this.chkReminderOnDay = new System.Windows.Forms.CheckBox();
			this.chkHalftimePopup = new System.Windows.Forms.CheckBox();
			this.chkPlaySound = new System.Windows.Forms.CheckBox();
			this.cmbLogLevel = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.MIOK = new System.Windows.Forms.MenuItem();

			// mainMenu1
			this.mainMenu1.MenuItems.Add(this.MIOK);
			// MIOK
			this.MIOK.Text = "OK";
			this.MIOK.Click += new System.EventHandler(this.MIOK_Click);
			// lbl
			this.lbl.Location = new System.Drawing.Point(8, 8);
			this.lbl.Size = new System.Drawing.Size(224, 20);
			this.lbl.Text = "Refresh Frequency during matches (mins)";
      // cmbFrequency
			this.cmbFrequency.DisplayMember = "0";
			this.cmbFrequency.Items.Add("1");
			this.cmbFrequency.Items.Add("2");
			this.cmbFrequency.Items.Add("3");
			this.cmbFrequency.Items.Add("4");
			this.cmbFrequency.Items.Add("5");
			this.cmbFrequency.Items.Add("6");
			this.cmbFrequency.Items.Add("7");
			this.cmbFrequency.Items.Add("8");
			this.cmbFrequency.Items.Add("9");
			this.cmbFrequency.Items.Add("10");
			this.cmbFrequency.Location = new System.Drawing.Point(8, 32);
			this.cmbFrequency.Size = new System.Drawing.Size(100, 21);
			this.cmbFrequency.ValueMember = "0"; 
			// chkReminderOnDayy
			this.chkReminderOnDay.Location = new System.Drawing.Point(8, 64);
			this.chkReminderOnDay.Size = new System.Drawing.Size(176, 20);
			this.chkReminderOnDay.Text = "Show Match Reminder on Day";
			// chkHalftimePopup
			this.chkHalftimePopup.Location = new System.Drawing.Point(8, 96);
			this.chkHalftimePopup.Size = new System.Drawing.Size(176, 20);
			this.chkHalftimePopup.Text = "Show Halftime Popup";
			// chkPlaySound
			this.chkPlaySound.Location = new System.Drawing.Point(8, 128);
			this.chkPlaySound.Size = new System.Drawing.Size(176, 20);
			this.chkPlaySound.Text = "Play Sounds";
			// cmbLogLevel
			this.cmbLogLevel.DisplayMember = "0";
			this.cmbLogLevel.Items.Add("0");
			this.cmbLogLevel.Items.Add("1");
			this.cmbLogLevel.Items.Add("2");
			this.cmbLogLevel.Items.Add("3");
			this.cmbLogLevel.Location = new System.Drawing.Point(8, 184);
			this.cmbLogLevel.Size = new System.Drawing.Size(100, 21);
			this.cmbLogLevel.ValueMember = "0"; 
			// label1
			this.label1.Location = new System.Drawing.Point(8, 160);
			this.label1.Size = new System.Drawing.Size(224, 20);
			this.label1.Text = "Log Level";

			this.Controls.Add(this.chkHalftimePopup);
			this.Controls.Add(this.chkReminderOnDay);
			this.Controls.Add(this.cmbFrequency);
			this.Controls.Add(this.lbl);
			this.Controls.Add(this.chkPlaySound);
			this.Controls.Add(this.cmbLogLevel);
			this.Controls.Add(this.label1);
			this.Menu = this.mainMenu1;
			this.Text = "Notifications";

		}
		#endregion

		private void MIOK_Click(object sender, System.EventArgs e)
		{
			// Setting DialogResult on a form shown as a modal dialog closes it and returns OK to
			// the caller.
			DialogResult = DialogResult.OK;
		}
	}
}
