/*
 * Polls a scores page on a timer and pops up changes for matches that involve watched teams. Main
 * runs a message loop whose timer calls Poll. Each Poll rereads config.txt through LoadSettings,
 * fetches today's page (or test.txt) and hands it to ProcessWebsiteData, which parses each row
 * with ReadMatch and passes the result to CheckMatch. The matches list carries the watched matches
 * from one poll to the next, so CheckMatch can compare their score and time with the previous poll
 * and call Notify on a change. Matches missing from the current page are dropped after each parse,
 * and Log appends to servicelog.bak only for levels up to uselog.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;

namespace FootballMonitorService
{
    /// <summary>
    /// The service: polls today's scores and pops up the updates of the watched teams' matches
    /// </summary>
    public class CService
    {
        /// <summary>
        /// Prefix for config.txt, test.txt and servicelog.bak, which are joined to it with a
        /// backslash.
        /// </summary>
        private string path;
        private string mainurl = "http://m.flashscores.co.uk/soccer/";
        /// <summary>
        /// The watched matches seen in the last parse, found again by their pair of team names;
        /// CheckMatch replaces each entry with the newest CMatch, so comparisons are always against
        /// the previous poll.
        /// </summary>
        private ArrayList matches = new ArrayList();
        private ArrayList watchteams = new ArrayList();
        /// <summary>
        /// Minutes between polls; LoadSettings clamps it to 1..45, and it is 1 until a config sets
        /// it.
        /// </summary>
        private int refreshfreq = 1;
        /// <summary>
        /// These start false and, like refreshfreq and uselog, keep their last value when a later
        /// config.txt lacks their section, because LoadSettings assigns them only when a value line
        /// appears.
        /// </summary>
        private bool showreminder, showhalftime, playsound, usefile;
        /// <summary>
        /// Log writes a message only when its level is at most this value: 0 writes nothing, 1 adds
        /// errors and updates, 2 adds the poll summary, 3 adds every watched row.
        /// </summary>
        private int uselog = 0;

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="path">The program's folder, which holds config.txt and servicelog.bak</param>
        public CService(string path)
        {
            this.path = path;
        }

        static void Main()
        {
            CService service = new CService(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

            // Polls from the message loop, so a closed popup leaves the screen at once;
            // runs until the process is ended
            Timer timer = new Timer();
            // An interval of 1 makes the first poll run almost as soon as the loop starts; later
            // intervals come from the refresh setting read in each poll.
            timer.Interval = 1;
            timer.Tick += delegate
            {
                // Stopping the timer and starting it again after Poll makes each wait begin when
                // the poll ends, so a slow request does not shorten the next wait.
                timer.Enabled = false;
                service.Poll();
                // Read after Poll, so a refresh value changed in config.txt applies from the next
                // wait on; for example, 5 gives 300000 ms.
                timer.Interval = service.refreshfreq * 60000;
                timer.Enabled = true;
            };
            timer.Enabled = true;
            // Runs the loop with no main form, so the timer ticks and popup windows get their
            // messages.
            Application.Run();
        }

        /// <summary>
        /// Reads the settings and today's page, and pops up what changed for the watched matches
        /// </summary>
        public void Poll()
        {
            // Any exception (a missing or malformed config.txt, a failed or timed-out request)
            // ends this poll and is logged at level 1. A failure before ProcessWebsiteData leaves
            // matches untouched. Until a config has been read, uselog is 0, so such errors are not
            // written.
            try
            {
                LoadSettings();

                string data;

                if (usefile)
                {
                    // With the file setting on, a saved page is parsed instead of the live one.
                    data = File.ReadAllText(path + "\\test.txt");
                }
                else
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mainurl);
                    // 20 seconds, i.e. 20000 ms, for GetResponse.
                    request.Timeout = (int)new TimeSpan(0, 0, 20).TotalMilliseconds;
                    StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream());
                    data = reader.ReadToEnd();
                    reader.Close();
                }

                int count = ProcessWebsiteData(data);
                // After pruning, matches.Count is the number of watched matches on today's page.
                Log(2, "Poll - " + count + " matches, " + matches.Count + " watched");
            }
            catch (Exception e)
            {
                Log(1, "Poll - " + e.Message);
            }
        }

        /// <summary>
        /// A header line selects a section, and each line after it up to the next header is a value
        /// of that section; lines before the first header are ignored. Any other bracketed line
        /// counts as a value: under [CTeams] it becomes a team. A repeated value overwrites the
        /// earlier one, except for teams. An empty or non-boolean line under a boolean section
        /// throws and ends the poll. For example, [CRefresh] followed by 60 gives 45, and 0 gives
        /// 1.
        /// </summary>
        private void LoadSettings()
        {
            string setting = "";

            // Only the team list is rebuilt on each read; the other settings are overwritten in
            // place.
            watchteams.Clear();

            foreach (string line in File.ReadAllLines(path + "\\config.txt"))
            {
                switch (line)
                {
                    case "[CRefresh]":
                    case "[CTeams]":
                    case "[CUseFile]":
                    case "[CShowReminderOnDay]":
                    case "[CShowHalftimePopup]":
                    case "[CPlaySound]":
                    case "[CLog]":
                        setting = line;
                        break;
                    default:
                        if (setting == "[CRefresh]")
                            refreshfreq = Math.Max(1, Math.Min(45, Convert.ToInt32(line)));
                        else if (setting == "[CTeams]")
                            watchteams.Add(line);
                        else if (setting == "[CUseFile]")
                            usefile = bool.Parse(line);
                        else if (setting == "[CShowReminderOnDay]")
                            showreminder = bool.Parse(line);
                        else if (setting == "[CShowHalftimePopup]")
                            showhalftime = bool.Parse(line);
                        else if (setting == "[CPlaySound]")
                            playsound = bool.Parse(line);
                        else if (setting == "[CLog]")
                            uselog = int.Parse(line);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the rows of the score list as frmCurrentScoreLeagues does; returns how many were read
        /// </summary>
        private int ProcessWebsiteData(string data)
        {
            int count = 0;
            int index, i;
            string competition;
            string row;

            // all kept matches are not found until the page shows them again
            foreach (CMatch cm in matches)
            {
                // Entries that still hold an object from an earlier poll after the parse keep
                // found false and are removed below.
                cm.found = false;
            }

            // Moves past the 21-character opening div, and 4 more past the <h4> expected right
            // after it, so index points at the first competition name.
            index = data.IndexOf("<div id=\"score-data\">") + "<div id=\"score-data\">".Length + 4;
            i = data.IndexOf("</h4>", index);

            // With no </h4>, no rows are read, but the prune below still removes every kept match.
            if (i != -1)
            {
                competition = data.Substring(index, i - index);
                index = i + 5;

                // The list ends where the next text at index is the closing </div>.
                while (data.IndexOf("</div>", index) != index)
                {
                    // another competition
                    if (data.IndexOf("<h4>", index) == index)
                    {
                        i = data.IndexOf("</h4>", index);
                        competition = data.Substring(index + 4, i - index - 4);
                        index = i + 5;
                    }

                    // The row runs up to and including "<br />" (6 characters), so the next row
                    // starts right after it.
                    i = data.IndexOf("<br />", index) + 6;
                    row = data.Substring(index, i - index);

                    // A row that fails to parse is logged and skipped, and the remaining rows are
                    // still read.
                    try
                    {
                        CheckMatch(ReadMatch(row, competition));
                        // Counts every row read, whether or not a watched team plays in it.
                        count++;
                    }
                    catch (Exception e)
                    {
                        Log(1, "ProcessWebsiteData - " + row + " - " + e.Message);
                    }

                    index = i;
                }
            }

            // the watched matches no longer on the page are dropped
            for (i = matches.Count - 1; i >= 0; i--)
            {
                if (!((CMatch)matches[i]).found)
                {
                    matches.RemoveAt(i);
                }
            }

            return count;
        }

        private static CMatch ReadMatch(string row, string competition)
        {
            string url = "";
            string score = "-1:-1";

            // a clock time follows a plain span, a state (minute, HT, FT) a longer opening tag
            int pos = row.IndexOf(">") + 1;
            // A plain "<span>" puts the first '>' at index 5, so pos is 6 and the text is a
            // kick-off time such as "15:00". Any longer opening tag, including the one before FT,
            // gives live true.
            bool live = (pos != 6);
            int endpos = row.IndexOf("<", pos);
            string time = row.Substring(pos, endpos - pos);
            // A nested span right after the time marks a postponed match, so the teams start after
            // both closing tags (14 characters) rather than after one (7).
            bool postponed = (row.Substring(endpos, 5) == "<span");

            if (postponed)
                pos = row.IndexOf("</span></span>") + 14;
            else
                pos = row.IndexOf("</span>") + 7;

            endpos = row.IndexOf("<strong>", pos);
            // "Chelsea - Everton" splits into "Chelsea " and " Everton"; the spaces stay, and
            // SameTeam trims them when comparing.
            string[] teams = row.Substring(pos, endpos - pos).Split('-');
            // The text inside <strong> (8 characters): empty before kick-off, and a link holding
            // the score otherwise.
            string link = row.Substring(endpos + 8, row.IndexOf("</strong>", endpos) - endpos - 8);

            if (link != "" && link.Substring(0, 2) == "<a")
            {
                pos = link.IndexOf("href=\"") + 6;
                endpos = link.IndexOf("\"", pos);
                url = link.Substring(pos, endpos - pos);
                pos = link.IndexOf(">", endpos) + 1;
                // The link text, such as "2:1"; an empty text falls back to the no-score value
                // below.
                score = link.Substring(pos, link.IndexOf("<", pos) - pos);

                if (score == "")
                    score = "-1:-1";
            }

            string[] scores = score.Split(':');
            // Markers for extra time or penalties are removed from the away score, e.g. "2:1 aet"
            // gives "1 ", which Convert.ToInt32 accepts with its trailing space.
            scores[1] = scores[1].ToUpper().Replace("AET", "").Replace("PEN", "");

            return new CMatch(time, live, competition, teams[0], teams[1], Convert.ToInt32(scores[0]), Convert.ToInt32(scores[1]), postponed, url);
        }

        /// <summary>
        /// Keeps a watched match and pops up its new score, its half time, or its reminder
        /// </summary>
        private void CheckMatch(CMatch match)
        {
            // Rows with no watched team are neither kept nor notified.
            if (!WatchThisMatch(match))
                return;

            Log(3, match.competition + " - " + match.time + " " + match.hometeam + " " + match.homescore + " - " + match.awayscore + " " + match.awayteam);

            for (int i = 0; i < matches.Count; i++)
            {
                CMatch last = (CMatch)matches[i];

                // A match is identified by its home and away names; the first kept entry with both
                // names wins.
                if (SameTeam(last.hometeam, match.hometeam) && SameTeam(last.awayteam, match.awayteam))
                {
                    matches[i] = match;

                    // Notifies when either score differs, or, with the half-time popup on, when
                    // the time first becomes HT. For example, a kept 0:0 at "44" followed by 1:0
                    // at "45" notifies. A match still at HT in the next poll does not notify
                    // again, because last.time is already "HT".
                    if (last.homescore != match.homescore || last.awayscore != match.awayscore
                        || (showhalftime && match.time == "HT" && last.time != "HT"))
                    {
                        Notify(match);
                    }

                    return;
                }
            }

            // A first sighting never reports a score. Only a match that has not started and is not
            // postponed gives a reminder; a match first seen live or finished is kept without a
            // popup.
            matches.Add(match);

            // a match of the day that has not started yet
            if (showreminder && !match.live && !match.postponed)
                Notify(match);
        }

        private bool WatchThisMatch(CMatch match)
        {
            foreach (string team in watchteams)
            {
                if (SameTeam(match.hometeam, team) || SameTeam(match.awayteam, team))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Teams are compared trimmed and without regard to case, as CScores does
        /// </summary>
        private static bool SameTeam(string a, string b)
        {
            return a.Trim().ToUpper() == b.Trim().ToUpper();
        }

        private void Notify(CMatch match)
        {
            // Logged at level 1, so every update is written whenever logging is on.
            Log(1, "Update - " + match.hometeam + " " + match.homescore + " - " + match.awayscore + " " + match.awayteam + " (" + match.time + ")");

            if (playsound)
                System.Media.SystemSounds.Exclamation.Play();

            new CNewNotification(match.hometeam, match.awayteam, match.homescore, match.awayscore, match.competition, match.time, match.scorelink).CreateUpdateForm();
        }

        private void Log(int level, string text)
        {
            if (uselog >= level)
            {
                // Reopened in append mode and closed for each line, so the log keeps growing
                // across polls and runs.
                StreamWriter sw = new StreamWriter(path + "\\servicelog.bak", true);
                sw.WriteLine(DateTime.Now.ToString() + " " + text);
                sw.Close();
            }
        }
    }
}
