/*
 * Tests the league table, fixture list, scrolling score control and competition and team choosers.
 * Each reads pages through Site, and most keep a cache in the test assembly folder that a later
 * form reads in place of the site. Helpers build the settings and texts each form takes and reach
 * protected handlers and private fields by reflection. Dialogs are driven by steps queued on Ui,
 * which run in the order the dialogs open, nested ones included.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FootballMonitor;
using FootballMonitor.Controls.Windows.Forms;
using FootballMonitorService;
using Xunit;

public class OtherVersionTests
{
    const string TableUrl = "http://sports.opera.com/page.php?sport=soccer&language_id=en&page=competition&view=tables&round_id=1";
    const string FixturesUrl = "http://www.leagueday.com/allmatches.asp?league=england-premier-league";

    /// <summary>
    /// The two lists are stored by reference, so a form that edits the settings' lists changes the
    /// caller's list too. path points at the test folder, so caches and texts.txt are read and
    /// written there.
    /// </summary>
    static CSettings Settings(ArrayList teams, ArrayList competitions)
    {
        CSettings settings = new CSettings();
        settings.forecolor = Color.White;
        settings.path = Ui.folder;
        settings.backgroundimage = "background.gif";
        settings.watchteams = teams;
        settings.watchcompetitions = competitions;
        return settings;
    }

    static CTexts Texts()
    {
        return new CTexts(Path.Combine(Ui.folder, "texts.txt"));
    }

    /// <summary>
    /// The tests below expect this competition's caches under lg1.dat and lg1.mat.
    /// </summary>
    static readonly CCompetition premier = new CCompetition("England:Premier League|1|england-premier-league");

    // Shows the form until it has painted; painting shows no message box.
    static void Show(Form form)
    {
        // Start clears the messages, so the Empty check covers only what appears while this form
        // is shown. The queued step closes the form once Ui hands it over.
        Ui.Start(DialogResult.OK);
        Ui.Then(f => f.Close());
        form.ShowDialog();
        Assert.Empty(Ui.messages);
    }

    [Fact]
    public void TableReadsTheStandingsAndCachesThem()
    {
        // Removing the cache makes the first form fetch from the site.
        File.Delete(Path.Combine(Ui.folder, "lg1.dat"));
        using (Site site = new Site())
        {
            // an error page leaves no table, and a drag over none shows no error
            Ui.Start(DialogResult.OK);
            // No page is registered yet, so Site answers 404 with the body Not found, and the form
            // reports that once. The press at y 50 and the move to y 20 then drag over an empty
            // table.
            CLeagueControl none = Ui.Get<CLeagueControl>(new frmTable(Settings(new ArrayList(), new ArrayList()), premier, Texts()), "league");
            Call(none, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 50, 50, 0));
            Call(none, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 50, 20, 0));
            Assert.Null(none.Data);
            Assert.Equal(new[] { "ERROR RESPONSE\nNot found" }, Ui.messages);

            // The header row uses th cells and is expected to be skipped. Each data row gives a
            // rank cell, a name and eight numbers, ten cells in all.
            site.pages[TableUrl] = "<table><tr><th>#</th><th>Team</th><th>P</th></tr>"
                + "<tr><td class=\"rank\">1</td><td>Liverpool</td><td>3</td><td>2</td><td>1</td><td>0</td><td>4</td><td>2</td><td>2</td><td>7</td></tr>"
                + "<tr><td class=\"rank\">2</td><td>Arsenal</td><td>2</td><td>1</td><td>1</td><td>0</td><td>3</td><td>2</td><td>1</td><td>4</td></tr></table>";
            frmTable table = new frmTable(Settings(new ArrayList(), new ArrayList()), premier, Texts());
            Show(table);

            ArrayList rows = Ui.Get<CLeagueControl>(table, "league").Data;
            Assert.Equal(new[] { "1", "Liverpool", "3", "2", "1", "0", "4", "2", "2", "7" }, ((string[])rows[0]).Take(10));
            Assert.Equal(new[] { "2", "Arsenal", "2", "1", "1", "0", "3", "2", "1", "4" }, ((string[])rows[1]).Take(10));
            // The cache keeps each row as its cells joined by '|', so its first line begins with
            // the first row's ten values.
            Assert.StartsWith("1|Liverpool|3|2|1|0|4|2|2|7", Ui.Read("lg1.dat"));

            // opened again, the cache is read and not the site
            site.pages.Clear();
            // With the pages cleared, any fetch would get a 404. Two requested URLs, the error
            // page and the first load, show that this form made no request.
            table = new frmTable(Settings(new ArrayList(), new ArrayList()), premier, Texts());
            Assert.Equal(rows.Cast<string[]>(), Ui.Get<CLeagueControl>(table, "league").Data.Cast<string[]>());
            Assert.Equal(2, site.asked.Count);

            // a refresh answered with an error page keeps the table and its cache
            string cache = Ui.Read("lg1.dat");
            // Restarting clears the messages, so only the refresh's error is counted.
            Ui.Start(DialogResult.OK);
            table.Menu.MenuItems[0].PerformClick();
            Assert.Equal(rows.Cast<string[]>(), Ui.Get<CLeagueControl>(table, "league").Data.Cast<string[]>());
            Assert.Equal(cache, Ui.Read("lg1.dat"));
            Assert.Equal(new[] { "ERROR RESPONSE\nNot found" }, Ui.messages);
        }
    }

    /// <summary>
    /// The result cell holds a score such as 2-1, a non-breaking space for a match not yet played,
    /// or pp. for a postponed one.
    /// </summary>
    static string Fixture(string date, string home, string away, string result)
    {
        return "<tr class='trow1'><td>" + date + "</td><td>" + home + "</td><td>" + away + "</td><td>" + result + "</td></tr>";
    }

    /// <summary>
    /// Renders each match as date, time, home, score-score and away, so the order and the -1
    /// placeholders compare as text.
    /// </summary>
    static string[] Listed(frmMatches matches)
    {
        return Ui.Get<ArrayList>(matches, "matches").Cast<CMatch>()
            .Select(m => m.date.ToString("yyyy-MM-dd") + " " + m.originaltime + " " + m.hometeam + " " + m.homescore + "-" + m.awayscore + " " + m.awayteam).ToArray();
    }

    [Fact]
    public void FixturesListSortedWithScoresAndRefreshReadsTheSite()
    {
        File.Delete(Path.Combine(Ui.folder, "lg1.mat"));
        using (Site site = new Site())
        {
            string table = "<table cellspacing='0' cellpadding='3' class='statnowidth' width='94%'>";
            // The rows arrive out of order. The list is expected sorted by kick-off while the
            // cache keeps the page order, and both a blank result and pp. give -1 for each score.
            site.pages[FixturesUrl] = table + Fixture("2099-01-09 15:00", "Chelsea", "Arsenal", "&nbsp;") + Fixture("2099-01-02 17:30", "Everton", "Fulham", "2-1")
                + Fixture("2099-01-02 12:30", "Brentford", "Leeds", "pp.") + "</table>";
            Ui.Start(DialogResult.OK);
            frmMatches matches = new frmMatches(Settings(new ArrayList(), new ArrayList()), premier, Texts());

            Assert.Equal(new string[0], Ui.messages);
            Assert.Equal(new[] { "2099-01-02 12:30 Brentford -1--1 Leeds", "2099-01-02 17:30 Everton 2-1 Fulham", "2099-01-09 15:00 Chelsea -1--1 Arsenal" }, Listed(matches));
            Assert.Equal("2099-01-09 15:00|Chelsea|Arsenal|-1|-1\n2099-01-02 17:30|Everton|Fulham|2|1\n2099-01-02 12:30|Brentford|Leeds|-1|-1\n", Ui.Read("lg1.mat"));

            // The refreshed page has a single row, and the list is expected to hold only that row,
            // so a refresh replaces the list and does not merge.
            site.pages[FixturesUrl] = table + Fixture("2099-01-09 15:00", "Chelsea", "Arsenal", "0-3") + "</table>";
            matches.Menu.MenuItems[0].PerformClick();
            Assert.Equal(new[] { "2099-01-09 15:00 Chelsea 0-3 Arsenal" }, Listed(matches));
            // Shown after the refresh, the form must paint without raising a message box.
            Show(matches);
        }
    }

    /// <summary>
    /// The method is looked up on Control, but Invoke dispatches virtually, so the override on the
    /// control's own type runs.
    /// </summary>
    static void Call(Control control, string method, EventArgs e)
    {
        typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
    }

    /// <summary>
    /// A negative y skips the tap, so the call only reads the current selection, as after key
    /// presses.
    /// </summary>
    static string Selected(CScores scores, int tapy)
    {
        if (tapy >= 0)
        {
            Call(scores, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 50, tapy, 0));
            Call(scores, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 50, tapy, 0));
        }
        CMatch selected = Ui.Get<CMatch>(scores, "selected");
        return selected == null ? null : selected.hometeam;
    }

    [Fact]
    public void ScoresTapAndKeysSelectRowsButNotHeaders()
    {
        // from the cache: a header for each day (20 high), then rows 18 high
        Ui.Write("lg1.mat", "2099-01-09 15:00|Chelsea|Arsenal|-1|-1\n2099-01-02 17:30|Everton|Fulham|2|1\n2099-01-02 12:30|Brentford|Leeds|-1|-1\n");
        frmMatches matches = new frmMatches(Settings(new ArrayList(), new ArrayList()), premier, Texts());
        CScores scores = Ui.Get<CScores>(matches, "scores");

        // Sorted by kick-off, y 10 falls in the first day's header, 30 and 50 in that day's two
        // rows, 70 in the next day's header and 85 in its only row.
        Assert.Null(Selected(scores, 10));
        Assert.Equal("Brentford", Selected(scores, 30));
        Assert.Equal("Everton", Selected(scores, 50));
        Assert.Null(Selected(scores, 70));
        Assert.Equal("Chelsea", Selected(scores, 85));
        // Up from the last row crosses the header to the row above. Of the next two Ups, the
        // second finds the first row already selected and leaves it there.
        Call(scores, "OnKeyDown", new KeyEventArgs(Keys.Up));
        Assert.Equal("Everton", Selected(scores, -1));
        Call(scores, "OnKeyDown", new KeyEventArgs(Keys.Up));
        Call(scores, "OnKeyDown", new KeyEventArgs(Keys.Up));
        Assert.Equal("Brentford", Selected(scores, -1));
        Call(scores, "OnKeyDown", new KeyEventArgs(Keys.Down));
        Assert.Equal("Everton", Selected(scores, -1));

        // a drag scrolls the list; after the release, a move with no press leaves it there
        scores.Height = 40;
        // The press at 300 and the release at 280 follow a move to 280, so the offset moves by the
        // drag, 300 - 280, giving -20.
        MoveTo(scores, 300);
        Call(scores, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 100, 300, 0));
        MoveTo(scores, 280);
        Call(scores, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 100, 280, 0));
        Assert.Equal(-20, Ui.Get<int>(scores, "scrolloffset"));
        MoveTo(scores, 260);
        Assert.Equal(-20, Ui.Get<int>(scores, "scrolloffset"));

        // a shorter list then ends the view at its last row: 3 + header 20 + row 18 in 40
        scores.AddScores(new ArrayList(Ui.Get<ArrayList>(matches, "matches").GetRange(0, 1)), Settings(new ArrayList(), new ArrayList()), Texts());
        Assert.Equal(-1, Ui.Get<int>(scores, "scrolloffset"));
    }

    // The pointer moves on the display, where the device stand-in reads it; the animation tick
    // between moves lets the control repaint.
    static void MoveTo(CScores scores, int y)
    {
        // The pointer and the event carry the same point at x 100, so either source gives the same
        // y.
        Cursor.Position = new Point(100, y);
        typeof(CScores).GetField("renderLockFlag", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(scores, false);
        Call(scores, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 100, y, 0));
    }

    /// <summary>
    /// ButtonEx texts in control-tree order, used to check which choices a chooser lists.
    /// </summary>
    static string[] Buttons(Form f)
    {
        return Ui.All<ButtonEx>(f).Select(b => b.Text).ToArray();
    }

    /// <summary>
    /// First throws when no button has that exact text, which fails the test.
    /// </summary>
    static void Press(Form f, string text)
    {
        Ui.Click(Ui.All<ButtonEx>(f).First(b => b.Text == text));
    }

    [Fact]
    public void ChooseCompetitionsMergesTheToggledCompetitions()
    {
        // Toggling Premier League on and Championship off should replace England's entries and
        // keep Spain's untouched.
        ArrayList competitions = new ArrayList(new[] { "England:Championship", "Spain:La Liga" });
        string[] countries = null, english = null;
        Ui.Start(DialogResult.OK);
        // Press opens the country dialog modally, so the next queued step runs inside that call,
        // and f.Close runs only after that dialog returns.
        Ui.Then(f =>
        {
            countries = Buttons(f);
            Press(f, "England");
            f.Close();
        });
        Ui.Then(f =>
        {
            english = Buttons(f);
            Press(f, "England:Premier League");
            Press(f, "England:Championship");
            f.Menu.MenuItems[0].PerformClick();
        });

        // A list in the second argument and null in the third make the dialog choose competitions.
        // The teams test passes them the other way round.
        new frmChooseCompetitions(Settings(null, competitions), competitions, null, "", "", "", Texts(), false).ShowDialog();

        Assert.Equal(new[] { "England", "Italy", "Scotland", "Spain" }, countries);
        Assert.Equal(new[] { "England:Premier League", "England:Championship" }, english);
        Assert.Equal(new[] { "England:Premier League", "Spain:La Liga" }, competitions.Cast<string>());
    }

    [Fact]
    public void ChooseTeamsWalksCountryCompetitionTeamsAndSearches()
    {
        // These names feed the search below: only those with ar in them, in any case, are expected
        // among the results.
        Ui.Write("teams.txt", "Arsenal\nBarcelona\nCharlton\nChelsea\nRangers\n");
        ArrayList teams = new ArrayList(new[] { "Arsenal", "Celtic" });
        // Celtic is not an English team, so it is expected to survive the edits made under
        // England.
        frmChooseCompetitions choose = new frmChooseCompetitions(Settings(teams, null), null, teams, "", "", "", Texts(), false);
        string[] found = null, premier = null;
        Ui.Start(DialogResult.OK);
        Ui.Then(f =>
        {
            TextBox search = Ui.Get<TextBox>(f, "txtSearch");
            // A search of only whitespace is expected to open no dialog: the next queued step must
            // receive the results of ar.
            search.Text = " ";
            Ui.Click(Ui.Get<Button>(f, "btnSearch"));
            search.Text = "ar";
            Ui.Click(Ui.Get<Button>(f, "btnSearch"));
            Press(f, "England");
            Press(f, "Scotland");
            f.Close();
        });
        Ui.Then(f =>
        {
            found = Buttons(f);
            f.Close();
        });
        Ui.Then(f =>
        {
            Press(f, "England:Premier League");
            f.Menu.MenuItems[0].PerformClick();
        });
        Ui.Then(f =>
        {
            premier = Buttons(f);
            Press(f, "Arsenal");
            Press(f, "Chelsea");
            f.Menu.MenuItems[0].PerformClick();
        });
        // another country closed with OK and no change keeps the change made
        Ui.Then(f => f.Menu.MenuItems[0].PerformClick());

        choose.ShowDialog();

        Assert.Equal(new[] { "Arsenal", "Barcelona", "Charlton" }, found);
        Assert.Equal(new[] { "Arsenal", "Chelsea", "Liverpool", "Everton", "Fulham", "Brentford" }, premier);
        // The watched team is toggled off and the unwatched one on, giving the pair asserted here.
        Assert.Equal(new[] { "Celtic", "Chelsea" }, choose.watchteams.Cast<string>());
        Assert.True(choose.changed);
    }
}
