// Stand-in for the three score sites the programs read (m.flashscores.co.uk, sports.opera.com and
// www.leagueday.com), which can't be reached here. It is not those sites: it is an HTTP proxy on
// 127.0.0.1 that renders their pages, in the markup the programs parse, from its own data file,
// re-read on every request. Start: mono ScoreSites.exe <port> <matches.txt> <competitions.txt>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

class ScoreSites
{
    class Goal { public string minute, scorer, team; }

    class Match
    {
        public int id, day;
        public TimeSpan kickoff;
        public string competition, home, away, state;
        public List<Goal> goals = new List<Goal>();
        public int HomeGoals { get { return goals.Count(g => g.team == home); } }
        public int AwayGoals { get { return goals.Count(g => g.team == away); } }
        public bool Started { get { return state != "NS" && state != "PP"; } }
    }

    static string datafile, competitionsfile;

    static void Main(string[] args)
    {
        datafile = args[1];
        competitionsfile = args[2];
        TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("Score sites stand-in listening on 127.0.0.1:" + args[0]);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            ThreadPool.QueueUserWorkItem(delegate { Answer(client); });
        }
    }

    static void Answer(TcpClient client)
    {
        try
        {
            NetworkStream stream = client.GetStream();
            StreamReader reader = new StreamReader(stream);
            string[] request = reader.ReadLine().Split(' ');
            while (reader.ReadLine() != "")
            {
            }
            // The request target is parsed as an absolute URI, as a proxy receives it. A path-only
            // target, which web servers answer, makes new Uri throw here, so the client gets no
            // response before the connection is closed.
            string body = Page(new Uri(request[1]));
            byte[] bytes = Encoding.UTF8.GetBytes(body ?? "Not found");
            string head = (body == null ? "HTTP/1.0 404 Not Found" : "HTTP/1.0 200 OK")
                + "\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n";
            byte[] headbytes = Encoding.ASCII.GetBytes(head);
            stream.Write(headbytes, 0, headbytes.Length);
            stream.Write(bytes, 0, bytes.Length);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
        client.Close();
    }

    static string Page(Uri uri)
    {
        List<Match> matches = ReadMatches();
        string query = uri.Query;
        if (uri.Host == "m.flashscores.co.uk" && uri.AbsolutePath == "/soccer/")
        {
            if (query == "")
                return ScoreList(matches.Where(m => m.day == 0));
            if (query == "?s=2")
                return ScoreList(matches.Where(m => m.day == 0 && m.Started && m.state != "FT"));
            if (query == "?s=3")
                return ScoreList(matches.Where(m => m.day == -1 && (m.state == "FT" || m.state == "PP")));
            if (query == "?d=1")
                return ScoreList(matches.Where(m => m.day == 1));
            return null;
        }
        if (uri.Host == "m.flashscores.co.uk" && uri.AbsolutePath.StartsWith("/match/"))
        {
            Match match = matches.FirstOrDefault(m => "/match/" + m.id + "/" == uri.AbsolutePath);
            return match == null ? null : Details(match);
        }
        if (uri.Host == "sports.opera.com" && uri.AbsolutePath == "/page.php")
        {
            string name = Competition(1, QueryValue(query, "round_id"));
            return name == null ? null : Table(matches.Where(m => m.competition == name).ToList());
        }
        if (uri.Host == "www.leagueday.com" && uri.AbsolutePath == "/allmatches.asp")
        {
            string name = Competition(2, QueryValue(query, "league"));
            return name == null ? null : Fixtures(matches.Where(m => m.competition == name));
        }
        return null;
    }

    static List<Match> ReadMatches()
    {
        List<Match> matches = new List<Match>();
        string[] lines = File.ReadAllLines(datafile);
        for (int i = 0; i < lines.Length; i++)
        {
            if (lines[i].Trim() == "" || lines[i].StartsWith("#"))
                continue;
            string[] f = lines[i].Split('|');
            Match m = new Match { id = i + 1, day = int.Parse(f[0]), kickoff = TimeSpan.Parse(f[1]), competition = f[2], home = f[3], away = f[4], state = f[5] };
            foreach (string goal in f[6].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] g = goal.Split(',');
                m.goals.Add(new Goal { minute = g[0], scorer = g[1], team = g[2] });
            }
            matches.Add(m);
        }
        return matches;
    }

    // The competitions.txt name whose field (1 number, 2 matches URL) has this value.
    static string Competition(int field, string value)
    {
        foreach (string line in File.ReadAllLines(competitionsfile))
        {
            string[] f = line.Split('|');
            if (f.Length > field && f[field] == value)
                return f[0];
        }
        return null;
    }

    static string QueryValue(string query, string name)
    {
        foreach (string pair in query.TrimStart('?').Split('&'))
            if (pair.StartsWith(name + "="))
                return Uri.UnescapeDataString(pair.Substring(name.Length + 1));
        return null;
    }

    static string ScoreList(IEnumerable<Match> list)
    {
        StringBuilder page = new StringBuilder("<html><body><h1>Soccer</h1><div id=\"score-data\">");
        List<Match> matches = list.ToList();
        List<string> competitions = matches.Select(m => m.competition).Distinct().ToList();
        foreach (string competition in competitions)
        {
            page.Append("<h4>" + competition + "</h4>");
            foreach (Match m in matches.Where(x => x.competition == competition).OrderBy(x => x.kickoff))
            {
                string kickoff = m.kickoff.Hours + ":" + m.kickoff.Minutes.ToString("00");
                if (m.state == "NS")
                    page.Append("<span>" + kickoff + "</span>" + m.home + " - " + m.away + "<strong></strong><br />");
                else if (m.state == "PP")
                    page.Append("<span>" + kickoff + "<span class=\"pp\">Postp.</span></span>" + m.home + " - " + m.away + "<strong></strong><br />");
                else
                    page.Append((m.state == "FT" ? "<span class=\"fin\">FT" : "<span class=\"live\">" + (m.state == "HT" ? "HT" : m.state + "'"))
                        + "</span>" + m.home + " - " + m.away + "<strong><a href=\"/match/" + m.id + "/\">" + m.HomeGoals + ":" + m.AwayGoals + "</a></strong><br />");
            }
        }
        return page.Append("</div></body></html>").ToString();
    }

    static string Details(Match m)
    {
        StringBuilder page = new StringBuilder("<html><body><div id=\"detail\"><h3>" + m.home + " - " + m.away + "</h3><strong>"
            + m.HomeGoals + ":" + m.AwayGoals + "</strong><h4>Summary</h4>");
        foreach (Goal g in m.goals)
            page.Append("<div class=\"event\"><div class=\"time-box\">" + g.minute + "'</div><span class=\"icon soccer-ball\"></span></div>"
                + g.scorer + " [" + g.team + "]<br />");
        return page.Append("</div></div></body></html>").ToString();
    }

    static string Table(List<Match> matches)
    {
        // played, won, drawn, lost, for, against for each team of the competition
        Dictionary<string, int[]> teams = new Dictionary<string, int[]>();
        foreach (Match m in matches)
        {
            foreach (string team in new string[] { m.home, m.away })
                if (!teams.ContainsKey(team))
                    teams[team] = new int[6];
            if (m.state != "FT")
                continue;
            Count(teams[m.home], m.HomeGoals, m.AwayGoals);
            Count(teams[m.away], m.AwayGoals, m.HomeGoals);
        }
        StringBuilder page = new StringBuilder("<html><body><table class=\"standings\"><tr><th>#</th><th>Team</th><th>P</th><th>W</th>"
            + "<th>D</th><th>L</th><th>F</th><th>A</th><th>GD</th><th>Pts</th></tr>");
        int rank = 0;
        foreach (KeyValuePair<string, int[]> t in teams.OrderByDescending(x => x.Value[1] * 3 + x.Value[2]).ThenByDescending(x => x.Value[4] - x.Value[5]).ThenBy(x => x.Key))
        {
            int[] v = t.Value;
            page.Append("<tr><td class=\"rank\">" + (++rank) + "</td><td>" + t.Key + "</td><td>" + v[0] + "</td><td>" + v[1] + "</td><td>" + v[2]
                + "</td><td>" + v[3] + "</td><td>" + v[4] + "</td><td>" + v[5] + "</td><td>" + (v[4] - v[5]) + "</td><td>" + (v[1] * 3 + v[2]) + "</td></tr>");
        }
        return page.Append("</table></body></html>").ToString();
    }

    static void Count(int[] team, int scored, int conceded)
    {
        team[0]++;
        team[scored > conceded ? 1 : scored == conceded ? 2 : 3]++;
        team[4] += scored;
        team[5] += conceded;
    }

    static string Fixtures(IEnumerable<Match> matches)
    {
        StringBuilder page = new StringBuilder("<html><body><table cellspacing='0' cellpadding='3' class='statnowidth' width='94%'>"
            + "<tr><th>Date</th><th>Home</th><th>Away</th><th>Result</th></tr>");
        int row = 0;
        foreach (Match m in matches.OrderBy(x => x.day).ThenBy(x => x.kickoff))
        {
            string result = m.state == "FT" ? m.HomeGoals + "-" + m.AwayGoals : m.state == "PP" ? "pp." : "&nbsp;";
            page.Append("<tr class='trow" + (row++ % 2 + 1) + "'><td>" + DateTime.Today.AddDays(m.day).Add(m.kickoff).ToString("yyyy-MM-dd HH:mm")
                + "</td><td>" + m.home + "</td><td>" + m.away + "</td><td>" + result + "</td></tr>");
        }
        return page.Append("</table></body></html>").ToString();
    }
}
