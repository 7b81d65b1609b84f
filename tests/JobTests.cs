/*
 * Plays the game the way the host does, through a Session that takes typed commands ("1", "fire",
 * "left 2", "wait 0.5", "click OK", "esc") on the scenes it builds with seed 1, and checks scenes,
 * grids, stats, saved progress and logged lines. The constructor and Dispose reset the shared
 * statics through Field.Done, so each test starts from a clean game. Start opens a session and Run
 * sends commands, and both append every screen to one log; that is why "Server:", "sound:" and
 * "music:" assertions search the whole log. The static helpers read the live current level on
 * every call. Until and Play build on Run to advance time or to act like a simple player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using CreaturesAndJewels.Host;
using GameCore;
using GameCore.Enums;
using GameField;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The game played as the host plays it: typed commands on the scenes it builds, seed 1.
public class JobTests : IDisposable
{
    /// <summary>
    /// Holds every screen text returned since Start, across all commands of a test. Only the music
    /// test clears it, so that it can check nothing new was logged.
    /// </summary>
    readonly StringBuilder log = new StringBuilder();
    /// <summary>
    /// Set by Start. A second Start in the same test replaces it with a new session, as the
    /// background test does when it switches modes.
    /// </summary>
    Session session;

    /// <summary>
    /// Resets the engine loop, PlayerPrefs, language, level manager, retry counter, last stats,
    /// player and input. Because of this, no progress or retry count leaks in from an earlier test.
    /// </summary>
    public JobTests() => Field.Done();

    public void Dispose()
    {
        Field.Done();
        // Field.Done does not touch the pause flag, so it is cleared here; otherwise a test that
        // ends paused would leave the next one paused.
        GlobalSettings.IsGameOnPause = false;
    }

    void Start(GameMode mode)
    {
        // Each "wait" advances time in 0.25 s steps.
        session = new Session(mode, 1) { StepSeconds = 0.25f };
        // Logs the first screen, so lines produced while the session starts up are searchable too.
        log.Append(session.Screen());
    }

    string Run(params string[] commands)
    {
        // Returns only the last command's screen, while the log gets every one. Callers such as
        // Until look at the last reply.
        var screen = "";
        foreach (var c in commands) log.Append(screen = session.Run(c));
        return screen;
    }

    /// <summary>
    /// Read again on each use: a restart or level change swaps the level object, so a value cached
    /// earlier would point at the old one.
    /// </summary>
    static GameLevel Level => GlobalSettings.LevelManager.CurrentLevel;
    static string Scene => SceneManager.GetActiveScene().name;
    /// <summary>
    /// The player's line; Go and Play compare targets against it.
    /// </summary>
    static int Column => GlobalSettings.Player1Row;
    /// <summary>
    /// The grid is indexed [line, row]. Row 0 is the one the loss test checks when creatures reach
    /// the player.
    /// </summary>
    static FieldItem At(int x, int y) => Level.GameGrid[x, y];
    /// <summary>
    /// Counts the occupied cells of the whole grid, or only those matching f; null f counts them
    /// all.
    /// </summary>
    static int Count(Func<FieldItem, bool> f = null) => Level.GameGrid.Cast<FieldItem>().Count(i => i != null && (f == null || f(i)));
    /// <summary>
    /// The creature in line x with the smallest row index, or null when the line is empty. This is
    /// the one that gets grabbed or fed.
    /// </summary>
    static FieldItem Lowest(int x) => Enumerable.Range(0, 7).Select(y => At(x, y)).FirstOrDefault(i => i != null);
    static bool Shown(string path) => GameObject.Find(path) != null;
    /// <summary>
    /// True when any line's registry of fallen items holds one of the given kind.
    /// </summary>
    static bool Dropped(DroppedScoreItemMB.DropKind kind) => Level.BonusRegistry.Values.Any(l => l.Any(d => d.Kind == kind));

    // A row of the field, a letter a creature as in Field.Type (t tiny, r/g middle, v/p large, a multicolor, d bomber, w blocker).
    static string Row(int y) => string.Concat(Enumerable.Range(0, Level.GameLines).Select(x => At(x, y) == null ? '.' : "trgvpadws"[(int)At(x, y).ItemType]));

    // Plays on (closing tutorial messages with OK unless told not to) until done; false if the time ran out first.
    bool Until(Func<bool> done, float seconds = 60, bool clickOk = true)
    {
        // The clock t grows by 0.25 per try, whether or not the step itself waited. With seconds =
        // 10, done is checked at t = 0, 0.25, … 10, and at 10.25 Until gives up.
        for (var t = 0f; !done(); t += 0.25f)
        {
            if (t > seconds) return false;
            // With clickOk on, each try first clicks OK. When that reply starts with "??", or when
            // clickOk is off, the try waits 0.25 s instead, so the game still moves on.
            if (!clickOk || Run("click OK").StartsWith("??")) Run("wait 0.25");
        }
        return true;
    }

    string Go(int column) => column == Column ? "wait 0" : column < Column ? "left " + (Column - column) : "right " + (column - Column);

    // Grabs the lowest creature of a line and spits it at another.
    void Move(int from, int to)
    {
        // The first fire grabs the lowest creature of from; the 0.5 s wait lets it reach the
        // mouth.
        Run(Go(from), "fire", "wait 0.5");
        // The second fire spits it at to. The 2.5 s wait lets it land and any pop finish before
        // the next move reads the grid.
        Run(Go(to), "fire", "wait 2.5");
    }

    // One step of a plain player: stand under what falls, else feed a creature to one that eats it (the fullest first),
    // else move one to an empty line.
    string Play()
    {
        // Finds the fallen item nearest the bottom, leaving out mushrooms.
        var drop = Level.BonusRegistry.Values.SelectMany(l => l).Where(d => d.Kind != DroppedScoreItemMB.DropKind.Mushroom)
            .OrderBy(d => d.transform.position.y).FirstOrDefault();
        // Catching comes first: stay put under the drop, or step toward its line.
        if (drop != null) return drop.Row == Column ? "wait 0.25" : Go(drop.Row);
        var lines = Enumerable.Range(0, Level.GameLines).ToList();
        // The first empty line, or -1 when every line holds creatures.
        var spare = lines.Where(x => Lowest(x) == null).DefaultIfEmpty(-1).First();
        // Finds the line whose lowest creature can eat food, is not food itself, and has the
        // highest FoodLevel; ties go to the line nearest the player. Returns -1 when no line fits.
        int Eater(FieldItem food) => lines.Where(x => Lowest(x) != null && Lowest(x) != food && food.CanBeEatenBy(Lowest(x)))
            .OrderByDescending(x => Lowest(x).FoodLevel).ThenBy(x => Math.Abs(x - Column)).DefaultIfEmpty(-1).First();
        // Holding something, spit it at an eater, or else at an empty line. The StackItem == null
        // case is settled just below.
        var to = Level.StackItem == null ? -1 : Eater(Level.StackItem) < 0 ? spare : Eater(Level.StackItem);
        if (Level.StackItem == null)
        {
            // Empty-mouthed, only lines whose lowest creature can be moved are candidates.
            var movable = lines.Where(x => Lowest(x) != null && Lowest(x).CanBeMooved).ToList();
            // Prefers the nearest movable creature that some other creature can eat. Otherwise, if
            // a line is empty, it grabs from the fullest movable line to spread creatures out;
            // with no empty line, to stays -1.
            to = movable.Where(x => Eater(Lowest(x)) >= 0).OrderBy(x => Math.Abs(x - Column)).DefaultIfEmpty(
                spare < 0 ? -1 : movable.OrderByDescending(x => Enumerable.Range(0, 7).Count(y => At(x, y) != null)).DefaultIfEmpty(-1).First()).First();
        }
        // Fires when already at the target, waits when there is nothing to do, and steps
        // otherwise.
        return to < 0 ? "wait 0.5" : to == Column ? "fire" : Go(to);
    }

    /// <summary>
    /// A list item's caption.
    /// </summary>
    static string Name(Transform item) => item.Find("txt").GetComponent<Text>().text;
    /// <summary>
    /// Counts the filled stars of a list item by the sprite name of the images under its star
    /// panel.
    /// </summary>
    static int Stars(Transform item) => item.Find("StarPuzzlePanel").GetComponentsInChildren<Image>().Count(i => i.sprite.name == "StarFill");

    /// <summary>
    /// Checks the level list of each mode: what is unlocked, what can be bought, how the list
    /// scrolls, and that choosing a tutorial starts it.
    /// </summary>
    [Fact]
    public void TheLevelListOfEachMode_ChoosingALevelStartsIt_EscapeGoesToTheMainMenu()
    {
        Start(GameMode.Adventure);
        // Saves puzzle 2 as passed with two stars before the puzzle list is opened, so that list
        // shows it.
        GameSettings.SetLastLevelNumber(GameMode.Puzzle, 2, PuzzleStar.Two);
        var items = ScreenText.ListItems();
        // In Adventure only level 1 is open at first, the next nine are locked, and the rest show
        // an UNLOCK! caption with the lock image hidden.
        Assert.Equal(27, items.Count);
        Assert.Equal("LEVEL 1", Name(items[0]));
        Assert.Equal("available", ScreenText.ItemState(items[0]));
        Assert.All(items.Skip(1).Take(9), i => Assert.Equal("locked", ScreenText.ItemState(i)));
        Assert.All(items.Skip(10), i => Assert.Equal("UNLOCK!", Name(i)));
        Assert.All(items.Skip(10), i => Assert.False(i.Find("imgLock").gameObject.activeSelf));
        // The button of the thirteenth item is invoked directly; its server line appears in the
        // screen of the next step.
        items[12].Find("Button").GetComponent<Button>().onClick.Invoke();
        Assert.Contains("Server: UseBuyButton LevelList LEVEL 13", Run("wait 0"));

        Run("esc");
        Assert.Equal("MainMenu", Scene);
        Run("click Puzzle");
        items = ScreenText.ListItems();
        Assert.Equal("PUZZLE MODE", GameObject.Find("Canvas/PageTitle").GetComponent<Text>().text);
        Assert.Equal(63, items.Count);
        Assert.Equal("passed", ScreenText.ItemState(items[1]));
        Assert.Equal(2, Stars(items[1]));
        Assert.All(items.Take(10).Where(i => i != items[1]), i => Assert.Equal("available", ScreenText.ItemState(i)));
        Assert.All(items.Take(10).Where(i => i != items[1]), i => Assert.Equal(0, Stars(i)));
        Run("wait 1", "click ScrollDown", "wait 2.5"); // scrolled to the last passed level first, then the button moves the list
        // The list root settles at y = 2 after the scroll.
        Assert.Equal(2f, GameObject.Find("ListRoot").transform.position.y);

        Run("esc", "click Tutorial");
        items = ScreenText.ListItems();
        Assert.Equal(GameLevelsData.TutorialNames, items.Select(Name));
        Assert.All(items, i => Assert.Equal("passed", ScreenText.ItemState(i)));
        Assert.Equal("Tutorial2", items[2].Find("imgLvlDone").GetComponent<Image>().sprite.name);
        // "3" picks the third item, so the level's name is TutorialNames[2].
        Run("3");
        Assert.Equal("GameScene", Scene);
        Assert.Equal(GameLevelsData.TutorialNames[2], Level.Settings.Name);
        Assert.Contains("Server: StartLevel Tutorial 3", log.ToString());
    }

    /// <summary>
    /// Plays Adventure level 1 from its start to a win: lines dropping over time, a grab and a
    /// spit, a jewel caught on the fly, the points bar, and the saved progress.
    /// </summary>
    [Fact]
    public void AnAdventureLevel_LinesDrop_FeedingPopsCreatures_CaughtJewelsWinItAndSaveProgress()
    {
        Start(GameMode.Adventure);
        Run("1");
        Assert.True(Level.IsTutorial); // level 1 begins with the Gameplay Basics tutorial: skipped
        Run("click Skip", "wait 2");
        Assert.Equal("LEVEL 1", Level.Settings.Name);
        Assert.Equal(18, Count());
        Assert.True(Row(4).All(c => c != '.') && Row(3) == "......"); // three generated lines of six
        // At 15 s no new line has dropped yet.
        Run("wait 15");
        Assert.Equal(18, Count());
        Run("wait 5");
        Assert.Equal(24, Count()); // a line drops every 20 s

        var column = Column;
        var grabbed = Lowest(column);
        // Fire grabs the lowest creature of the player's line into the mouth, so that line's
        // lowest creature changes.
        Run("fire");
        Assert.Same(grabbed, Level.StackItem);
        Assert.NotSame(grabbed, Lowest(column));
        Run("left");
        Assert.Equal(column - 1, Column);
        var target = Lowest(column - 1);
        Run("fire", "wait 1");
        Assert.Null(Level.StackItem);
        // The spit creature either sits as the new lowest of the next line, or the target ate it
        // and now has FoodLevel 1.
        Assert.True(Lowest(column - 1) == grabbed || target.FoodLevel == 1);
        Assert.Equal(1, Level.Stats.Moves);

        // Looks for a fallen item more than one unit above the player, and only while the mouth is
        // empty, so the next fire is free to catch it.
        DroppedScoreItemMB High() => Level.StackItem != null ? null : Level.BonusRegistry.Values.SelectMany(l => l)
            .FirstOrDefault(d => d.transform.position.y > GlobalSettings.Player.transform.position.y + 1f);
        // Plays at most 300 steps to set up the catch.
        for (var i = 0; i < 300 && High() == null; i++) Run(Play()); // fed until one pops high up, the mouth empty
        var jewel = High();
        Run(Go(jewel.Row));
        var caught = Level.Stats.JewelCaught;
        var player = GlobalSettings.Player.GetComponent<Animator>();
        Run("fire");
        // Clicking is off here, so the 1.5 s all go to the flight of the tongue.
        Assert.True(Until(() => Level.Stats.JewelCaught > caught, 1.5f, false));
        // For example, 10 points give a fill of 0.4, and 30 points give 1.
        Assert.Equal(Math.Min(1f, Level.Score.CurrentPoints / 25f), // the points bar fills with the share of the goal
            GameObject.Find("CanvasNew/PointsBar/pbFill").GetComponent<Image>().fillAmount);
        Assert.Contains(player.GetCurrentAnimatorStateInfo(0).shortNameHash, // the tongue caught it on the fly
            new[] { "GrabBonusOnFly", "EatBonusAfterGrubOnFly" }.Select(Animator.StringToHash));

        var stats = Level.Stats;
        // Plays at most 1000 steps until the scene changes.
        for (var i = 0; i < 1000 && Scene == "GameScene"; i++) Run(Play());
        Assert.Equal("WinGame", Scene);
        Assert.Same(stats, GlobalSettings.LastGameStats);
        // The failure message carries the score.
        Assert.True(stats.Score >= 25 && stats.JewelCaught > 0 && stats.TotalCains > 0, stats.Score + " points");
        Assert.Equal(1, GameSettings.GetLastLevelNumber(GameMode.Adventure));
        Assert.Contains("Server: GameWin Adventure 1", log.ToString());
        Assert.Contains("sound: BoardExplosion", log.ToString());
    }

    /// <summary>
    /// Nothing is done after the tutorial is skipped, so the lines drop until the loss menu shows.
    /// </summary>
    [Fact]
    public void TheLevelIsLostWhenTheCreaturesReachThePlayer_TheLossMenuRestartsIt()
    {
        Start(GameMode.Adventure);
        Run("1", "click Skip", "wait 2");
        var level = Level;
        // Up to 130 s pass without clicking OK, so no tutorial message is answered along the way.
        Assert.True(Until(() => Shown("CanvasNew/LooseGameMenu"), 130, false));
        // At least one line's creature has reached row 0.
        Assert.Contains(Enumerable.Range(0, 6), x => At(x, 0) != null);
        Assert.Contains("Server: GameLoose Adventure 1", log.ToString());
        Assert.Contains("sound: EndGameLoose", log.ToString());
        // Input is off under the loss menu, and no level progress was saved.
        Assert.False(GlobalSettings.Input.UserInteractionEnabled);
        Assert.Equal(0, GameSettings.GetLastLevelNumber(GameMode.Adventure));
        Run("click Restart", "wait 1");
        // A restart builds a new level object with the same first field of 18 creatures.
        Assert.NotSame(level, Level);
        Assert.Equal("LEVEL 1", Level.Settings.Name);
        Assert.Equal(18, Count());
        Assert.False(Shown("CanvasNew/LooseGameMenu"));
    }

    // A jewel caught while creatures' moves into or out of the mouth wait for the mouth's animation (EatBehavior):
    // the eating ends the first, the others wait for theirs.
    [Fact]
    public void ACaughtJewelEndsOneWaitingMoveAndLeavesTheRest()
    {
        Start(GameMode.Puzzle);
        Run("2", "wait 1");
        var ended = new List<int>();
        // Two moves wait in the shared queue; one caught jewel should end only the first.
        EatBehaviorParams.FieldItemMBQueue.Enqueue(() => ended.Add(1));
        EatBehaviorParams.FieldItemMBQueue.Enqueue(() => ended.Add(2));
        Level.Score.OnDropItemCatched();
        Run("wait 1");
        Assert.Equal(new[] { 1 }, ended);
        Assert.Single(EatBehaviorParams.FieldItemMBQueue);
    }

    [Fact]
    public void APuzzle_ItsFixedField_MovesCounted_AClearedFieldWinsThreeStars()
    {
        // Puzzle 1 is a fixed field that can be cleared in three moves.
        Start(GameMode.Puzzle);
        Run("1");
        Assert.Equal("tggg.g", Row(6));
        Assert.Equal(".t....", Row(5));
        Assert.Equal(3, Level.Settings.MaxMovesCount);
        Assert.True(Level.IsTutorial); // its script shows how puzzles go, then ends its tutorial mode
        // Until clicks OK through the puzzle's tutorial messages for at most 10 s.
        Assert.True(Until(() => !Level.IsTutorial, 10));
        Move(1, 5);
        Move(5, 3);
        Assert.Equal(2, Level.Stats.Moves);
        Move(0, 3);
        Assert.Equal(0, Count());
        Assert.True(Until(() => Scene == "WinGame", 10, false));
        Assert.Equal(3, GlobalSettings.LastGameStats.Moves);
        // Three moves within the limit and no retry earn three stars for the first puzzle.
        Assert.Equal(PuzzleStar.Three, GameSettings.GetLevelStars(GameMode.Puzzle)[0]);
        Assert.Equal(1, GameSettings.GetLastLevelNumber(GameMode.Puzzle));
        // "next" on the win screen starts the following puzzle.
        Run("next");
        Assert.Equal(2, Level.Settings.Number); // the next puzzle
        Assert.Contains("Server: StartLevel Puzzle 2", log.ToString());
    }

    [Fact]
    public void OutOfMovesLosesThePuzzle_ARetryAndASlowWinCostAStarEach()
    {
        // Loses the puzzle by using all three moves without clearing, then wins it after a retry
        // and a long wait.
        Start(GameMode.Puzzle);
        Run("1");
        Until(() => !Level.IsTutorial, 10);
        Move(0, 4);
        Move(4, 0);
        Move(0, 4);
        Assert.True(Until(() => Shown("MessageFSRed(Clone)"), 5, false));
        // The red full-screen message splits its text over two lines with \r\n.
        Assert.Equal("OUT OF\r\nMOVES!", GameObject.Find("MessageFSRed(Clone)").GetComponentInChildren<Text>().text);
        Assert.True(Until(() => Shown("CanvasNew/LooseGameMenu"), 10, false));
        Assert.Contains("Server: GameLoose Puzzle 1", log.ToString());
        Run("click Restart", "wait 1");
        // The restart recorded a retry for puzzle 1, and the new level counts moves from 0.
        Assert.True(GlobalSettings.RetryPuzzlesCounter.ContainsKey(1));
        Assert.Equal(0, Level.Stats.Moves);
        Until(() => !Level.IsTutorial, 10);
        // Lets two minutes pass before the same winning moves, to make the win slow.
        Run("wait 120");
        Move(1, 5);
        Move(5, 3);
        Move(0, 3);
        Assert.True(Until(() => Scene == "WinGame", 10, false));
        // A retry and a slow win each cost a star: three minus two leaves one.
        Assert.Equal(PuzzleStar.One, GameSettings.GetLevelStars(GameMode.Puzzle)[0]);
    }

    [Fact]
    public void ATutorialPlaysItsScript_MessagesClosedWithOK_ThenTheNextTutorialStarts()
    {
        // Plays the Gameplay Basics tutorial to its end by clicking OK on each message.
        Start(GameMode.Tutorial);
        Run("1");
        Assert.True(Level.IsTutorial);
        Assert.True(Shown("CanvasNew/Skip") && Shown("CanvasNew/TutorialHeader"));
        Assert.Equal("GAMEPLAY BASICS", GameObject.Find("CanvasNew/TutorialHeader/Text").GetComponent<Text>().text);
        // The "right 2" is sent while a message holds the game paused.
        Run("wait 1.5", "right 2");
        Assert.True(GlobalSettings.IsGameOnPause && Shown("CanvasNew/TutorialUI/TextPanel/OK")); // a message waits
        Assert.Equal(2, Column); // and the player's keys do nothing
        // Flags which of the six lines the player has stood on while the script runs.
        var columns = new bool[6];
        bool finger = false, grabbed = false;
        var points = 0;
        Assert.True(Until(() =>
        {
            // The tutorial is over once the level number changes.
            if (Level.Settings.Number != 1) return true;
            columns[Column] = true;
            finger |= Shown("CanvasNew/TutorialUI/Adittional/Finger");
            grabbed |= Level.StackItem != null;
            points = Level.Score.CurrentPoints;
            return false;
        }, 60));
        // The script walked the player over every line, showed the finger and grabbed a creature.
        Assert.True(columns.All(c => c) && finger && grabbed);
        Assert.True(points > 0); // it popped creatures and caught their jewels
        Assert.Contains("Server: GameWin Tutorial 1", log.ToString());
        Run("wait 1");
        // One second after the win the second tutorial is running.
        Assert.Equal(GameLevelsData.TutorialNames[1], Level.Settings.Name);
        Assert.True(Level.IsTutorial);
    }

    [Fact]
    public void SkippingGoesOnToTheNextTutorial_AScriptEndingItsTutorialModeLetsTheLevelPlayOn()
    {
        Start(GameMode.Tutorial);
        // Opens tutorial 9 and skips it; tutorial 10 starts within 5 s.
        Run("9", "click Skip");
        Assert.True(Until(() => Level.Settings.Number == 10, 5, false));
        Assert.True(Level.IsTutorial);

        // Saves Adventure as passed up to level 3, so level 4 can be chosen.
        GameSettings.SetLastLevelNumber(GameMode.Adventure, 3, PuzzleStar.None);
        Run("esc", "click MainMenu", "click Adventure", "4", "wait 1");
        Assert.Equal("LEVEL 4", Level.Settings.Name);
        Assert.True(Level.IsTutorial);
        Assert.False(Shown("CanvasNew/Skip")); // this one can't be skipped
        // Each check runs a zero-length step and looks for the unlock message in its screen.
        Assert.True(Until(() => Run("wait 0").Contains("Puzzle Mode was Unlocked!"), 3, false));
        var lines = Count();
        Assert.True(Until(() => !Level.IsTutorial, 10));
        // Once the script turns off tutorial mode, input is back on.
        Assert.True(Level.Settings.UserInteractionEnabled);
        Assert.True(Until(() => Count() > lines, 19, false)); // new lines drop once it ends
    }

    [Fact]
    public void ThePauseMenu_Continue_RestartCountsAPuzzleRetry_SaveAndExit()
    {
        // Checks the pause menu: play blocked while paused, Continue, Restart counting a puzzle
        // retry, and leaving to the main menu.
        Start(GameMode.Puzzle);
        Run("2", "wait 1");
        Run("esc");
        Assert.True(GlobalSettings.IsGameOnPause && Shown("CanvasNew/PauseMenu/Continue"));
        var column = Column;
        Run("left", "fire");
        Assert.Equal(column, Column); // no play while paused
        Assert.Null(Level.StackItem);
        Run("click Continue");
        Assert.False(GlobalSettings.IsGameOnPause || Shown("CanvasNew/PauseMenu"));
        // After Continue, the same keys move the player and grab.
        Run("left", "fire");
        Assert.Equal(column - 1, Column);
        Assert.NotNull(Level.StackItem);

        var level = Level;
        Run("esc", "click Restart", "wait 1");
        Assert.NotSame(level, Level);
        // Restarting drops what the mouth held and rebuilds puzzle 2's five creatures.
        Assert.Null(Level.StackItem);
        Assert.Equal(5, Count());
        // The retry counter is keyed by puzzle number; puzzle 2 now has one retry.
        Assert.Equal(1, GlobalSettings.RetryPuzzlesCounter[2]);
        Assert.False(GlobalSettings.IsGameOnPause);

        Run("esc", "click MainMenu", "wait 1");
        Assert.Equal("MainMenu", Scene);
        Assert.Contains("Server: Go2MM", log.ToString());
        // Leaving the level saved no puzzle progress.
        Assert.Equal(0, GameSettings.GetLastLevelNumber(GameMode.Puzzle));
    }

    [Fact]
    public void PausingATutorialHidesItsMessageAndSkip_ContinueBringsThemBack()
    {
        // Adventure level 1 opens with its tutorial, whose first message and Skip button show.
        Start(GameMode.Adventure);
        Run("1", "wait 1");
        Assert.True(Shown("CanvasNew/TutorialUI/TextPanel/OK") && Shown("CanvasNew/Skip"));
        Run("esc");
        // Pausing hides the tutorial message, Skip and the header.
        Assert.False(Shown("CanvasNew/TutorialUI") || Shown("CanvasNew/Skip") || Shown("CanvasNew/TutorialHeader"));
        Run("click Continue");
        Assert.True(Shown("CanvasNew/TutorialUI/TextPanel/OK") && Shown("CanvasNew/Skip") && Shown("CanvasNew/TutorialHeader"));
        Run("click OK");
        Assert.True(Until(() => Column == 5, 3, false)); // the script goes on
    }

    [Fact]
    public void SuperFoods_ABonusCreatureDropsItsFood_AppleSodaAndPepperSpatAtCreatures()
    {
        // Follows tutorials 5, 8 and 10, which demonstrate the Apple, Soda and Pepper, skipping
        // those in between.
        Start(GameMode.Tutorial);
        Run("5");
        // Until keeps clicking OK, so the script runs on through its messages.
        Assert.True(Until(() => At(5, 5)?.ContainsDroppableBonus == BonusType.Apple)); // the script puts it in
        Assert.True(Until(() => Dropped(DroppedScoreItemMB.DropKind.SuperFood)));
        Assert.True(Until(() => Level.StackItem?.ItemBonusType == BonusType.Apple)); // caught into the mouth
        // Before the spit, the last cell of row 6 holds a green.
        Assert.Equal("g", Row(6).Substring(5));
        Assert.True(Until(() => Level.StackItem == null));
        Run("wait 1");
        Assert.Equal("..ggv.", Row(6)); // an Apple pops the creature it hits

        Assert.True(Until(() => Level.Settings.Number == 6));
        Run("click Skip");
        Assert.True(Until(() => Level.Settings.Number == 7, 5, false));
        Run("click Skip");
        Assert.True(Until(() => Level.Settings.Number == 8, 5, false));
        Assert.True(Until(() => Level.StackItem?.ItemBonusType == BonusType.Soda));
        Assert.Equal("ppvrvv", Row(6));
        Assert.Equal("...vv.", Row(5));
        // Notes the chain count, so the Soda can be shown to pop nothing.
        var chains = Level.Stats.TotalCains;
        Assert.True(Until(() => Level.StackItem == null));
        Assert.True(Until(() => Row(6) == "...vv.", 2, false)); // a Soda burp: all crawl one row up, the top row off the vines
        Assert.Equal("......", Row(5));
        // The Soda moved creatures without counting a chain.
        Assert.Equal(chains, Level.Stats.TotalCains);

        Assert.True(Until(() => Level.Settings.Number == 9));
        Run("click Skip");
        Assert.True(Until(() => Level.Settings.Number == 10, 5, false));
        Assert.True(Until(() => Level.StackItem?.ItemBonusType == BonusType.Pepper));
        Assert.Equal("ppvrvv", Row(6));
        Assert.True(Until(() => Level.StackItem == null));
        Assert.True(Until(() => Row(6) == "...vv.", 2, false)); // a Pepper pops its whole row
        // All six of the row went in one chain.
        Assert.Equal(6, Level.Stats.LargestChain);
        Assert.Contains("sound: ActionBonusPepper", log.ToString());
        // The main menu follows the end of tutorial 10.
        Assert.True(Until(() => Scene == "MainMenu")); // the last tutorial ends the tutorials
    }

    [Fact]
    public void InfectedCreatures_PutByTheScript_DropMushrooms_PassItOnWhenEaten()
    {
        // Tutorial 6 marks two creatures as infected, the infection spreads to two more, and an
        // infected tiny is fed to a healthy green.
        Start(GameMode.Tutorial);
        Run("6");
        Assert.True(Until(() => Count(i => i.IllItem) == 2));
        Assert.True(At(5, 5).IllItem && At(0, 5).IllItem);
        Assert.True(Until(() => Count(i => i.IllItem) == 4));
        Assert.True(At(5, 6).IllItem && At(1, 5).IllItem);
        Assert.True(Until(() => Dropped(DroppedScoreItemMB.DropKind.Mushroom))); // the infected large one popped
        Assert.True(Until(() => Level.StackItem != null && Level.StackItem.IllItem));
        // The green is still healthy until it eats.
        Assert.False(At(2, 6).IllItem);
        Assert.True(Until(() => At(2, 6).FoodLevel == 1));
        Assert.True(At(2, 6).IllItem); // the green ate the infected tiny
    }

    // No free level has infection on (the full game's level 13 has): its own settings, on the game scene.
    [Fact]
    public void OnALevelWithInfection_ItSpreads_HoldingAnInfectedCreatureCostsPoints()
    {
        // Builds a level from the game's own settings with infection and bonuses on, and plays it
        // on the game scene.
        Start(GameMode.Adventure);
        // The settings maker is private, so reflection calls it with 12.
        var getBasicSettings = typeof(GameLevelsData).GetMethod("GetBasicSettings", BindingFlags.Instance | BindingFlags.NonPublic);
        var settings = (GameLevelSettings)getBasicSettings.Invoke(new GameLevelsData(), new object[] { 12 });
        Assert.True(settings.IllItemsAllowed && settings.BonusGenerationEnabled);
        settings.Name = "LEVEL 13";
        // Field.Levels hands this level to the game scene as the current one.
        GlobalSettings.LevelManager = new Field.Levels { CurrentLevel = new GameLevel(settings) };
        EngineLoop.LoadScene("GameScene");
        Run("wait 2");
        var sick = At(2, 6);
        GlobalSettings.IllItemsController.MarkItemWithIllnes(sick); // as a tutorial's infect command does
        // True for a cell inside the 6 by 7 grid that holds an infected creature.
        bool Near(int x, int y) => x >= 0 && x < 6 && y >= 0 && y < 7 && At(x, y) != null && At(x, y).IllItem;
        // Finds the sick creature's cell wherever it has moved to, as cell i = x * 7 + y (i = 20
        // gives x 2, y 6), and waits up to 50 s for an infected creature beside it on a side.
        Assert.True(Until(() => Enumerable.Range(0, 6 * 7).Any(i => At(i / 7, i % 7) == sick
            && (Near(i / 7 - 1, i % 7) || Near(i / 7 + 1, i % 7) || Near(i / 7, i % 7 - 1) || Near(i / 7, i % 7 + 1))), 50, false));

        // Plays at most 600 steps to reach a quiet moment: at least 3 points, an empty mouth, no
        // fallen items, and a healthy movable creature in the player's line.
        for (var i = 0; i < 600; i++)
        {
            if (Level.Score.CurrentPoints >= 3 && Level.StackItem == null && Level.BonusRegistry.Values.All(l => l.Count == 0)
                && Lowest(Column) != null && Lowest(Column).CanBeMooved && !Lowest(Column).IllItem) break;
            Run(Play());
        }
        Run("wait 1");
        var points = Level.Score.CurrentPoints;
        // Infects that creature, then grabs it.
        GlobalSettings.IllItemsController.MarkItemWithIllnes(Lowest(Column));
        Run("fire", "wait 1");
        Assert.True(Level.StackItem.IllItem);
        // After one second in the mouth no points have been lost yet.
        Assert.Equal(points, Level.Score.CurrentPoints);
        Run("wait 1");
        // One more second passes, and two points are gone.
        Assert.Equal(points - 2, Level.Score.CurrentPoints); // held for 1.5 s
        Run("fire", "wait 1"); // spat out
        Assert.Null(Level.StackItem);
        points = Level.Score.CurrentPoints;
        GlobalSettings.IllItemsController.MarkItemWithIllnes(Lowest(Column));
        Run("fire", "wait 1.4");
        // After 1.4 s of holding a new infected creature, no points are lost: the holding time
        // does not carry over from the first one.
        Assert.Equal(points, Level.Score.CurrentPoints); // the time counts afresh for each one held
    }

    [Fact]
    public void SpecialCreatures_ABomberPopsAllAround_AMulticolorLinksChains_ABlockerFalls()
    {
        // Tutorials 4, 7 and 9 show the bomber, the multicolor and the blocker; 5, 6 and 8 are
        // skipped.
        Start(GameMode.Tutorial);
        Run("4");
        Assert.Equal('d', Row(5)[3]);
        Assert.True(Until(() => Level.Stats.LargestChain > 0));
        Assert.Equal(8, Level.Stats.LargestChain); // it and the seven around it, diagonals too
        Assert.True(Until(() => Level.Settings.Number == 5));
        Run("click Skip");
        Assert.True(Until(() => Level.Settings.Number == 6, 5, false));
        Run("click Skip");
        Assert.True(Until(() => Level.Settings.Number == 7, 5, false));
        // Row 6 holds purples, a multicolor and violets.
        Assert.Equal("pppavv", Row(6));
        Assert.True(Until(() => Level.Stats.LargestChain > 0));
        Assert.Equal(9, Level.Stats.LargestChain); // the reds, the multicolor, purples and violets
        Assert.True(Until(() => Level.Settings.Number == 8));
        Run("click Skip");
        Assert.True(Until(() => Level.Settings.Number == 9, 5, false));
        Assert.Equal('w', Row(5)[3]);
        Assert.True(Until(() => Shown("WallFallEffect(Clone)")));
        Assert.Equal(0, Count(i => i.ItemType == FieldItems.BonusWall)); // the creature above it popped: it fell
    }

    [Fact]
    public void TheLastLevelWonEndsTheGame_TheLevelListReadsTheSavedProgressBack()
    {
        // Wins puzzle 10, the last level, and checks the list reads the saved result back.
        Start(GameMode.Puzzle);
        Run("10");
        Assert.Contains("Server: StartLevel Puzzle 10", log.ToString());
        Assert.True(((LevelManager)GlobalSettings.LevelManager).IsLastLevel());
        // These five moves clear puzzle 10.
        Move(4, 4);
        Move(1, 4);
        Move(1, 0);
        Move(2, 1);
        Move(3, 0);
        Assert.True(Until(() => Scene == "WinGame", 10, false));
        Run("next");
        // "next" after the last level goes back to the main menu.
        Assert.Equal("MainMenu", Scene); // no more levels
        Run("click Puzzle");
        var items = ScreenText.ListItems();
        Assert.Equal("passed", ScreenText.ItemState(items[9]));
        Assert.Equal(3, Stars(items[9]));
        // Puzzle 1 was never played in this test, so it still reads available.
        Assert.Equal("available", ScreenText.ItemState(items[0]));
    }

    [Fact]
    public void EffectsAndMusicPerLevel_TheMusicFadesOut_TheMusicSettingOffAndOn()
    {
        // The music source belongs to the sound manager, which keeps the same object across
        // scenes.
        Start(GameMode.Tutorial);
        var music = GameObject.Find("SoundManager/Music").GetComponent<AudioSource>();
        Run("1");
        Assert.Equal("African_fun_long", music.clip.name);
        Run("esc", "click MainMenu", "click Tutorial", "9");
        Assert.Equal("calypso_cruise", music.clip.name); // background 7: music 8
        Assert.True(music.isPlaying);
        // Waits for one grab and one spit, so eating sounds reach the log.
        Until(() => Level.StackItem != null);
        Until(() => Level.StackItem == null);
        foreach (var s in new[] { "music: calypso_cruise", "sound: StartGame", "sound: PlayerEat", "sound: MonsterEat" })
            Assert.Contains(s, log.ToString());

        GameSettings.AllowedToPlayMusic = false;
        Run("wait 0.2");
        // 0.2 s after music is switched off it is still playing, at a lowered volume.
        Assert.True(music.isPlaying && music.volume < 1 && music.volume > 0); // fading out
        Run("wait 1");
        Assert.False(music.isPlaying);
        Assert.Contains("music: stopped", log.ToString());
        // Empties the log, so the checks below see only what the game logs after music was turned
        // off.
        log.Clear();
        Until(() => Level.Settings.Number == 10);
        // Up to level 10, neither sounds nor music were logged.
        Assert.DoesNotContain("sound:", log.ToString());
        Assert.DoesNotContain("music:", log.ToString());
        Assert.False(music.isPlaying);

        GameSettings.AllowedToPlayMusic = true;
        // Switching music back on starts it at once at full volume, and the next step logs the
        // track.
        Assert.True(music.isPlaying);
        Assert.Equal(1, music.volume);
        Assert.Contains("music: calypso_cruise", Run("wait 0"));
    }

    [Fact]
    public void BackgroundPerLevel_VinesPerLineCount_TheRowHighlight_AMessageOnTheField()
    {
        // Checks the background, vines, row highlight and field message of tutorial 9, then of
        // puzzle 2.
        Start(GameMode.Tutorial);
        Run("9");
        var bg = GameObject.Find("Background").GetComponent<InGameBGController>();
        Assert.Equal("backgr7", bg.BGMain.sprite.name);
        Assert.Equal("backgr7_header", bg.BGHeader.sprite.name);
        var vines = GameObject.Find("Lianas").transform;
        // Seven vines, of which the first six are shown.
        Assert.Equal(new[] { true, true, true, true, true, true, false },
            Enumerable.Range(0, 7).Select(i => vines.GetChild(i).gameObject.activeSelf)); // five lines
        Assert.Equal("TUTORIAL", GameObject.Find("MessageFS(Clone)").GetComponentInChildren<Text>().text);
        var highlights = vines.GetComponent<LianasController>().RowHighlights;
        Until(() => Column != 3);
        Run("wait 0.5");
        // Half a second later the field message is gone.
        Assert.False(Shown("MessageFS(Clone)"));
        // Only the player's highlight is lit in the tutorial, at the index equal to Column.
        Assert.Equal(Enumerable.Range(0, 7).Select(i => i == Column ? 1f : 0f), highlights.Select(h => h.color.a));

        Start(GameMode.Puzzle);
        Run("2");
        vines = GameObject.Find("Lianas").transform;
        // Only vines 1 to 5 are shown here.
        Assert.Equal(new[] { false, true, true, true, true, true, false },
            Enumerable.Range(0, 7).Select(i => vines.GetChild(i).gameObject.activeSelf)); // four lines
        Assert.Equal("backgr0", GameObject.Find("Background").GetComponent<InGameBGController>().BGMain.sprite.name);
        Assert.Equal("PUZZLE 2", GameObject.Find("MessageFS(Clone)").GetComponentInChildren<Text>().text);
        Run("wait 1", "right", "wait 0.5");
        highlights = vines.GetComponent<LianasController>().RowHighlights;
        // In this puzzle the lit highlight is the one at Column + 1.
        Assert.Equal(Enumerable.Range(0, 7).Select(i => i == Column + 1 ? 1f : 0f), highlights.Select(h => h.color.a));
    }
}
