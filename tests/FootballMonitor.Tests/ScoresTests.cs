/*
 * Drives the live-score league list against pages served by Site. The form's second argument
 * selects which page it reads and builds one button per competition on it. A competition button
 * opens that competition's match list, and a team button there asks to add the team to the watch
 * list, which lands in config.txt. Rows whose score cannot be read are reported and skipped.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using FootballMonitor;
using FootballMonitorService;
using Xunit;

public class ScoresTests
{
    [Fact]
    public void LeaguesListOneButtonPerCompetition()
    {
        using (Site site = new Site())
        {
            site.pages[Site.Today] = Site.Scores("England:Premier League", Site.NotStarted("15:00", "Arsenal", "Chelsea"),
                Site.Played("67'", "Everton", "Fulham", "1:0", "2"), "Scotland:Premiership", Site.Postponed("15:00", "Celtic", "Rangers"));
            site.pages[Site.Results] = Site.Scores("Scotland:Premiership", Site.Postponed("15:00", "Celtic", "Rangers"),
                "Spain:La Liga", Site.Played("FT", "Sevilla", "Valencia", "2:2", "3"));

            // An argument of 0 reads Site.Today and 2 reads Site.Results. On today's view a
            // competition with only a postponed match still gets a button.
            frmCurrentScoreLeagues today = new frmCurrentScoreLeagues(new Form(), 0);
            Assert.Equal(new[] { "England:Premier League", "Scotland:Premiership" }, Ui.All<Button>(today).Select(b => b.Text));

            // on the results view a competition whose only match is postponed gets no button
            frmCurrentScoreLeagues results = new frmCurrentScoreLeagues(new Form(), 2);
            Assert.Equal(new[] { "Spain:La Liga" }, Ui.All<Button>(results).Select(b => b.Text));

            // a refresh that brings more buttons than fit shows the scrollbar
            site.pages[Site.Today] = Site.Scores(Enumerable.Range(1, 8).SelectMany(n => new[] { "League " + n, Site.NotStarted("15:00", "A", "B") }).ToArray());
            bool before = true, after = false;
            Ui.Start(DialogResult.OK);
            Ui.Then(f =>
            {
                before = Ui.Get<VScrollBar>(f, "scroll").Visible;
                f.Menu.MenuItems[0].PerformClick();
                after = Ui.Get<VScrollBar>(f, "scroll").Visible;
                f.Close();
            });
            today.ShowDialog();
            Assert.False(before);
            Assert.True(after);
        }
    }

    [Fact]
    public void CompetitionListsItsMatchesAndAddsAWatchedTeam()
    {
        // The watch list starts with one team, so the added team is expected to be appended after
        // it.
        Ui.Write("config.txt", Ui.Config);
        using (Site site = new Site())
        {
            site.pages[Site.Today] = Site.Scores("England:Premier League", Site.NotStarted("15:00", "Arsenal", "Chelsea"),
                Site.Played("67'", "Everton", "Fulham", "2:1", "2"), "Spain:La Liga", Site.Played("FT", "Sevilla", "Valencia", "2:2", "3"));
            // the site's kick-off time (UTC) is shown in local time, here UTC+1
            string tz = Environment.GetEnvironmentVariable("TZ");
            // In the POSIX sign convention Etc/GMT-1 is UTC+1, so 15:00 shows as 16:00.
            // ClearCachedData makes the local zone re-read TZ, and the zone is restored once the
            // form has been built.
            Environment.SetEnvironmentVariable("TZ", "Etc/GMT-1");
            TimeZoneInfo.ClearCachedData();
            frmCurrentScoreLeagues leagues = new frmCurrentScoreLeagues(new Form(), 0);
            Environment.SetEnvironmentVariable("TZ", tz);
            TimeZoneInfo.ClearCachedData();
            string[] shown = null;
            // Yes answers the question about adding a team to the watch list.
            Ui.Start(DialogResult.Yes);
            Ui.Then(f =>
            {
                Ui.Click(Ui.All<Button>(f).First(b => b.Text == "England:Premier League"));
                f.Close();
            });
            Ui.Then(f =>
            {
                shown = Ui.All<Control>(Ui.Get<Panel>(f, "pnlLeagues")).Select(c => c.Text.Trim()).ToArray();
                Ui.Click(Ui.All<Button>(f).First(b => b.Text.Trim() == "Fulham"));
                f.Close();
            });
            leagues.ShowDialog();

            // A played match lists its state, home team, home score, away team and away score,
            // then a link button. A match not yet started has no score cells.
            Assert.Equal(new[] { "16:00", "Arsenal", "Chelsea", "67'", "Everton", "2", "Fulham", "1", ">" }, shown);
            Assert.Contains("add Fulham to the watch list", Assert.Single(Ui.messages));
            Assert.EndsWith("[CTeams]\nArsenal\nFulham\n", Ui.Read("config.txt"));
        }
    }

    [Fact]
    public void MalformedRowIsReportedAndSkippedAndNoScoreIsMinusOne()
    {
        using (Site site = new Site())
        {
            // The score x:1 cannot be read, so its row goes into one message and is dropped. An
            // empty score gives -1 on both sides but keeps the link.
            site.pages[Site.Today] = Site.Scores("England:Premier League", Site.Played("FT", "Everton", "Fulham", "x:1", "2"),
                Site.Played("10'", "Chelsea", "Arsenal", "", "4"), Site.NotStarted("20:00", "Brentford", "Leeds"));
            Ui.Start(DialogResult.OK);

            frmCurrentScoreLeagues leagues = new frmCurrentScoreLeagues(new Form(), 0);

            Assert.StartsWith("ProcessWebsiteData - FT|Everton | Fulham|x|1", Assert.Single(Ui.messages));
            CMatch[] matches = Ui.Get<ArrayList>(leagues, "matches").Cast<CMatch>().ToArray();
            // Team names keep the space that stood before the ' - ' separator.
            Assert.Equal(new[] { "Chelsea ", "Brentford " }, matches.Select(m => m.hometeam));
            Assert.Equal(-1, matches[0].homescore);
            Assert.Equal(-1, matches[0].awayscore);
            Assert.Equal("/match/4/", matches[0].scorelink);
        }
    }
}
