/*
 * Checks rules with sharp edge cases: point-in-polygon on a concave outline, reward scaling with
 * accuracy, and rejection of malformed remote tuning values. It also checks that shuffling a bonus
 * index into the level list leaves UnityEngine.Random's state as it found it.
 */
using UnityEngine;
using Xunit;

public class RuleTests
{
    [Fact]
    public void PointInPolygonHandlesAConcaveOutline () {
        GameController gc = new GameObject().AddComponent<GameController>();
        // u traces a U shape: a base from y 0 to 1 and arms at x 0 to 1 and x 3 to 4 reaching y 4,
        // with a notch between them.
        Vector3[] u = { new Vector3(0, 0), new Vector3(4, 0), new Vector3(4, 4), new Vector3(3, 4), new Vector3(3, 1), new Vector3(1, 1), new Vector3(1, 4), new Vector3(0, 4) };
        // (2,3) lies in the notch, outside the shape although inside its bounding box.
        Assert.False(gc.IsPointInPolygon(new Vector3(2, 3), u));
        Assert.True(gc.IsPointInPolygon(new Vector3(0.5f, 3), u));
        Assert.True(gc.IsPointInPolygon(new Vector3(2, 0.5f), u));
    }

    [Fact]
    public void RewardLosesATenthPerPointUnder100ClampedAt98AndAnExactFoldGrabbedOnTheDiagonalScores100 () {
        Game.Fresh();
        Game.Start();
        // Per these assertions, accuracy is raised to at least 98 and each point under 100 costs a
        // tenth of the base. So 99% gives 50×0.9 = 45, while 90% counts as 98 and gives 50×0.8 =
        // 40.
        string s = Game.Run("drag 1 0.005 -1 -0.005", "wait 2");
        Assert.Contains("acc: 99%", s);
        Assert.Contains("rewardGems: 45", s);
        Game.Fresh("numbers=25_50_500_90");
        Game.Start();
        // passrate 90 from the numbers string lets this 90% fold still pass the level.
        s = Game.Run("drag 1 0 -1.1 0", "wait 2");
        Assert.Contains("acc: 90%", s);
        Assert.Contains("rewardGems: 40", s);
        // Level 2: grabbed on the sheet's diagonal, the top-right half lies exactly on the triangle.
        Game.Fresh();
        PlayerPrefs.SetInt("level", 2);
        PlayerPrefs.SetInt("LevelPack_tutorial_LevelIndex", 1);
        Game.Start();
        s = Game.Run("drag 1.2 1.2 -1.2 -1.2", "wait 2");
        Assert.Contains("acc: 100%", s);
        Assert.Contains("rewardGems: 50", s);
    }

    [Fact]
    public void RemoteValuesOfWrongCountOrFormAreIgnored () {
        // inter_timer=soon is not a number and numbers has three fields instead of four, so every
        // default stays: 30, 25, 50, 500, 98.
        Game.Fresh("inter_timer=soon;numbers=10_20_300");
        Game.Start();
        GlobalManager g = GlobalManager.GetInstance();
        // Here the field count is right but one field is not numeric. The valid 10, 300 and 95
        // apply, while gemsPerLevel keeps 50.
        System.Environment.SetEnvironmentVariable("GA_COMMAND_CENTER", "numbers=10_x_300_95");
        Assert.Equal(new[] { 30, 25, 50, 500, 98 }, new[] { CustomUtils.SECONDS_PER_AD, g.gemsPerVideo, g.gemsPerLevel, g.gemsPerSkin, g.passrate });
        Game.Call(g, "GAConfigReceived");
        Assert.Equal(new[] { 30, 10, 50, 300, 95 }, new[] { CustomUtils.SECONDS_PER_AD, g.gemsPerVideo, g.gemsPerLevel, g.gemsPerSkin, g.passrate });
    }

    [Fact]
    public void BonusIndexPastTheListIsShuffledIntoItAndRandomIsRestored () {
        Game.Fresh();
        PlayerPrefs.SetInt("level", 10);
        PlayerPrefs.SetInt("LevelPack_tutorial_LevelIndex", 3);
        PlayerPrefs.SetInt("LevelPack_main_LevelIndex", 5);
        // GlobalShaders draws one value at start; the shuffle must leave no trace.
        Random.InitState(5);
        Random.Range(0f, 1f);
        // r is the state after exactly one draw from seed 5. Starting from the same seed must end
        // at r, so the bonus shuffle leaves no draws of its own.
        Random.State r = Random.state;
        Random.InitState(5);
        Game.Start();
        Assert.Equal(r, Random.state);
        Assert.Contains("bonusLevelLabelField: bonus level", Game.Run());
    }
}
