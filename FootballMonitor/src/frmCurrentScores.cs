/*
 * Shows the matches of one competition, taken from a match list shared with the calling form, as
 * rows of kick-off time, team buttons, scores and a details button on a scrollable panel. Refresh
 * empties that list, fetches the scores page chosen by the page number (or a local test file),
 * parses its HTML into CMatch objects and redraws. Settings come from config.txt in the assembly's
 * folder when the form is built. Clicking a team can add it to the watch list, which rewrites the
 * whole file. The calling form is hidden while this one is open and shown again when it closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Net;

using System.Collections;
using FootballMonitorService;

namespace FootballMonitor
{
    public class frmCurrentScores : System.Windows.Forms.Form
    {
        /// <summary>
        /// The calling form; it is hidden on Load and shown again on Closing.
        /// </summary>
        Form upwindow;
        System.Windows.Forms.MainMenu mainMenu1;
        MenuItem MIRefresh;

        /// <summary>
        /// Which of these four addresses is fetched depends on page; see LoadWebsiteData.
        /// </summary>
        string mainurl = "http://m.flashscores.co.uk/soccer/";
        string liveurl = "http://m.flashscores.co.uk/soccer/?s=2";
        string resultsurl = "http://m.flashscores.co.uk/soccer/?s=3";
        string tomorrowurl = "http://m.flashscores.co.uk/soccer/?d=1";
        /// <summary>
        /// Folder of the running assembly, where config.txt and test.txt are looked up.
        /// </summary>
        string path;
        VScrollBar scroll;
        Panel pnlLeagues;

        int refreshfreq;
        bool showreminder, showhalftime, playsound, usefile;
        /// <summary>
        /// Holds the caller's own list object after construction, so clearing or filling it here
        /// also changes what the caller holds.
        /// </summary>
        ArrayList matches = new ArrayList();

        int uselog = 0;

        /// <summary>
        /// Only matches whose competition equals this string are drawn.
        /// </summary>
        string comp;
        int page;

        /// <summary>
        /// Watched team names, filled by LoadSettings and written back in full by SaveConfig.
        /// </summary>
        ArrayList watchteams = new ArrayList();

        // 0 = Main, 1 = Live, 
        // 2 = Yesterdays results, 3 = Tomorrows matches
        public frmCurrentScores(System.Windows.Forms.Form upwindow, string competition,
                ArrayList matches, bool usefile, int page)
        {
            // Must run first so the panel and scroll bar exist before DrawMatches adds rows to
            // them.
            InitializeComponent();
            this.page = page;

            this.upwindow = upwindow;
            comp = competition;
            this.matches = matches;
            // This value is only provisional: LoadSettings runs next and replaces it if config.txt
            // has a [CUseFile] section.
            this.usefile = usefile;

            path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // Any missing file or bad value in config.txt throws from here, out of the
            // constructor, since LoadSettings catches nothing.
            LoadSettings();
            // Draws the list as handed in; nothing is fetched from the web until Refresh is
            // chosen.
            DrawMatches();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pnlLeagues = new System.Windows.Forms.Panel();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.MIRefresh = new System.Windows.Forms.MenuItem();
            this.scroll = new System.Windows.Forms.VScrollBar();
            // 
            // pnlLeagues
            // 
            this.pnlLeagues.Size = new System.Drawing.Size(224, 272);
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.MIRefresh);
            // 
            // MIRefresh
            // 
            this.MIRefresh.Text = "Refresh";
            this.MIRefresh.Click += new System.EventHandler(this.MIRefresh_Click);
            // 
            // scroll
            // 
            this.scroll.LargeChange = 30;
            this.scroll.Location = new System.Drawing.Point(224, 0);
            this.scroll.Size = new System.Drawing.Size(13, 264);
            this.scroll.ValueChanged += new System.EventHandler(this.scrollwindow);
            // 
            // frmCurrentScores
            // 
            this.ClientSize = new System.Drawing.Size(240, 215);
            this.Controls.Add(this.scroll);
            this.Controls.Add(this.pnlLeagues);
            this.Menu = this.mainMenu1;
            this.Text = "Current Scores";
            this.Resize += new System.EventHandler(this.frmResize);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmCurrentScores_Closing);
            this.Load += new System.EventHandler(this.frmCurrentScores_Load);
        }

        /// <summary>
        /// Each drawn match takes a 20 px row plus 5 px spacing, so rows start at y = 10, 35, 60
        /// and so on. Across a row, x moves 25 for the time, 60 for the home button, 25 for the
        /// home score, 60 for the away button and 23 for the away score, leaving the 12 px details
        /// button ending at 215, inside the 224 px panel. Controls are only added; removing the old
        /// ones is left to MIRefresh_Click.
        /// </summary>
        private void DrawMatches()
        {
            int y = 10;
            int yspacing = 5;
            int height = 20;
            int x = 10;

            // Matches of other competitions are skipped, and on the results page (page 2)
            // postponed matches are skipped as well.
            foreach (CMatch match in matches)
            {
                x = 10;

                // this is in this league so display the game
                if (match.competition == comp)
                {
                    // display unless on results page and match is postponed
                    if (page != 2 || match.postponed == false)
                    {

                        // starting time
                        Label time = new Label();
                        time.Location = new System.Drawing.Point(x, y + 5);
                        time.Size = new System.Drawing.Size(25, height);
                        time.Font = new System.Drawing.Font(time.Font.Name, 7, FontStyle.Regular);
                        time.Text = match.time;
                        pnlLeagues.Controls.Add(time);
                        x += 25;

                        // home team
                        Button home = new Button();
                        home.Location = new System.Drawing.Point(x, y);
                        home.Size = new System.Drawing.Size(60, height);
                        home.Font = new System.Drawing.Font(home.Font.Name, 7, FontStyle.Regular);
                        home.Text = match.hometeam;
                        home.BackColor = System.Drawing.SystemColors.Control;
                        // Both team buttons share one handler, which reads the team name back from
                        // the button's Text.
                        home.Click += new System.EventHandler(this.addTeam_Click);
                        pnlLeagues.Controls.Add(home);
                        x += 60;

                        // A home score of -1 stands for no score, as set when parsing finds no
                        // score link or empty link text.
                        if (match.homescore != -1 )
                        {
                            Label homescore = new Label();
                            homescore.Location = new System.Drawing.Point(x, y + 5);
                            homescore.Size = new System.Drawing.Size(20, height);
                            homescore.Font = new System.Drawing.Font(homescore.Font.Name, 7, FontStyle.Regular);
                            homescore.Text = match.homescore.ToString();
                            homescore.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                            pnlLeagues.Controls.Add(homescore);
                        }
                        x += 25;
                        // away team
                        Button away = new Button();
                        away.Location = new System.Drawing.Point(x, y);
                        away.Size = new System.Drawing.Size(60, height);
                        away.Font = new System.Drawing.Font(away.Font.Name, 7, FontStyle.Regular);
                        away.Text = match.awayteam;
                        away.BackColor = System.Drawing.SystemColors.Control;
                        away.Click += new System.EventHandler(this.addTeam_Click);
                        pnlLeagues.Controls.Add(away);
                        x += 60;

                        // The away score and the details button are drawn only under the same home
                        // score check, so an unplayed match has neither.
                        if (match.homescore != -1)
                        {
                            Label awayscore = new Label();
                            awayscore.Location = new System.Drawing.Point(x, y + 5);
                            awayscore.Size = new System.Drawing.Size(20, height);
                            awayscore.Font = new System.Drawing.Font(awayscore.Font.Name, 7, FontStyle.Regular);
                            awayscore.Text = match.awayscore.ToString();
                            awayscore.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                            pnlLeagues.Controls.Add(awayscore);
                            x += 23;
                            // match details
                            Controls.Windows.Forms.ButtonEx detail = new Controls.Windows.Forms.ButtonEx();
                            detail.Location = new System.Drawing.Point(x, y);
                            detail.Size = new System.Drawing.Size(12, height);
                            detail.Font = new System.Drawing.Font(away.Font.Name, 7, FontStyle.Regular);
                            detail.Text = ">";
                            // The Tag holds the full address of the match page, built from the
                            // site root and the relative link parsed from the HTML; details_Click
                            // reads it back.
                            detail.Tag = "http://m.flashscores.co.uk" + match.scorelink;
                            detail.BackColor = System.Drawing.SystemColors.Control;
                            detail.Click += new System.EventHandler(this.details_Click);
                            pnlLeagues.Controls.Add(detail);
                        }
                        // y only advances for drawn rows, so filtered matches leave no gaps.
                        y = y + height + yspacing;
                    }
                }
            }

            // Drops the spacing after the last row. For three drawn rows y ends at 85, giving a
            // panel 80 px tall; with no rows it is 5.
            this.pnlLeagues.Height = y - yspacing;

            // The scroll bar is shown only when the rows overflow the form, also after a refresh.
            if (pnlLeagues.Height < this.Height)
            {
                scroll.Visible = false;
            }
            else
            {
                scroll.Visible = true;
            }
        }

        /// <summary>
        /// Maps the scroll bar value onto a vertical offset for the panel. The highest value a user
        /// can reach is Maximum - LargeChange + 1, so that value divided by itself gives a ratio of
        /// 1 and moves the panel up by the full overflow. With the default Maximum of 100 and
        /// LargeChange 30, that divisor is 71; for a 400 px panel on a 215 px form, value 71 gives
        /// -185 and value 0 gives 0.
        /// </summary>
        private void scrollwindow(object sender, EventArgs e)
        {
            pnlLeagues.Location = new Point(pnlLeagues.Location.X, -(int)(scroll.Value / ((double)scroll.Maximum - scroll.LargeChange + 1) * (pnlLeagues.Height - this.Height)));
        }

        private void MIRefresh_Click(object sender, EventArgs e)
        {
            // This is the caller's list object, so the caller also sees it emptied and then
            // refilled by the parse below.
            matches.Clear();
            // The controls are copied into a separate list first, because removing them from the
            // collection that is being enumerated would break the loop. Each one, with the font
            // DrawMatches made for it, is disposed.
            foreach (Control con in new ArrayList(pnlLeagues.Controls))
            {
                pnlLeagues.Controls.Remove(con);
                con.Font.Dispose();
                con.Dispose();
            }

            // Refills matches from the web or the test file; DrawMatches then rebuilds every row
            // from the new list.
            LoadWebsiteData();
            DrawMatches();
        }

        /// <summary>
        /// Fetches the raw page text and hands it to the parser. Any exception ends with a message
        /// box, leaving matches as it was, which after a refresh is empty.
        /// </summary>
        private void LoadWebsiteData()
        {
            try
            {
                string data = null;

                // either use a test file or hit the scores website
                if (usefile)
                {
                    // Test mode reads test.txt from the assembly's folder instead of going to the
                    // web.
                    StreamReader sr = new StreamReader(path + "\\test.txt");
                    data = sr.ReadToEnd();
                    sr.Close();
                }
                    
                else
                {
                    // Page 0 is the main list, 1 live, 2 results and 3 tomorrow; any other number
                    // leaves data null, so nothing is parsed.
                    if (page == 0 )
                        data = OpenStream(mainurl);
                    else if (page == 1 )
                        data = OpenStream(liveurl);
                    else if (page == 2 )
                        data = OpenStream(resultsurl);
                    else if (page == 3 )
                        data = OpenStream(tomorrowurl);

                }
                // was able to read from the stream
                if (data != null)
                {
                    ProcessWebsiteData(data);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("LoadWebsiteData - " + e.ToString());
            }
        }

        /// <summary>
        /// Walks the score-data section of the page, keeping the current league name as headings
        /// appear and turning each block that ends in a line break into a CMatch appended to
        /// matches. Index arithmetic relies on the tag lengths in the markup: 4 for the opening
        /// heading tag, 5 for its closing tag and 6 for the line break tag.
        /// </summary>
        private void ProcessWebsiteData(string data)
        {
            try
            {
            int startindex, endindex;
            int innerstart, innerend;

            
            string time;
            string homeawayscore;
            string link;
            string teams;
            string[] teamsplit;
            bool completedate;
            bool postponed;
            string href;

            // mark all matches as not found
            foreach (CMatch match in matches)
            {
                // Every existing entry is marked not found before parsing; new matches are
                // appended after them.
                match.found = false;
            }

            string league;

            // Skips past the marker, its own length, and four more characters, which puts
            // startindex at the first league name, just after its opening heading tag.
            startindex = data.IndexOf("<div id=\"score-data\">") + "<div id=\"score-data\">".Length + 4;
            endindex = data.IndexOf("</h4>", startindex);

            // for reading the match day
            {
                if (endindex != -1)
                {
                    

                    league = data.Substring(startindex, endindex - startindex);


                    // Moves past the closing heading tag to the first match block.
                    startindex = endindex + 5;

                    while (true)
                    {
                        endindex = data.IndexOf("</div>", startindex);
                        // A closing div right at the current position ends the score section and
                        // the loop.
                        if (endindex == startindex)
                        {
                            break;
                        }

                        
// check for new league reached
                        endindex = data.IndexOf("<h4>", startindex);
                        // A heading tag right at the current position starts a new league; its
                        // text is read and parsing continues after the closing tag.
                        if (endindex == startindex)
                        {
                            
                        
                            
                            endindex = data.IndexOf("</h4>", startindex);

                            league = data.Substring(startindex + 4, endindex - startindex - 4);

                           // newday
                            startindex = endindex + 5;
                        }


                        
                        // end of game group
                        endindex = data.IndexOf("<br />", startindex) + 6;

                        // get data
                        homeawayscore = data.Substring(startindex, endindex - startindex);
                        
                        // time
                        innerstart = homeawayscore.IndexOf(">") + 1;
                        // If the block's first '>' sits at index 5, the text after it is a plain
                        // hours:minutes time to be converted to local time; anywhere else,
                        // completedate is set and the text is kept unchanged.
                        if (innerstart != 6)
                            completedate = true; 
                        else
                            completedate = false;

                        innerend = homeawayscore.IndexOf("<", innerstart);
                        time = homeawayscore.Substring(innerstart, innerend - innerstart);

                        // info is in hours colon minutes so compare to that
                        if (completedate == false)
                        {
                            time = TranslateTime(time);
                        }

                        // A span straight after the time is the postponed mark. That markup nests
                        // two spans, so the team text starts after the double closing span, which
                        // is 14 characters long.
                        if (homeawayscore.Substring(innerend, 5) == "<span")
                        {
                            innerstart = homeawayscore.IndexOf("</span></span>") + 14;
                            postponed = true;
                        }
                        else
                        {
                            // Without the postponed mark, team text starts after the first closing
                            // span, whose tag is 7 characters long.
                            innerstart = homeawayscore.IndexOf("</span>") + 7;
                            postponed = false;
                        }

                        innerend = homeawayscore.IndexOf("<strong>", innerstart);

                        // The team text runs up to the strong tag that wraps the score.
                        teams = homeawayscore.Substring(innerstart, innerend - innerstart);
                        


                        // team + score
                        teamsplit = teams.Split(new Char[] { '-' });

                        innerstart = homeawayscore.IndexOf("</strong>", innerend);
                        // Takes the text between the strong tags, which is either a link to the
                        // match page or something else.
                        link = homeawayscore.Substring(innerend + "<strong>".Length, innerstart - innerend - "<strong>".Length);
                            
                             
                            // A link gives the match page address from its href value (6 is the
                            // length of href=") and the score from the link text; an empty score,
                            // or no link at all, becomes "-1:-1", the no-score marker.
                            if (link != "" && link.Substring(0, 2) == "<a")
                            {

                                // get the href
                                int idstart = link.IndexOf("href=\"") + 6;
                                int idend = link.IndexOf("\"", idstart);

                                href = link.Substring(idstart, idend - idstart);

                                // get the text
                                idstart = link.IndexOf(">", idend) + 1;
                                idend = link.IndexOf("<", idstart);

                                homeawayscore = link.Substring(idstart, idend - idstart);
                                if (homeawayscore == "")
                                    homeawayscore = "-1:-1";
                            }
                            else
                            {
                                
                                href = "";
                                homeawayscore = "-1:-1";
                            }




                            // score
                            string[] scoresplit = homeawayscore.Split(new Char[] { ':' });

                            // remove AET on scores
                            if (scoresplit.Length > 1 && scoresplit[1].ToUpper().IndexOf("AET") >= 0)
                            {
                                scoresplit[1] = scoresplit[1].ToUpper().Replace("AET", "");
                            }

                            // remove PEN on scores
                            if (scoresplit.Length > 1 && scoresplit[1].ToUpper().IndexOf("PEN") >= 0)
                            {
                                scoresplit[1] = scoresplit[1].ToUpper().Replace("PEN", "");
                            }


                            // A bad score or missing team piece only skips this match with a
                            // message box showing its parts; the loop goes on with the next block.
                            try
                            {
                                CMatch match = new CMatch(
                                                            time,
                                                            completedate,
                                                            league,
                                                            teamsplit[0],
                                                            teamsplit[1],
                                                            Convert.ToInt32(scoresplit[0]),
                                                            Convert.ToInt32(scoresplit[1]),
                                                            postponed,
                                                            href
                                                        );
                                matches.Add(match);
                            }
                            catch
                            {
                                MessageBox.Show("ProcessWebsiteData - " + time + "|" + string.Join("|", teamsplit) + "|" + string.Join("|", scoresplit));
                            }


                            // endindex still points just past this block's line break, so the next
                            // pass starts at the following block or heading.
                            startindex = endindex;
                       
                    }
                }

                

            }
            }
            catch (Exception x)
            {
                MessageBox.Show("ProcessWebsiteData - " + x.ToString());
            }
        }

        private static string TranslateTime(string time)
        {
            DateTime systemtime;
            string returntime;

            try
            {
                // The text is parsed as a time of day and added to today's midnight. The result
                // has an unpadded hour and two-digit minutes, so 9:05 stays "9:05" when the offset
                // is zero.
                systemtime = DateTime.SpecifyKind(DateTime.Today.Add(TimeSpan.Parse(time)), DateTimeKind.Utc);
                // The parsed time is treated as a UTC time on today's date and turned into local
                // time. If parsing fails, null is returned and used as the kick-off text.
                returntime = systemtime.ToLocalTime().Hour + ":" + systemtime.ToLocalTime().Minute.ToString("00");
            }
            catch (Exception e)
            {
                
                MessageBox.Show("TranslateTime - " + e.ToString());
                return null;
            }

            return returntime;
        }

        
        /// <summary>
        /// Returns the whole text at url, reading it as a file when a file by that name exists and
        /// fetching it over HTTP otherwise. Every failure is shown in a message box and returns
        /// null.
        /// </summary>
        private static string OpenStream(string url)
        {
            try
            {
                
                string fulltext = null;

                Stream stream = null;

                if (File.Exists(url))
                {
                    StreamReader reader = new StreamReader(url);
                    fulltext = reader.ReadToEnd();
                    reader.Close();
                }
                else
                {
                    HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(url);

                    TimeSpan timespan = new TimeSpan(0, 0, 20);
                    // The request waits at most 20 seconds.
                    objRequest.Timeout = (int)timespan.TotalMilliseconds;


                    try
                    {
                        stream = objRequest.GetResponse().GetResponseStream();
                    }
                    catch (System.Net.WebException x)
                    {
                        if (x.Status == System.Net.WebExceptionStatus.ProtocolError)
                        {
                            MessageBox.Show("ERROR RESPONSE");
                            // On a protocol error the error page's body is still read and returned
                            // as the page text.
                            stream = x.Response.GetResponseStream();
                        }
                        else if (x.Status == System.Net.WebExceptionStatus.ConnectFailure)
                        {
                            // For these statuses and any other, stream stays null, so nothing is
                            // read and null is returned.
                            MessageBox.Show("CONNECTION ERROR");
                        }
                        else if (x.Status == System.Net.WebExceptionStatus.Timeout)
                        {
                            MessageBox.Show("TIMEOUT");
                        }
                        else if (x.Status == System.Net.WebExceptionStatus.ReceiveFailure)
                        {
                            MessageBox.Show("RECEIVEFAILURE");
                        }
                        else if (x.Status == System.Net.WebExceptionStatus.NameResolutionFailure)
                        {
                            MessageBox.Show("RECEIVEFAILURE");
                        }

                        else
                        {
                            MessageBox.Show("OpenStream3 - " + x.ToString());
                        }
                    }
                    
                    
                    if (stream != null)
                    {
                        try
                        {
                            StreamReader reader = new StreamReader(stream);
                            reader = new StreamReader(stream);
                            fulltext = reader.ReadToEnd();
                            reader.Close();
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show("OpenStream1 - " + e.ToString());
                        }
                    }

                }


                // Null here means neither the file nor the response gave any text.
                return fulltext;
            }
            catch (Exception e)
            {
                MessageBox.Show("OpenStream2 - " + e.ToString());
            }

            return null;
        }

        private void frmResize(object sender, EventArgs e)
        {
            // Keeps the scroll bar as tall as the form.
            scroll.Height = this.Height;
        }

        private void addTeam_Click(object sender, EventArgs e)
        {

            // The button's Text is the team name DrawMatches gave it.
            string team = ((Button)sender).Text;

            DialogResult dr = MessageBox.Show("Are you sure you want to add " + team.Trim() + " to the watch list?", 
                                                "Add Team to Watch list", 
                                                MessageBoxButtons.YesNo, 
                                                MessageBoxIcon.Question, 
                                                MessageBoxDefaultButton.Button1);

            if (dr == DialogResult.Yes)
            {
                // The trimmed name is appended without looking for an existing entry, so the same
                // team can be listed twice; SaveConfig then rewrites the whole file.
                watchteams.Add(team.Trim());
                SaveConfig();
            }
        }

        private void details_Click(object sender, EventArgs e)
        {
            // show user wait cursor
            Cursor.Current = Cursors.WaitCursor;

            string link = (string)((Controls.Windows.Forms.ButtonEx)sender).Tag;

            frmDetails frm = new frmDetails(this, link);
            // Runs modally, so the details form is disposed only after the user closes it.
            frm.ShowDialog();
            frm.Dispose();
        }
        


        /// <summary>
        /// Reads config.txt line by line. A line in brackets that matches a known header sets mode;
        /// every other line is parsed as a value for the current mode until the next header, so
        /// [CTeams] can be followed by any number of team lines. Lines before the first header have
        /// mode 0 and are ignored. Unknown bracketed lines count as values of the current section.
        /// </summary>
        private void LoadSettings()
        {
            watchteams.Clear();
            StreamReader sr = new StreamReader(path + "\\config.txt");

            string line = sr.ReadLine();

			int mode = 0;

            // loop until we get to the end of the file 
            do
            {
                bool isheader = true;

                // A null line from an empty file falls to default with mode 0, so nothing is set
                // and the loop ends.
                switch (line)
                {
                    // refresh frequency
                    case "[CRefresh]":
                        mode = 1;
                        break;
                    // contains listing of watched teams line by line
                    case "[CTeams]":
                        mode = 2;
                        break;
                    // force program to use a local file
                    case "[CUseFile]":
                        mode = 3;
                        break;
                    // test whether to pop-up a reminder
                    case "[CShowReminderOnDay]":
                        mode = 4;
                        break;
                    // test whether to show the halftime popup
                    case "[CShowHalftimePopup]":
                        mode = 5;
                        break;
                    // test whether to play a sound
                    case "[CPlaySound]":
                        mode = 6;
                        break;
                    case "[CLog]":
                        mode = 7;
                        break;
                    default:
                        isheader = false;
                        break;
                }

                if (!isheader)
                {
                switch (mode)
                {
                    // refresh frequency
                    case 1:
                        // The refresh value is clamped: 0 becomes 1 and 60 becomes 45; other
                        // values from 1 to 45, and negatives, are kept.
                        refreshfreq = Convert.ToInt32(line);

                        if (refreshfreq == 0)
                        {
                            refreshfreq = 1;
                        }

                        if (refreshfreq > 45)
                        {
                            refreshfreq = 45;
                        }

                        break;
                    // contains listing of watched teams line by line
                    case 2:
                        watchteams.Add(line);
                        break;
                    // force program to use a local file
                    case 3:
                        // bool.Parse accepts the "True" and "False" that SaveConfig writes; any
                        // other text throws.
                        usefile = bool.Parse(line);
                        break;
                    // test whether to pop-up a reminder
                    case 4:
                        showreminder = bool.Parse(line);

                        break;
                    // test whether to show the halftime popup
                    case 5:
                        showhalftime = bool.Parse(line);
                        break;
                    // test whether to play a sound
                    case 6:
                        playsound = bool.Parse(line);
                        break;
                    case 7:
                        uselog = int.Parse(line);
                        break;
                    default:
                        break;
                }
                }

                line = sr.ReadLine();
            }
            while (line != null);

            sr.Close();
        }

        /// <summary>
        /// Overwrites config.txt with every setting. Reading is driven by headers, so section order
        /// does not matter, but [CTeams] must come last because all lines after it are read as team
        /// names.
        /// </summary>
        private void SaveConfig()
        {
            
            StreamWriter sw = new StreamWriter(path + "\\config.txt", false);
            sw.AutoFlush = false;

            sw.WriteLine("[CRefresh]");
            sw.WriteLine(refreshfreq);

            sw.WriteLine("[CShowReminderOnDay]");
            sw.WriteLine(showreminder);
            
            sw.WriteLine("[CShowHalftimePopup]");
            sw.WriteLine(showhalftime);
            
            sw.WriteLine("[CPlaySound]");
            sw.WriteLine(playsound);


            sw.WriteLine("[CLog]");
            sw.WriteLine(uselog);

            sw.WriteLine("[CUseFile]");
            sw.WriteLine(usefile);
            

            sw.WriteLine("[CTeams]");

            foreach (string item in watchteams)
            {
                sw.WriteLine(item);
            }

            sw.Close();
        }

        private void frmCurrentScores_Load(object sender, EventArgs e)
        {
            this.upwindow.Hide();

            Cursor.Current = Cursors.Default;
        }

        private void frmCurrentScores_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.upwindow.Show();
        }

    }
}
