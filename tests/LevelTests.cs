/*
 * Plays whole levels through Game.Run's scripted input and checks the returned screen text,
 * PlayerPrefs and ad state. The cases are running out of moves, winning and claiming, the
 * five-fold claim, the restart skip offer and the bonus level. Each test seeds PlayerPrefs between
 * Game.Fresh and Game.Start, so the level chosen at start follows the seeded values.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests
{
    [Fact]
    public void MissedFoldsRunOutOfMovesThenAHalfFoldWinsAndTheRewardIsClaimed () {
        Game.Fresh();
        Game.Start();
        // a and b drag along the same vertical line in opposite directions. Four of them still
        // leave moves, and the fifth uses the last one up.
        string a = "drag 0 1 0 -1", b = "drag 0 -1 0 1";
        string s = Game.Run(a, b, a, b);
        Assert.DoesNotContain("out of moves!", s);
        s = Game.Run(a);
        Assert.Contains("text outOfMovesLabel: out of moves!", s);
        Assert.DoesNotContain("complete!", s);
        // After the restart these drags are expected to miss, so no win shows before the
        // horizontal fold that follows.
        s = Game.Run("press gameoverRestartButton", "wait 0.1", "drag 1.5 1.5 1.2 1.2", "drag 1.5 -1.5 1.2 -1.2", "drag 1.5 0 1.3 0", "drag 1.3 0 1.1 0");
        Assert.DoesNotContain("complete!", s);
        // Folding the right half onto the left wins level 1, and the reward is the default 50 gems
        // per level.
        s = Game.Run("drag 1 0 -1 0", "wait 2", "tap 0 0");
        Assert.DoesNotContain("out of moves!", s);
        Assert.Contains("level 1 complete!", s);
        Assert.Contains("rewardGems: 50", s);
        s = Game.Run("press gameoverClaimButton", "wait 2");
        Assert.Equal(50, PlayerPrefs.GetInt("gems"));
        Assert.Contains("levelLabelField: level 2", s);
    }

    [Fact]
    public void ClaimMoreMultipliesByFiveAndTheReloadShowsAnInterstitial () {
        Game.Fresh("inter_timer=0");
        PlayerPrefs.SetInt("level", 3);
        PlayerPrefs.SetInt("LevelPack_tutorial_LevelIndex", 2);
        Game.Start();
        string s = Game.Run("drag 1 0 -1 0", "drag -0.75 1 -0.75 -1", "wait 2");
        Assert.Contains("button gameoverClaimMoreButton", s);
        Assert.DoesNotContain("NoThanks", s);
        // NoThanks appears only after three more seconds, so the bigger offer is on screen alone
        // first.
        Assert.Contains("button gameoverNoThanksButton", Game.Run("wait 3"));
        Game.Run("press gameoverClaimMoreButton");
        // t is read right before the reload. With inter_timer=0 the interstitial is expected to
        // stamp lastAdsTime later than t.
        System.DateTime t = System.DateTime.Now;
        s = Game.Run("wait 3");
        // 250 is the 50-gem level reward times five.
        Assert.Equal(250, PlayerPrefs.GetInt("gems"));
        Assert.Contains("levelLabelField: level 4", s);
        Assert.True((System.DateTime)Game.Get(typeof(CustomUtils), "lastAdsTime") > t);
    }

    [Fact]
    public void TwoRestartsOfferASkipPaidByVideoOrFreeInAPressBuild () {
        Game.Fresh();
        PlayerPrefs.SetInt("level", 4);
        PlayerPrefs.SetInt("LevelPack_tutorial_LevelIndex", 3);
        Game.Start();
        var events = GameAnalyticsSDK.GameAnalytics.events;
        Game.Run("tap 0 4", "press restartButton", "wait 0.1");
        Assert.DoesNotContain("design:skipoffer_level_4", events);
        Game.Run("tap 0 4", "press restartButton", "wait 0.1");
        // Two restarts of the same level trigger the skip offer event, and one restart does not.
        Assert.Equal(2, PlayerPrefs.GetInt("restartCount"));
        Assert.Contains("design:skipoffer_level_4", events);
        Game.Run("press skipButton", "wait 0.1");
        Assert.Equal(5, PlayerPrefs.GetInt("level"));
        // With no rewarded video available, the test expects ten presses of pressButton to let the
        // skip go through anyway.
        IronSource.Agent.SetRewardedVideoAvailable(false);
        Game.Run(Enumerable.Repeat("press pressButton", 10).ToArray());
        string s = Game.Run("tap 0 4", "press restartButton", "wait 0.1", "press skipButton", "wait 0.1");
        Assert.Contains("levelLabelField: level 6", s);
    }

    [Fact]
    public void BonusLevelUndoesMissesSnapsStagesAndPaysDouble () {
        Game.Fresh();
        PlayerPrefs.SetInt("level", 5);
        PlayerPrefs.SetInt("LevelPack_tutorial_LevelIndex", 3);
        PlayerPrefs.SetInt("LevelPack_main_LevelIndex", 1);
        Paper paper = Game.Start().paper;
        Game.Run("tap 0 4", "drag 0 1 0 -1");
        // The height stays 3, which shows the missed fold was undone rather than applied to the
        // sheet.
        Assert.Equal(3, paper.GetBounds().size.y, 3);
        Game.Run("drag 1 0 -1.02 0");
        // The drag stops at -1.02, yet max.x ends at exactly 0 because the fold snaps into place.
        Assert.Equal(0, paper.GetBounds().max.x, 3);
        string s = Game.Run("wait 1", "drag -0.75 1 -0.75 -1", "wait 2");
        Assert.Contains("bonusLevelLabel: bonus", s);
        // 100 is twice the default 50-gem level reward.
        Assert.Contains("rewardGems: 100", s);
    }
}
