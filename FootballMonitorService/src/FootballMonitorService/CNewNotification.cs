using System.Windows.Forms;
namespace FootballMonitorService
{
    /// <summary>
    /// Builds a class which creates the update screens
    /// </summary>
    public class CNewNotification
    {
        string thometeam;
        string tawayteam;
        string tcomp;
        string ttime;
        string tlink;
        int    thomescore;
        int    tawayscore;

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="thometeam">Home team</param>
        /// <param name="tawayteam">Away team</param>
        /// <param name="thomescore">Home Score</param>
        /// <param name="tawayscore">Away Score</param>
        /// <param name="tcomp">Competition</param>
        /// <param name="ttime">Time Period</param>
        /// <param name="tlink">Link to Scorecard</param>
        public CNewNotification(string thometeam, string tawayteam, int thomescore, int tawayscore, string tcomp, string ttime, string tlink)
        {
            this.thometeam = thometeam;
            this.tawayteam = tawayteam;
            this.tcomp = tcomp;
            this.ttime = ttime;
            this.tlink = tlink;
            this.thomescore = thomescore;
            this.tawayscore = tawayscore;
        }
     
        /// <summary>
        /// Creates the actual update form
        /// </summary>
        public void CreateUpdateForm()
        {
            // The form gets copies of the stored values, so changing this notification afterwards
            // does not alter a form already shown.
            frmUpdate myUpdateForm = new frmUpdate(this.thometeam, this.tawayteam, this.thomescore, this.tawayscore, this.tcomp, this.ttime, this.tlink);
            // ShowDialog is modal and blocks this thread until the user closes the form, so
            // further score updates on this thread wait until then.
            myUpdateForm.ShowDialog();
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
            myUpdateForm.Dispose();
            myUpdateForm=null;
            return;
        }                          
    }
}
