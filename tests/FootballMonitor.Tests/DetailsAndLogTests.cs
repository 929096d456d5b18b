/*
 * Checks two forms against a served page and a file. The match details form splits a page's goal
 * events between the home and away lists and shows the score from the strong tag. The log form
 * shows the service's backup log, or the text No log when that file is absent.
 */
using System.IO;
using System.Windows.Forms;
using FootballMonitor;
using Xunit;

public class DetailsAndLogTests
{
    [Fact]
    public void DetailsPutEachGoalUnderItsSide()
    {
        using (Site site = new Site())
        {
            // Each goal is an event block followed by the scorer and a bracketed side. The side
            // picks the list, and an own goal is expected as O.G. under the side named in its
            // brackets.
            site.pages["http://m.flashscores.co.uk/match/7/"] = "<h3>Celtic - Rangers</h3><strong>2:1</strong><h4>Summary</h4>"
                + Goal("10'", "Kyogo [Celtic]") + Goal("44'", "Tavernier [Rangers]") + Goal("81'", "Souttar (Own goal) [Celtic]") + "</div></div>";

            frmDetails details = new frmDetails(new Form(), "http://m.flashscores.co.uk/match/7/");

            Assert.Equal("Celtic", Ui.Get<Label>(details, "lblHomeTeam").Text);
            Assert.Equal("2", Ui.Get<Label>(details, "lblHomeScore").Text);
            Assert.Equal("1", Ui.Get<Label>(details, "lblAwayScore").Text);
            Assert.Equal("10'  Kyogo\r\n81'  Souttar O.G.\r\n", Ui.Get<Label>(details, "lblHomeDetails").Text);
            Assert.Equal("44'  Tavernier\r\n", Ui.Get<Label>(details, "lblAwayDetails").Text);
        }
    }

    static string Goal(string time, string scorer)
    {
        return "<div class=\"event\"><div class=\"time-box\">" + time + "</div><span class=\"icon soccer-ball\"></span></div>" + scorer + "<br />";
    }

    [Fact]
    public void LogShowsTheServiceLog()
    {
        frmLog log = new frmLog(new Form());
        // Deleting the backup log first makes the first refresh meet the missing-file case.
        File.Delete(Path.Combine(Ui.folder, "servicelog.bak"));
        log.Menu.MenuItems[0].PerformClick();
        Assert.Equal("No log", Ui.Get<TextBox>(log, "txtLog").Text);

        Ui.Write("servicelog.bak", "12:00 Poll - 3 matches, 1 watched\n");
        log.Menu.MenuItems[0].PerformClick();
        Assert.Equal("12:00 Poll - 3 matches, 1 watched\n", Ui.Get<TextBox>(log, "txtLog").Text);
    }
}
