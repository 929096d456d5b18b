using FootballMonitor;
using Xunit;

public class CCompetitionTests
{
    [Fact]
    public void ReadsNameNumberAndUrl()
    {
        CCompetition full = new CCompetition("England:Premier League|1|england-premier-league");
        Assert.Equal("England:Premier League", full.name);
        Assert.Equal(1, full.number);
        Assert.Equal("england-premier-league", full.matchesurl);

        CCompetition nourl = new CCompetition("Scotland:Premiership|3");
        Assert.Equal(3, nourl.number);
        Assert.Equal("", nourl.matchesurl);

        CCompetition name = new CCompetition("Spain:La Liga");
        Assert.Equal("Spain:La Liga", name.ToString());
        Assert.Equal(0, name.number);
        Assert.Equal("", name.matchesurl);
    }
}
