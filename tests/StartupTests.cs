/*
 * Checks start-up: an old save with a numeric skin is upgraded, and ads and remote tuning wait for
 * consent and apply it once. It also checks that a restart keeps the same single GlobalManager and
 * that the remote numbers reach their fields.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartupTests
{
    [Fact]
    public void StartUpUpgradesOldSaveWaitsForConsentOnceAndKeepsOneManager () {
        Game.Fresh("inter_timer=7", "1");
        PlayerPrefs.SetInt("level", 60);
        PlayerPrefs.SetInt("skin", 2);
        // The banner state is cleared so the test can see the moment ads start.
        Game.Set(IronSource.Agent, "<bannerState>k__BackingField", null);
        Game.Start();
        // Skin 2 at level 60 becomes Dragon, with Dragon, PirateMap and Newspaper unlocked and
        // Cloth still locked.
        Assert.Equal("Dragon", PlayerPrefs.GetString("skin"));
        Assert.Equal(new[] { 1, 1, 1, 0 }, new[] { "Dragon", "PirateMap", "Newspaper", "Cloth" }.Select(s => PlayerPrefs.GetInt(s)));
        Game.Run("wait 1");
        Assert.Null(IronSource.Agent.bannerState);
        Assert.Equal(30, CustomUtils.SECONDS_PER_AD);
        // Ads start shortly after consent: not by 0.05 s, but by a further 0.1 s, which is also
        // when inter_timer=7 takes effect.
        Game.Run("gdpr yes", "wait 0.05");
        Assert.Null(IronSource.Agent.bannerState);
        Game.Run("wait 0.1");
        Assert.NotNull(IronSource.Agent.bannerState);
        Assert.Equal(7, CustomUtils.SECONDS_PER_AD);
        // Resetting to 30 and consenting again shows that the remote value is applied only once.
        CustomUtils.SECONDS_PER_AD = 30;
        Game.Run("gdpr yes", "wait 1");
        Assert.Equal(30, CustomUtils.SECONDS_PER_AD);
        GlobalManager gm = GlobalManager.GetInstance();
        Game.Run("tap 0 4", "press restartButton", "wait 0.1");
        Assert.Same(gm, Object.FindObjectsOfType<GlobalManager>().Single());
    }

    [Fact]
    public void RemoteTuningIsApplied () {
        Game.Fresh("inter_timer=0;numbers=10_20_300_95");
        Game.Start();
        GlobalManager g = GlobalManager.GetInstance();
        // The four numbers fields map in order to gemsPerVideo, gemsPerLevel, gemsPerSkin and
        // passrate.
        Assert.Equal(new[] { 0, 10, 20, 300, 95 }, new[] { CustomUtils.SECONDS_PER_AD, g.gemsPerVideo, g.gemsPerLevel, g.gemsPerSkin, g.passrate });
    }
}
