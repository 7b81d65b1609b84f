/*
 * Checks level data, tutorial scripts, level flow, line timers and saved progress through
 * LevelManager, GameLevelsData, LineTimersController and GameSettings. Each test starts from
 * Field.Scene in the constructor and ends with Field.Done. Start registers a new LevelManager
 * globally and moves it to a level; it is the entry point of most tests. The saved-progress test
 * reads back, through a new GameLevelsData, what earlier LevelManagers saved, so the order of its
 * wins matters.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using GameCore;
using GameCore.Enums;
using GameField;
using UnityEngine;
using Xunit;

// Level settings and tutorial scripts (GameLevelsData, TutorialScriptUtils), line timers, saved progress, limits.
public class LevelRulesTests : IDisposable
{
    public void Dispose() => Field.Done();

    public LevelRulesTests() => Field.Scene();

    /// <summary>
    /// Creates a LevelManager and registers it as GlobalSettings.LevelManager before
    /// SkipLevelsUnitl runs. It then moves to the level with that number in that mode. In
    /// Adventure, the level reached may be the tutorial placed before that number.
    /// </summary>
    static LevelManager Start(int number, GameMode mode)
    {
        var lm = new LevelManager();
        GlobalSettings.LevelManager = lm;
        lm.SkipLevelsUnitl(number, mode);
        return lm;
    }

    [Fact]
    public void AllTutorialScriptsDecodeInBothLanguages()
    {
        // GameLevelsData is built anew for each language after systemLanguage is set, so the
        // scripts are read in that language.
        foreach (var language in new[] { SystemLanguage.English, SystemLanguage.Russian })
        {
            Application.systemLanguage = language;
            var data = new GameLevelsData();
            var levels = data.GetLevels(GameMode.Tutorial).Select(w => w.GetCurrentLevel()).ToList();
            levels.Add(data.GetLevels(GameMode.Puzzle).First().GetCurrentLevel());
            levels.Add(data.GetLevels(GameMode.Adventure).Single(w => !w.IsTutorial && w.LevelNumber == 4).GetCurrentLevel());
            // Ten tutorials, the first Puzzle level and Adventure level 4 make 12 levels. Each
            // must be a tutorial whose script has a PlayerActionMessageBox and no null entries,
            // and the level name serves as the failure message.
            Assert.Equal(12, levels.Count);
            foreach (var level in levels)
            {
                Assert.True(level.IsTutorial);
                var script = level.Settings.TutorialScript;
                Assert.True(script.OfType<PlayerActionMessageBox>().Any(), level.Settings.Name);
                Assert.DoesNotContain(null, script);
            }
        }
    }

    // The put-bonus (S) and infect (Z) commands reach the creature at the x;y their script names.
    [Fact]
    public void SuperFoodAndInfectionTutorialsPutThemIntoTheCreaturesTheirScriptsName()
    {
        // Tutorials 5, 8 and 10 each name one creature for a bonus. Tutorial 6 names four
        // creatures to infect, so NotBonus is expected there.
        var tutorials = new[] { (5, BonusType.Apple), (6, BonusType.NotBonus), (8, BonusType.Soda), (10, BonusType.Pepper) };
        foreach (var (number, bonus) in tutorials)
        {
            // Each tutorial gets a fresh scene, so the grid and controllers of the previous one do
            // not remain.
            Field.Scene();
            var level = Start(number, GameMode.Tutorial).CurrentLevel;
            level.PrepareGrid(new GameObject("PlayField").transform);
            // The bonus and illness controllers are added and a frame is run before the script
            // actions act on the grid.
            new GameObject("BonusController").AddComponent<BonusController>();
            new GameObject("IllItemsController").AddComponent<IllItemsController>();
            EngineLoop.RunFrame();
            // Collects the x;y pairs written in the script as a word character, 0 and 'x;y'. For
            // example, S0'2;3' yields (2, 3).
            var named = Regex.Matches(level.Settings.TutorialScriptString, @"\w0'(\d+);(\d+)'")
                .Select(m => (int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value))).ToList();
            Assert.Equal(number == 6 ? 4 : 1, named.Count);
            // Only the bonus and illness actions are run, so nothing else in the script changes
            // the grid.
            foreach (var action in level.Settings.TutorialScript)
                if (action is PlayerActionSetBonusToFieldItem || action is PlayerActionSetIllnessToFieldItem)
                    action.InitiateAction();
            // Checks every cell in rows 0 to 6 of each game line. A named cell must hold a
            // creature that has the bonus or illness, and every other creature must keep NotBonus
            // and no illness.
            for (var x = 0; x < level.GameLines; x++)
                for (var y = 0; y < 7; y++)
                {
                    var fi = level.GameGrid[x, y];
                    var isNamed = named.Contains((x, y));
                    Assert.True(fi != null || !isNamed, "no creature at " + x + ";" + y);
                    if (fi == null) continue;
                    Assert.Equal(isNamed && number != 6 ? bonus : BonusType.NotBonus, fi.ContainsDroppableBonus);
                    Assert.Equal(isNamed && number == 6, fi.IllItem);
                }
            Assert.Empty(Field.Errors);
        }
    }

    [Fact]
    public void AScriptPlaysTheLevelUntilItsEnd_ThenItPlaysAsTheLevelSays()
    {
        // Adventure 4 starts as a tutorial with item generation and user interaction off. Running
        // its single PlayerActionEndTutorialMode and then a frame must leave tutorial mode and
        // turn both on.
        var level = Start(4, GameMode.Adventure).CurrentLevel;
        Assert.Equal(4, level.Settings.Number);
        Assert.True(level.IsTutorial);
        Assert.False(level.ItemGenerationEnabled);
        Assert.False(level.Settings.UserInteractionEnabled);
        level.Settings.TutorialScript.OfType<PlayerActionEndTutorialMode>().Single().InitiateAction();
        EngineLoop.RunFrame();
        Assert.False(level.IsTutorial);
        Assert.True(level.ItemGenerationEnabled);
        Assert.True(level.Settings.UserInteractionEnabled);

        var puzzle = Start(1, GameMode.Puzzle).CurrentLevel;
        puzzle.Settings.DisableTutorialMode();
        Assert.False(puzzle.ItemGenerationEnabled); // a puzzle has no line generator
    }

    [Fact]
    public void RestartReplaysTheLevelOnScreenAfresh()
    {
        var lm = Start(7, GameMode.Adventure); // the Bomber Creatures tutorial comes before level 7
        var tutorial = lm.CurrentLevel;
        Assert.True(tutorial.IsTutorial);
        tutorial.Settings.DisableTutorialMode();
        // Restart must build a new level object with the same name. The new level is back in
        // tutorial mode even though tutorial mode was disabled on the old one.
        lm.Restart();
        Assert.Equal(tutorial.Settings.Name, lm.CurrentLevel.Settings.Name);
        Assert.NotSame(tutorial, lm.CurrentLevel);
        Assert.True(lm.CurrentLevel.IsTutorial);
    }

    [Fact]
    public void ALineDropsWhenItsTimerIsDue_AfterADropTheLinesWaitTogether()
    {
        // Three line timers, each due after 2 seconds.
        var t = new LineTimersController(3, 2f);
        // 1.9 seconds is not yet due. Another 0.1 brings the total to 2.0, and then all three
        // lines are due.
        t.TimersOneTick(1.9f);
        Assert.False(t.IsTimeForLine(0));
        t.TimersOneTick(0.1f);
        Assert.True(t.IsTimeForAllLines());
        t.ResetLineTimer(1);
        Assert.True(t.IsTimeForLine(0) && !t.IsTimeForLine(1) && !t.IsTimeForAllLines());
        t.TimersOneTick(1f);
        t.SyncLineTimers();
        Assert.False(t.IsTimeForLine(0) || t.IsTimeForLine(2));
        t.TimersOneTick(1f);
        Assert.True(t.IsTimeForAllLines());
        t.ResetLineTimers();
        Assert.False(t.IsTimeForLine(2));
    }

    [Fact]
    public void WonLevelsAreSavedWithTheirBestStars_AndReadBackByTheLevelList()
    {
        // Plays out a win. It moves past a leading tutorial, counts a retry when asked, and saves
        // the level's stats with the given time as the last game.
        void Win(int number, GameMode mode, float time, bool retried)
        {
            var lm = Start(number, mode);
            if (lm.CurrentLevel.IsTutorial) lm.ReadyToNextLevel(); // the tutorial before an adventure level
            if (retried) GlobalSettings.CountRetryForPuzzle(number);
            GlobalSettings.LastGameStats = lm.CurrentLevel.Stats;
            lm.CurrentLevel.Stats.Time = time;
            lm.SaveLastLevel();
        }
        // Puzzle 3 is won twice: first in 50 seconds with no retry, then in 300 with one. The
        // expected Three stars show that the first, better result stands. Puzzle 4, won in 200
        // seconds with a retry, gets One.
        Win(3, GameMode.Puzzle, 50, false);
        Win(4, GameMode.Puzzle, 200, true);
        Win(3, GameMode.Puzzle, 300, true);
        Win(2, GameMode.Adventure, 100, false);
        var data = new GameLevelsData();
        var puzzles = data.GetLevelAvailabilityStatuses(GameMode.Puzzle);
        Assert.Equal(new[] { PuzzleStar.None, PuzzleStar.None, PuzzleStar.Three, PuzzleStar.One },
            puzzles.Take(4).Select(s => s.Stars));
        // Puzzle 2, which was not won, is Avail; puzzles 3 and 4 are Passed.
        Assert.Equal(new[] { LevelAvailability.Avail, LevelAvailability.Passed, LevelAvailability.Passed },
            puzzles.Skip(1).Take(3).Select(s => s.Availability));
        var adventure = data.GetLevelAvailabilityStatuses(GameMode.Adventure);
        // After the Adventure 2 win, the first two entries are expected Passed, the third Avail
        // and the fourth Locked. Entry 10 is NotAvailInFree.
        Assert.Equal(new[] { LevelAvailability.Passed, LevelAvailability.Passed, LevelAvailability.Avail, LevelAvailability.Locked },
            adventure.Take(4).Select(s => s.Availability));
        Assert.Equal(LevelAvailability.NotAvailInFree, adventure[10].Availability);
        // GetLastLevelNumber reads back the saved Adventure level, 2.
        Assert.Equal(2, GameSettings.GetLastLevelNumber(GameMode.Adventure));
    }

    [Fact]
    public void TheFreeGameHasTenLevelsAMode_UnknownModesAndItemsAreRefused()
    {
        var data = new GameLevelsData();
        // Adventure holds levels 1 to 10 besides its tutorials, Puzzle holds levels 1 to 10, and
        // Tutorial holds ten levels.
        Assert.Equal(Enumerable.Range(1, 10), data.GetLevels(GameMode.Adventure).Where(w => !w.IsTutorial).Select(w => w.LevelNumber));
        Assert.Equal(Enumerable.Range(1, 10), data.GetLevels(GameMode.Puzzle).Select(w => w.LevelNumber));
        Assert.Equal(10, data.GetLevels(GameMode.Tutorial).Count());
        // Puzzle 10 is the last level; Adventure 9 is not.
        Assert.True(Start(10, GameMode.Puzzle).IsLastLevel());
        Assert.False(Start(9, GameMode.Adventure).IsLastLevel());
        // GetLevels and Count refuse a GameMode cast from 3, and FieldItemFactory refuses
        // ActionBonus. Each throws ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => data.GetLevels((GameMode)3));
        Assert.Throws<ArgumentOutOfRangeException>(() => data.Count((GameMode)3));
        Assert.Throws<ArgumentOutOfRangeException>(() => FieldItemFactory.GetItemByType(FieldItems.ActionBonus, null));
    }
}
