/*
 * Runs the service's Poll against served score pages and checks both the popups it raises and the
 * lines it logs. The Poll helper sets the page, queues handlers that record each popup's control
 * texts and confirm it, then polls on the test thread, where Ui's timer can reach the popups.
 * Variants of config.txt switch reminders, halftime popups and the log level, and Arsenal is the
 * team that config watches.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FootballMonitorService;
using Xunit;

public class ServiceTests
{
    // Polls the page given, and returns the updates shown (competition, time, teams and scores).
    static List<string> Poll(CService service, Site site, string page)
    {
        List<string> updates = new List<string>();
        site.pages[Site.Today] = page;
        // Start must come before the steps are queued, since it clears the queue. Steps left
        // unused are dropped by the next Start.
        Ui.Start(DialogResult.OK);
        // room for up to three popups in one poll
        for (int i = 0; i < 3; i++)
        {
            Ui.Then(f =>
            {
                updates.Add(string.Join("|", f.Controls.Cast<Control>().Select(c => c.Text.Trim())));
                f.Menu.MenuItems[0].PerformClick();
            });
        }
        service.Poll();
        return updates;
    }

    static string[] Log()
    {
        // each line less its date and time
        return File.ReadAllLines(Path.Combine(Ui.folder, "servicelog.bak")).Select(l => l.Split(new[] { ' ' }, 3)[2]).ToArray();
    }

    [Fact]
    public void WatchedScoreChangePopsUpOneUpdate()
    {
        // With reminders off, only score changes can raise a popup.
        Ui.Write("config.txt", Ui.Config.Replace("[CShowReminderOnDay]\nTrue", "[CShowReminderOnDay]\nFalse"));
        File.Delete(Path.Combine(Ui.folder, "servicelog.bak"));
        using (Site site = new Site())
        {
            CService service = new CService(Ui.folder);
            // The first poll only records the scores. In the second both matches change, but only
            // the watched one pops up, and the log gets one line per poll plus one per update.
            Assert.Empty(Poll(service, site, Site.Scores("England:Premier League", Site.Played("10'", "Arsenal", "Chelsea", "0:0", "1"),
                Site.Played("10'", "Everton", "Fulham", "0:0", "2"))));

            List<string> updates = Poll(service, site, Site.Scores("England:Premier League", Site.Played("20'", "Arsenal", "Chelsea", "1:0", "1"),
                Site.Played("20'", "Everton", "Fulham", "0:1", "2")));

            // A popup's texts run: competition, time or state, home team, home score, away team,
            // away score.
            Assert.Equal("England:Premier League|20'|Arsenal|1|Chelsea|0", Assert.Single(updates));
            Assert.Equal(new[] { "Poll - 2 matches, 1 watched", "Update - Arsenal  1 - 0  Chelsea (20')", "Poll - 2 matches, 1 watched" }, Log());
        }
    }

    [Fact]
    public void ReminderOnceAndHalftimeWhenAsked()
    {
        Ui.Write("config.txt", Ui.Config.Replace("[CShowHalftimePopup]\nFalse", "[CShowHalftimePopup]\nTrue"));
        using (Site site = new Site())
        {
            CService service = new CService(Ui.folder);
            // no reminder for a postponed match, and none shows a score before kick-off
            string notstarted = Site.Scores("England:Premier League", Site.NotStarted("15:00", "Everton", "Arsenal"), Site.Postponed("17:30", "Arsenal", "Fulham"));
            Assert.Equal(new[] { "England:Premier League|15:00|Everton||Arsenal|" }, Poll(service, site, notstarted));
            Assert.Empty(Poll(service, site, notstarted));
            string halftime = Site.Scores("England:Premier League", Site.Played("HT", "Everton", "Arsenal", "0:0", "1"));
            // Halftime raises one popup, and the same page polled again raises none.
            Assert.Equal(new[] { "England:Premier League|HT|Everton|0|Arsenal|0" }, Poll(service, site, halftime));
            Assert.Empty(Poll(service, site, halftime));
        }
    }

    [Fact]
    public void UnreadablePageIsLoggedAndPollingGoesOn()
    {
        // Log level 3 also writes each watched match on every poll, which is the line with -1
        // scores expected below.
        Ui.Write("config.txt", Ui.Config.Replace("[CShowReminderOnDay]\nTrue", "[CShowReminderOnDay]\nFalse").Replace("[CLog]\n2", "[CLog]\n3"));
        File.Delete(Path.Combine(Ui.folder, "servicelog.bak"));
        using (Site site = new Site())
        {
            CService service = new CService(Ui.folder);
            // No page is set yet, so this poll gets a 404, which is logged and does not stop the
            // next poll.
            service.Poll();
            Assert.Empty(Poll(service, site, Site.Scores("England:Premier League", Site.Played("FT", "Chelsea", "Fulham", "x:1", "3"),
                Site.NotStarted("15:00", "Everton", "Arsenal"))));

            string[] log = Log();
            Assert.Equal("Poll - The remote server returned an error: (404) Not Found.", log[0]);
            // The unreadable row is logged with its raw HTML and skipped, leaving the one match
            // counted in the poll line.
            Assert.StartsWith("ProcessWebsiteData - <span class=\"live\">FT</span>Chelsea - Fulham", log[1]);
            Assert.Equal(new[] { "England:Premier League - 15:00 Everton  -1 - -1  Arsenal", "Poll - 1 matches, 1 watched" }, log.Skip(2));
        }
    }
}
