using Xunit;

public class SmokeTest
{
    [Fact]
    public void Level1IsWonByAHalfFold () {
        Game.Fresh();
        Game.Start();
        string screen = Game.Run("drag 1 0 -1 0", "wait 2");
        Assert.Contains("level 1 complete!", screen);
    }
}
