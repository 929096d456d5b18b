using System;

namespace FootballMonitorService
{
    /// <summary>
    /// A class which holds details about a particular match
    /// </summary>
    public class CMatch
    {
        /// <summary>
        /// Public fields with no validation, so callers may change any value after construction and
        /// nothing keeps the scores and flags consistent.
        /// </summary>
        public string time;
        public bool live;
        public bool postponed;
        public string competition;
        public string hometeam;
        public string awayteam;
        public int homescore;
        public int awayscore;
        /// <summary>
        /// Every match built by the constructor starts with this set to true, so a match made here
        /// is never initially marked as not found.
        /// </summary>
        public bool found;
        public string scorelink;
        /// <summary>
        /// The constructor never sets the two details fields, so they stay null until a caller
        /// assigns them.
        /// </summary>
        public string homedetails;
        public string awaydetails;
        public DateTime date;
        public bool tomorrow;
        public string originaltime;

        /// <summary>
        /// The match class constructor
        /// </summary>
        /// <param name="tim">The time of the match</param>
        /// <param name="liv">Whether the match is in progress</param>
        /// <param name="comp">The competition which the match is being played in</param>
        /// <param name="hteam">The home team</param>
        /// <param name="ateam">The away team</param>
        /// <param name="hscore">The home score</param>
        /// <param name="ascore">The away score</param>
        /// <param name="postp">Whether or not the match has been postponed</param>
        /// <param name="link">The link to the match scorecard</param>
        public CMatch(string tim, bool liv, string comp, string hteam, string ateam, int hscore, int ascore, bool postp, string link)
        {
            this.time = tim;
            this.live = liv;
            this.competition = comp;
            this.hometeam = hteam;
            this.awayteam = ateam;
            this.homescore = hscore;
            this.awayscore = ascore;
            this.found = true;
            this.postponed = postp;
            this.scorelink = link;
        }

        /// <summary>
        /// A fixture: the day and kick-off time of the match, with no live state or scorecard link
        /// </summary>
        public CMatch(DateTime date, string comp, string hteam, string ateam, int hscore, int ascore)
        {
            this.date = date.Date;
            this.tomorrow = (this.date == DateTime.Today.AddDays(1));
            this.originaltime = date.Hour + ":" + date.Minute.ToString("00");
            this.time = this.originaltime;
            this.competition = comp;
            this.hometeam = hteam;
            this.awayteam = ateam;
            this.homescore = hscore;
            this.awayscore = ascore;
            this.found = true;
            this.scorelink = "";
        }
    }
}
