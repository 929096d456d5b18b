/*
 * Shows a list of football competitions, one button each, built from a downloaded mobile scores
 * page or from a local test file. The constructor loads and parses the page into CMatch objects
 * held in the shared matches list, then draws the buttons. Refresh clears that list and the
 * buttons and repeats the same load-then-draw order. A button opens a modal scores form that gets
 * the whole list and the button's competition text. While this form is open, the form that opened
 * it is hidden.
 */
namespace FootballMonitor
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Windows.Forms;
    using FootballMonitorService;

    public class frmCurrentScoreLeagues : Form
    {
        /// <summary>
        /// The form hidden on Load and shown again on Closing.
        /// </summary>
        private Form upwindow;
        /// <summary>
        /// When true, LoadWebsiteData reads test.txt from the assembly's folder instead of
        /// downloading; the flag is also passed on to the scores form.
        /// </summary>
        private bool usefile = false;
        private string path;
        /// <summary>
        /// Chooses the feed: 0 to 3 select the four URLs below. In DrawMatches, page 2 also holds
        /// back postponed matches.
        /// </summary>
        private int page;
        private string mainurl = "http://m.flashscores.co.uk/soccer/";
        private string liveurl = "http://m.flashscores.co.uk/soccer/?s=2";
        private string resultsurl = "http://m.flashscores.co.uk/soccer/?s=3";
        private string tomorrowurl = "http://m.flashscores.co.uk/soccer/?d=1";
        /// <summary>
        /// Filled by ProcessWebsiteData, emptied by MIRefresh_Click and handed to frmCurrentScores.
        /// </summary>
        private ArrayList matches = new ArrayList();
        private Panel pnlLeagues;
        private MainMenu mainMenu1;
        private MenuItem MIRefresh;
        private VScrollBar scroll;

        /// <summary>
        /// Loading and drawing run synchronously here, so the buttons exist before the form is
        /// shown.
        /// </summary>
        public frmCurrentScoreLeagues(Form upwindow, int page)
        {
            this.InitializeComponent();
            this.upwindow = upwindow;
            this.page = page;
            this.path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            this.LoadWebsiteData();
            this.DrawMatches();
        }

        /// <summary>
        /// Only forwards to the base Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// The panel's height set here is replaced by DrawMatches. The scrollbar sits just right of
        /// the 220-pixel-wide panel.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlLeagues = new Panel();
            this.scroll = new VScrollBar();
            this.mainMenu1 = new MainMenu();
            this.MIRefresh = new MenuItem();
            this.pnlLeagues.Size = new Size(220, 272);
            this.scroll.LargeChange = 30;
            this.scroll.Location = new Point(224, 0);
            this.scroll.Size = new Size(13, 264);
            this.scroll.ValueChanged += new EventHandler(this.scrollwindow);
            this.mainMenu1.MenuItems.Add(this.MIRefresh);
            this.MIRefresh.Text = "Refresh";
            this.MIRefresh.Click += new EventHandler(this.MIRefresh_Click);
            base.ClientSize = new Size(240, 215);
            base.Controls.Add(this.scroll);
            base.Controls.Add(this.pnlLeagues);
            base.Menu = this.mainMenu1;
            this.Text = "Leagues";
            base.Resize += new EventHandler(this.frmResize);
            base.Closing += new CancelEventHandler(this.frmCurrentScoreLeagues_Closing);
            base.Load += new EventHandler(this.frmCurrentScoreLeagues_Load);
        }

        /// <summary>
        /// Any exception is shown in a message box, leaving the match list as it was.
        /// </summary>
        private void LoadWebsiteData()
        {
            try
            {
                string str = null;

                if (this.usefile)
                {
                    StreamReader r = new StreamReader(this.path + @"\test.txt");
                    str = r.ReadToEnd();
                    r.Close();
                }
                else if (this.page == 0)
                    str = OpenStream(this.mainurl);
                else if (this.page == 1)
                    str = OpenStream(this.liveurl);
                else if (this.page == 2)
                    str = OpenStream(this.resultsurl);
                else if (this.page == 3)
                    str = OpenStream(this.tomorrowurl);

                // A page value outside 0..3 or a failed download leaves str null, so the list stays
                // empty.
                if (str != null)
                    this.ProcessWebsiteData(str);
            }
            catch (Exception e)
            {
                MessageBox.Show("LoadWebsiteData - " + e.ToString());
            }
        }

        /// <summary>
        /// Parses the page by string scanning. Competition headings sit between h4 tags, and each
        /// match row ends at the next "&lt;br /&gt;". Parsing stops when a closing div starts
        /// exactly at the current position. Each row becomes a CMatch appended to matches.
        /// </summary>
        private void ProcessWebsiteData(string data)
        {
            try
            {
                int index, i, pos, endpos, linkstart, linkend;
                string strTime;
                bool alltime;
                bool postponed;
                string strCompetition;
                string strScore;
                string url;
                string strTemp;
                string strTeams;
                string strLink;
                string[] teams;
                string[] scores;

                // New rows are appended rather than merged with existing entries, so a refresh
                // depends on MIRefresh_Click clearing the list first.
                foreach (CMatch cm in this.matches)
                    cm.found = false;
                // Starts four characters past the opening score-data div, where the first
                // competition name is read up to the next </h4>.
                index = data.IndexOf("<div id=\"score-data\">") + "<div id=\"score-data\">".Length + 4;
                i = data.IndexOf("</h4>", index);
                // With no heading end after that point, nothing is parsed.
                if (i != -1)
                {
                    strCompetition = data.Substring(index, i - index);
                    // Five is the length of "</h4>".
                    index = i + 5;

                    // Ends only through the break below. An exception from unexpected text leaves
                    // through the outer catch and keeps the rows added so far.
                    while (true)
                    {
                        i = data.IndexOf("</div>", index);
                        if (i == index) break; // </div>
                        i = data.IndexOf("<h4>", index); // check for another heading
                        // A heading at the current position switches the competition for the rows
                        // after it. The four skipped characters are "<h4>".
                        if (i == index)
                        {
                            i = data.IndexOf("</h4>", index);
                            strCompetition = data.Substring(index + 4, i - index - 4); // gets competition name
                            index = i + 5;
                        }
                        // i becomes the end of this row, just past "<br />", and is used at the
                        // bottom of the loop as the start of the next row.
                        i = data.IndexOf("<br />", index) + 6; // get a match
                        strTemp = data.Substring(index, i - index); // gets a match row
                        pos = strTemp.IndexOf(">") + 1; // get match time
                        // When the first tag in the row is exactly six characters long (pos 6),
                        // the text is a clock time that gets converted. Any other leading tag sets
                        // alltime and keeps the text as shown.
                        if (pos != 6) alltime = true;
                        else alltime = false;
                        endpos = strTemp.IndexOf("<", pos);
                        strTime = strTemp.Substring(pos, endpos - pos);
                        // TranslateTime returns null on text it can't parse, so the stored time
                        // can be null.
                        if (!alltime) strTime = TranslateTime(strTime); // translate time to local time
                        // A span right after the time marks a postponed match. Team text then
                        // starts after the nested "</span></span>" (14 characters) instead of the
                        // first "</span>" (7).
                        if (strTemp.Substring(endpos, 5) == "<span") // check for postponed mark
                        {
                            pos = strTemp.IndexOf("</span></span>") + 14;
                            postponed = true; // postponed match
                        }
                        else
                        {
                            pos = strTemp.IndexOf("</span>") + 7;
                            postponed = false;
                        }
                        endpos = strTemp.IndexOf("<strong>", pos);
                        strTeams = strTemp.Substring(pos, endpos - pos);
                        // The text before "<strong>" is split on '-'. The first two parts become
                        // the two team names.
                        teams = strTeams.Split(new char[] { '-' });
                        pos = strTemp.IndexOf("</strong>", endpos);
                        strLink = strTemp.Substring((endpos + "<strong>".Length), pos - endpos - "<strong>".Length);
                        // When the strong element holds an anchor, its href becomes url and its
                        // text becomes the score. An empty score or a missing anchor gives
                        // "-1:-1", stored as -1 goals for each side.
                        if (strLink != "" && strLink.Substring(0, 2) == @"<a") // get match details link
                        {
                            linkstart = strLink.IndexOf("href=\"") + 6;
                            linkend = strLink.IndexOf("\"", linkstart);
                            url = strLink.Substring(linkstart, linkend - linkstart);
                            linkstart = strLink.IndexOf(">", linkend) + 1;
                            linkend = strLink.IndexOf("<", linkstart);
                            strScore = strLink.Substring(linkstart, linkend - linkstart);
                            if (strScore == "")
                                strScore = "-1:-1";
                        }
                        else
                        {
                            url = "";
                            strScore = "-1:-1";
                        }

                        // get score
                        scores = strScore.Split(new char[] { ':' });
                        // Suffixes are stripped so the number parses. For example, "2:1 aet"
                        // splits into "2" and "1 aet", which becomes "1 ", and Convert.ToInt32
                        // accepts the trailing space as 1.
                        if (scores.Length > 1 && scores[1].ToUpper().IndexOf("AET") >= 0)
                            scores[1] = scores[1].ToUpper().Replace("AET", "");

                        if (scores.Length > 1 && scores[1].ToUpper().IndexOf("PEN") >= 0)
                            scores[1] = scores[1].ToUpper().Replace("PEN", "");

                        // A row whose score isn't numeric or that has fewer than two teams is
                        // reported and skipped, and parsing continues.
                        try
                        {
                            CMatch cm = new CMatch(strTime, alltime, strCompetition, teams[0], teams[1], Convert.ToInt32(scores[0]), Convert.ToInt32(scores[1]), postponed, url);
                            this.matches.Add(cm);
                        }
                        catch 
                        {
                            MessageBox.Show("ProcessWebsiteData - " + strTime + "|" + string.Join("|", teams) + "|" + string.Join("|", scores));
                        }
                        index = i;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("ProcessWebsiteData - " + e.ToString());
            }
        }

        /// <summary>
        /// Returns the hour and padded minutes as text, or null after showing the error.
        /// </summary>
        static private string TranslateTime(string time)
        {
            DateTime testdate;
            string strActual;
            try
            {
                // The page time is read as UTC on today's date, so ToLocalTime shifts it by the
                // local offset, e.g. 15:00 at UTC+1 gives 16:00; minutes are padded to two
                // digits, hours are not.
                testdate = DateTime.SpecifyKind(DateTime.Today.Add(TimeSpan.Parse(time)), DateTimeKind.Utc);
                strActual = testdate.ToLocalTime().Hour + ":" + testdate.ToLocalTime().Minute.ToString("00");
            }
            catch (Exception e)
            {
                MessageBox.Show("TranslateTime - " + e.ToString());
                return null;
            }
            return strActual;
        }

        /// <summary>
        /// A url naming an existing file is read from disk. Otherwise an HTTP request is made with
        /// a 20-second timeout. Returns null when nothing could be read.
        /// </summary>
        static private string OpenStream(string url)
        {
            try
            {
                string content = null;
                Stream receiveStream = null;

                if (File.Exists(url))
                {
                    StreamReader r = new StreamReader(url);
                    content = r.ReadToEnd();
                    r.Close();
                }
                else
                {
                    HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                    myHttpWebRequest.Timeout = (int)new TimeSpan(0, 0, 20).TotalMilliseconds;

                    try
                    {
                        receiveStream = myHttpWebRequest.GetResponse().GetResponseStream();
                    }
                    catch (WebException we)
                    {
                        if (we.Status == WebExceptionStatus.ProtocolError)
                        {
                            MessageBox.Show("ERROR RESPONSE");
                            // A protocol error still has a response, so its body is returned as
                            // content and passed on for parsing.
                            receiveStream = we.Response.GetResponseStream();
                        }
                        else if (we.Status == WebExceptionStatus.ConnectFailure)
                        {
                            MessageBox.Show("CONNECTION ERROR");
                        }
                        else if (we.Status == WebExceptionStatus.Timeout)
                        {
                            MessageBox.Show("TIMEOUT");
                        }
                        else if (we.Status == WebExceptionStatus.ReceiveFailure)
                        {
                            MessageBox.Show("RECEIVEFAILURE");
                        }
                        else if (we.Status == WebExceptionStatus.NameResolutionFailure)
                        {
                            MessageBox.Show("NAMERESOLUTIONFAILURE");
                        }
                        else
                            MessageBox.Show("OpenStream3 - " + we.ToString());
                    }
                    if (receiveStream != null)
                    {
                        try
                        {
                            StreamReader r = new StreamReader(receiveStream);
                            r = new StreamReader(receiveStream);
                            content = r.ReadToEnd();
                            r.Close();
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show("OpenStream1 - " + e.ToString());
                        }
                    }
                }
                // Stays null when a network failure gave no response stream.
                return content;

            }
            catch (Exception e)
            {
                MessageBox.Show("OpenStream2 - " + e.ToString());
                return null;
            }
        }

        /// <summary>
        /// The button text, set by DrawMatches to the competition name, is passed with the full
        /// match list, file mode and page. The dialog is modal and disposed once closed.
        /// </summary>
        private void btn_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            frmCurrentScores fcs = new frmCurrentScores(this, ((Button)sender).Text, matches, this.usefile, this.page);
            fcs.ShowDialog();
            fcs.Dispose();
        }

        private void scrollwindow(object sender, EventArgs e)
        {
            // Value divided by (Maximum - LargeChange + 1) gives the reachable fraction from 0 to
            // 1. With Maximum 100 and LargeChange 30, a Value of 71 gives 1, so a 400-high panel
            // on a 200-high form moves to y = -200.
            this.pnlLeagues.Location = new Point(this.pnlLeagues.Location.X, -(int)((scroll.Value / ((double)scroll.Maximum - scroll.LargeChange + 1))
                * (this.pnlLeagues.Height - this.Height)));
        }

        /// <summary>
        /// Adds a button only where the competition differs from the previous button's. A
        /// competition that appears again after a different one gets a second button. Buttons are
        /// 30 high with a 10 gap starting at y = 10, so button n sits at 10 + 40(n-1).
        /// </summary>
        private void DrawMatches()
        {
            string strCompetition = "";
            int ypos = 10, gap = 10, btnsize = 30;
            Button btn;

            foreach (CMatch cm in matches)
            {
                if (cm.competition != strCompetition)
                {
                    // On page 2, a postponed match leaves strCompetition unchanged, so its
                    // competition gets a button at its first match that is not postponed.
                    if (page != 2 || !cm.postponed)
                    {
                        btn = new Button();
                        btn.Location = new Point(10, ypos);
                        btn.Size = new Size(200, btnsize);
                        btn.Text = cm.competition;
                        pnlLeagues.Controls.Add(btn);
                        btn.Click += new EventHandler(btn_Click);
                        ypos = ypos + btnsize + gap;
                        strCompetition = cm.competition;
                    }
                }
            }
            // Subtracting the final gap puts the panel's bottom at the last button's bottom edge:
            // three buttons give ypos 130 and a height of 120.
            this.pnlLeagues.Height = ypos - gap;
            // The scrollbar is shown only when the buttons overflow the form.
            if (this.pnlLeagues.Height < this.Height)
                this.scroll.Visible = false;
            else
                this.scroll.Visible = true;
        }

        /// <summary>
        /// Empties the list because parsing appends. Buttons are removed from the end backwards so
        /// removals don't shift indexes not yet visited, and each is disposed before reloading and
        /// redrawing.
        /// </summary>
        private void MIRefresh_Click(object sender, EventArgs e)
        {
            matches.Clear();
            for (int i = this.pnlLeagues.Controls.Count - 1; i >= 0; i--)
            {
                Control c = this.pnlLeagues.Controls[i];
                if (c.GetType().Equals(typeof(System.Windows.Forms.Button)))
                {
                    this.pnlLeagues.Controls.Remove(c);
                    c.Dispose();
                }
            }
            LoadWebsiteData();
            DrawMatches();
        }

        /// <summary>
        /// Keeps the scrollbar as tall as the form.
        /// </summary>
        private void frmResize(object sender, EventArgs e)
        {
            this.scroll.Height = this.Height;
        }

        /// <summary>
        /// Hides the opening form and resets the cursor to the default.
        /// </summary>
        private void frmCurrentScoreLeagues_Load(object sender, EventArgs e)
        {
            upwindow.Hide();
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Brings the opening form back when this one closes.
        /// </summary>
        private void frmCurrentScoreLeagues_Closing(object sender, CancelEventArgs e)
        {
            upwindow.Show();
        }
    }
}
