/*
 * Walks the shop from start to close. Previewing a locked skin marks the paper's material as
 * locked, the random unlock spends the gems and sets the skin, a video buys gems, and closing
 * returns to the main screen.
 */
using UnityEngine;
using Xunit;

public class ShopTests
{
    [Fact]
    public void ShopPreviewsLockedSkinUnlocksWithGemsSellsGemsForVideoAndCloses () {
        Game.Fresh();
        PlayerPrefs.SetInt("level", 4);
        PlayerPrefs.SetInt("LevelPack_tutorial_LevelIndex", 3);
        PlayerPrefs.SetInt("gems", 1000);
        Paper paper = Game.Start().paper;
        Game.Run("press customizeButton", "press skin_Cloth");
        // _Locked set to 1 on the paper's first child marks a preview of a skin that is not owned
        // yet.
        Assert.Equal(1, paper.transform.GetChild(0).GetComponent<Renderer>().material.GetFloat("_Locked"));
        string s = Game.Run("press shopUI_UnlockRandomButton");
        string skin = PlayerPrefs.GetString("skin");
        Assert.Contains(skin, new[] { "Cloth", "Candy", "Stamp" });
        Assert.Equal(1, PlayerPrefs.GetInt(skin));
        // All 1000 gems are spent, which leaves the unlock button disabled.
        Assert.Equal(0, PlayerPrefs.GetInt("gems"));
        Assert.Contains("button shopUI_UnlockRandomButton (disabled)", s);
        s = Game.Run("press shopUI_GemsButton", "press closeShopButton", "wait 0.1");
        // 25 is the default number of gems per video.
        Assert.Equal(25, PlayerPrefs.GetInt("gems"));
        Assert.Contains("button customizeButton", s);
        Assert.DoesNotContain("closeShopButton", s);
    }
}
