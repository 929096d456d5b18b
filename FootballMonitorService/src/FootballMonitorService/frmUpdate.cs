/*
 * Shows one match update in a fixed 240 by 120 form. The constructor fills six labels from its
 * arguments, and the OK menu item sets DialogResult to end a modal showing.
 */
using System.Windows.Forms;

namespace FootballMonitorService
{
    /// <summary>
    /// Shows one score update: the competition, the time and both teams with their scores
    /// </summary>
    public class frmUpdate : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblCompetition;
        private System.Windows.Forms.Label lblTime;
        private System.Windows.Forms.Label lblHomeTeam;
        private System.Windows.Forms.Label lblHomeScore;
        private System.Windows.Forms.Label lblAwayTeam;
        private System.Windows.Forms.Label lblAwayScore;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem MIOK;

        public frmUpdate(string hometeam, string awayteam, int homescore, int awayscore, string comp, string time, string link)
        {
            InitializeComponent();

            lblCompetition.Text = comp;
            lblTime.Text = time;
            lblHomeTeam.Text = hometeam;
            // -1 is ReadMatch's value for a match with no score yet, so it shows as an empty label
            // rather than "-1".
            lblHomeScore.Text = homescore == -1 ? "" : homescore.ToString();
            lblAwayTeam.Text = awayteam;
            lblAwayScore.Text = awayscore == -1 ? "" : awayscore.ToString();
        }

        private void InitializeComponent()
        {
            this.lblCompetition = new System.Windows.Forms.Label();
            this.lblTime = new System.Windows.Forms.Label();
            this.lblHomeTeam = new System.Windows.Forms.Label();
            this.lblHomeScore = new System.Windows.Forms.Label();
            this.lblAwayTeam = new System.Windows.Forms.Label();
            this.lblAwayScore = new System.Windows.Forms.Label();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.MIOK = new System.Windows.Forms.MenuItem();
            // 
            // lblCompetition
            // 
            this.lblCompetition.Location = new System.Drawing.Point(8, 8);
            this.lblCompetition.Size = new System.Drawing.Size(224, 20);
            // 
            // lblTime
            // 
            this.lblTime.Location = new System.Drawing.Point(8, 32);
            this.lblTime.Size = new System.Drawing.Size(224, 20);
            // 
            // lblHomeTeam
            // 
            this.lblHomeTeam.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblHomeTeam.Location = new System.Drawing.Point(8, 64);
            this.lblHomeTeam.Size = new System.Drawing.Size(184, 20);
            // 
            // lblHomeScore
            // 
            this.lblHomeScore.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblHomeScore.Location = new System.Drawing.Point(200, 64);
            this.lblHomeScore.Size = new System.Drawing.Size(32, 20);
            // 
            // lblAwayTeam
            // 
            this.lblAwayTeam.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblAwayTeam.Location = new System.Drawing.Point(8, 88);
            this.lblAwayTeam.Size = new System.Drawing.Size(184, 20);
            // 
            // lblAwayScore
            // 
            this.lblAwayScore.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblAwayScore.Location = new System.Drawing.Point(200, 88);
            this.lblAwayScore.Size = new System.Drawing.Size(32, 20);
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.MIOK);
            // 
            // MIOK
            // 
            this.MIOK.Text = "OK";
            this.MIOK.Click += new System.EventHandler(this.MIOK_Click);
            // 
            // frmUpdate
            // 
            this.ClientSize = new System.Drawing.Size(240, 120);
            this.Controls.Add(this.lblCompetition);
            this.Controls.Add(this.lblTime);
            this.Controls.Add(this.lblHomeTeam);
            this.Controls.Add(this.lblHomeScore);
            this.Controls.Add(this.lblAwayTeam);
            this.Controls.Add(this.lblAwayScore);
            this.Menu = this.mainMenu1;
            this.Text = "Score Update";
        }

        private void MIOK_Click(object sender, System.EventArgs e)
        {
            // Under ShowDialog, setting DialogResult closes the form and makes ShowDialog return
            // OK.
            this.DialogResult = DialogResult.OK;
        }
    }
}
