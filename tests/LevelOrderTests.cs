/*
 * Checks the order levels are served in: the tutorial pack first, then the main pack in order,
 * then the main pack shuffled anew on each pass. It also checks how a pack's index stops, wraps
 * and resets.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelOrderTests
{
    [Fact]
    public void TutorialThenMainPackThenANewSeededOrderEachPass () {
        Game.Fresh();
        // Fixed seed, so the shuffled passes come out the same on each run.
        Random.InitState(7);
        GameController gc = Game.Start();
        var names = new List<string>();
        for (int level = 1; level <= 18; level++) {
            // Levels 5, 10 and 15 are left out, so 15 names remain: 3 tutorial, 4 main, then two
            // passes of 4.
            if (level % 5 != 0) {
                names.Add(GameController.Instance.CurrentLevel.name);
            }
            Game.Run("press skipButton", "wait 0.1");
        }
        Assert.Equal(gc.tutorialPack.levels.Concat(gc.levelPack.levels).Select(l => l.name), names.Take(7));
        string[] main = gc.levelPack.levels.Select(l => l.name).OrderBy(n => n).ToArray();
        string[] pass2 = names.Skip(7).Take(4).ToArray(), pass3 = names.Skip(11).ToArray();
        Assert.Equal(main, pass2.OrderBy(n => n));
        Assert.Equal(main, pass3.OrderBy(n => n));
        Assert.NotEqual(pass2, pass3);
    }

    [Fact]
    public void PackStopsWhenFinishedExceedsWhenLoopedAndResets () {
        Game.Fresh();
        GameController gc = Game.Start();
        LevelPack tut = gc.tutorialPack, main = gc.levelPack;
        for (int i = 0; i < 3; i++) {
            Assert.False(tut.IsFinished());
            tut.SwitchToNextLevel();
            main.SwitchToNextLevel();
        }
        Assert.False(main.IsExceededLoop());
        main.SwitchToNextLevel();
        tut.SwitchToNextLevel();
        // After four switches the saved index is still 3, so a finished tutorial stays there and
        // serves its first level.
        Assert.Equal(3, PlayerPrefs.GetInt("LevelPack_tutorial_LevelIndex"));
        Assert.True(tut.IsFinished());
        Assert.Same(tut.levels[0], tut.GetCurrentLevel());
        Assert.False(tut.IsExceededLoop());
        // The main pack has 4 levels, so its fourth switch wraps and marks the loop exceeded
        // without finishing the pack.
        Assert.True(main.IsExceededLoop());
        Assert.False(main.IsFinished());
        main.ResetProgress();
        tut.ResetProgress();
        Assert.False(main.IsExceededLoop());
        Assert.False(tut.IsFinished());
        Assert.Same(main.levels[0], main.GetCurrentLevel());
    }
}
