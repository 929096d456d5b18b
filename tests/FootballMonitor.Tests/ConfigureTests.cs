/*
 * Tests of frmConfigure and the dialogs it opens. Each test writes config.txt and hands Ui.Then
 * steps that set controls and click buttons: the first on frmConfigure, and later ones on the
 * dialog it opens, as the casts to frmChooseTeams and frmNotifications show. It then shows
 * frmConfigure modally and, after it returns, compares the captured values and the written files
 * with expected texts derived from Ui.Config.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FootballMonitor;
using Xunit;

public class ConfigureTests
{
    /// <summary>
    /// Startup shortcut that the run-at-startup box is expected to create and delete; it is deleted
    /// first so that its presence comes only from this save.
    /// </summary>
    const string Link = @"\Windows\StartUp\FootballMonitorService.lnk";

    [Fact]
    public void SaveWritesTheSettingsBackAndTheStartupLink()
    {
        Ui.Write("config.txt", Ui.Config);
        Directory.CreateDirectory(@"\Windows\StartUp");
        File.Delete(Link);
        Ui.Start(DialogResult.Yes);
        Ui.Then(f =>
        {
            // Checking the box before saving should make the save write the shortcut.
            Ui.Get<CheckBox>(f, "chkRunAtStartup").Checked = true;
            Ui.Click(Ui.Get<Button>(f, "btnSave"));
        });

        new frmConfigure().ShowDialog();

        // Nothing but the box was changed, so config.txt must be written back exactly as it was.
        Assert.Equal(Ui.Config, Ui.Read("config.txt"));
        string target = Ui.folder + @"\FootballMonitorService.exe";
        // Expected shortcut text: the target's length plus one, '#', the target and a newline; for
        // example, a 10-character target gives "11#" followed by the target.
        Assert.Equal((target.Length + 1) + "#" + target + "\n", File.ReadAllText(Link));

        // reopened, the box shows the link; cleared and saved, the link goes
        Ui.Then(f =>
        {
            Assert.True(Ui.Get<CheckBox>(f, "chkRunAtStartup").Checked);
            Ui.Get<CheckBox>(f, "chkRunAtStartup").Checked = false;
            Ui.Click(Ui.Get<Button>(f, "btnSave"));
        });
        new frmConfigure().ShowDialog();
        Assert.False(File.Exists(Link));
    }

    [Fact]
    public void ChooseTeamsMovesCheckedTeamsAndGetsTodaysTeams()
    {
        Ui.Write("config.txt", Ui.Config);
        Ui.Write("teams.txt", "Arsenal\n");
        using (Site site = new Site())
        {
            // Today's page has Chelsea twice, in a match not yet started and in one at half time,
            // so the fetched list must hold each team once.
            site.pages[Site.Today] = Site.Scores("England:Premier League", Site.NotStarted("15:00", "Chelsea", "Everton"),
                "Scotland:Premiership", Site.Played("HT", "Celtic", "Chelsea", "0:0", "5"));
            string[] got = null, again = null;
            Ui.Start(DialogResult.Yes);
            Ui.Then(f =>
            {
                Ui.Click(Ui.Get<Button>(f, "btnChooseTeams"));
                Ui.Click(Ui.Get<Button>(f, "btnSave"));
            });
            Ui.Then(f =>
            {
                Ui.Click(Ui.Get<Button>(f, "btnGetTeams"));
                ListView select = Ui.Get<ListView>(f, "lvSelect");
                got = select.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                // Arsenal is watched, so it is not offered and Items[1] is Chelsea. Adding Chelsea
                // gives lvSelected Arsenal then Chelsea, and removing item 0 returns Arsenal to
                // the offered teams.
                select.Items[1].Checked = true;
                Ui.Click(Ui.Get<Button>(f, "btnAdd"));
                ((frmChooseTeams)f).lvSelected.Items[0].Checked = true;
                Ui.Click(Ui.Get<Button>(f, "btnRemove"));
                Ui.Click(Ui.Get<Button>(f, "btnGetTeams"));
                again = select.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                f.Menu.MenuItems[0].PerformClick();
            });
    
            new frmConfigure().ShowDialog();

            // the watched team is not offered; each team is written once; fetched again, the list
            // follows the moves made
            Assert.Equal(new[] { "Celtic", "Chelsea", "Everton" }, got);
            Assert.Equal(new[] { "Arsenal", "Celtic", "Everton" }, again);
            // teams.txt should end up as the sorted union of its old names and today's teams, with
            // no name repeated.
            Assert.Equal("Arsenal\nCeltic\nChelsea\nEverton\n", Ui.Read("teams.txt"));
            Assert.EndsWith("[CTeams]\nChelsea\n", Ui.Read("config.txt"));
        }
    }

    [Fact]
    public void NotificationsShowTheSettingsAndHandBackTheChosen()
    {
        Ui.Write("config.txt", Ui.Config);
        bool[] shown = null;
        object[] levels = null;
        Ui.Start(DialogResult.Yes);
        Ui.Then(f =>
        {
            Ui.Click(Ui.Get<Button>(f, "btnNotifications"));
            Ui.Click(Ui.Get<Button>(f, "btnSave"));
        });
        Ui.Then(f =>
        {
            frmNotifications n = (frmNotifications)f;
            shown = new[] { n.chkReminderOnDay.Checked, n.chkHalftimePopup.Checked, n.chkPlaySound.Checked };
            levels = new[] { n.cmbFrequency.SelectedItem, n.cmbLogLevel.SelectedItem };
            n.chkHalftimePopup.Checked = true;
            // Index 9 is expected to write 10, so frequency item i stands for i+1 minutes; log
            // index 3 writes 3, so log item i stands for level i.
            n.cmbFrequency.SelectedIndex = 9;
            n.cmbLogLevel.SelectedIndex = 3;
            f.Menu.MenuItems[0].PerformClick();
        });

        new frmConfigure().ShowDialog();

        // The values expected from Ui.Config: the reminder on, and the half-time popup and sound
        // off.
        Assert.Equal(new[] { true, false, false }, shown);
        Assert.Equal(new object[] { "3", "2" }, levels);
        Assert.Equal(Ui.Config.Replace("3\n[CShowReminderOnDay]", "10\n[CShowReminderOnDay]").Replace("[CShowHalftimePopup]\nFalse", "[CShowHalftimePopup]\nTrue")
            .Replace("[CLog]\n2", "[CLog]\n3"), Ui.Read("config.txt"));
    }

    [Fact]
    public void StartServiceRunsTheServiceAndStopServiceEndsIt()
    {
        Ui.Write("config.txt", Ui.Config);
        string started = null, stopped = null;
        bool running = false;
        Ui.Start(DialogResult.Yes);
        Ui.Then(f =>
        {
            Button button = Ui.Get<Button>(f, "btnStartService");
            Ui.Click(button);
            started = Ui.Get<Label>(f, "lblStatus").Text + "|" + button.Text;
            running = frmConfigure.IsProcessRunning("FootballMonitorService.exe");
            // The second click stops the service; the only message box expected is its
            // confirmation.
            Ui.Click(button);
            stopped = Ui.Get<Label>(f, "lblStatus").Text + "|" + button.Text;
            // Closed directly, since this step makes no choice to hand back.
            f.Close();
        });

        new frmConfigure().ShowDialog();

        Assert.Equal("Current Status = Running|Stop Service", started);
        Assert.True(running);
        Assert.Equal(new[] { "Are you sure?" }, Ui.messages);
        Assert.Equal("Current Status = Stopped|Start Service", stopped);
        Assert.False(frmConfigure.IsProcessRunning("FootballMonitorService.exe"));
    }
}
