/*
 * Drives the no-ads purchase through a declined attempt, a paid one and a restore after a fresh
 * start, checking the ads flag and banner state each time. Console output is captured during the
 * first run because the product id is read from its failure log line.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class PurchaseTests
{
    [Fact]
    public void NoAdsIsDeclinedUntilPaidThenBoughtAndRestored () {
        Game.Fresh();
        PlayerPrefs.SetInt("level", 4);
        Game.Start();
        var log = new StringWriter();
        TextWriter stdout = Console.Out;
        Console.SetOut(log);
        string screen = Game.Run("wait 1", "press noAdsButton", "press restoreButton");
        Console.SetOut(stdout);
        Assert.Contains("button noAdsButton", screen);
        // GetInt defaults to 1 here, so an unset ads key reads as ads still on.
        Assert.Equal(1, PlayerPrefs.GetInt("ads", 1));
        Assert.NotEqual("destroyed", IronSource.Agent.bannerState);
        // The product id is taken from the declined purchase's log line.
        string id = Regex.Match(log.ToString(), @"IAP purchase failed: (\S+) PaymentDeclined").Groups[1].Value;
        StandInStore.SetPaid(id);
        try {
            screen = Game.Run("press noAdsButton");
            Assert.DoesNotContain("button noAdsButton", screen);
            Assert.Equal(0, PlayerPrefs.GetInt("ads", 1));
            Assert.Equal("destroyed", IronSource.Agent.bannerState);
            // After Game.Fresh, the restore alone must bring ads back to 0 and destroy the banner.
            Game.Fresh();
            PlayerPrefs.SetInt("level", 4);
            Game.Start();
            screen = Game.Run("wait 1", "press restoreButton");
            Assert.DoesNotContain("button noAdsButton", screen);
            Assert.Equal(0, PlayerPrefs.GetInt("ads", 1));
            Assert.Equal("destroyed", IronSource.Agent.bannerState);
        }
        finally {
            // The paid flag is cleared even when an assertion fails, so it cannot leak into other
            // tests.
            StandInStore.SetPaid(id, false);
        }
    }
}
