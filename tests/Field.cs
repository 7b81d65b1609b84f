using System;
using System.Collections.Generic;
using GameCore;
using GameCore.Entities;
using GameCore.Enums;
using GameField;
using UnityEngine;
using Xunit;

// The parts of the game scene the rules need, without the level builder: GlobalSettings with its storages and
// named prefabs, the sound manager, a player to measure drops by, and a level of chosen creatures as the current one.
static class Field
{
    /// <summary>
    /// Collects every error and exception logged in the run. Scene clears it, and tests assert that
    /// it is empty.
    /// </summary>
    public static readonly List<string> Errors = new List<string>();

    static Field()
    {
        // Subscribed once in the static constructor, so handlers never pile up across tests.
        Application.logMessageReceived += (text, stack, type) =>
        {
            if (type == LogType.Exception || type == LogType.Error) Errors.Add(text);
        };
    }

    /// <summary>
    /// Only holds the current level. Ending, restarting and level choice do nothing here, so a
    /// test's level stays current.
    /// </summary>
    public sealed class Levels : ILevelManager
    {
        public GameLevel CurrentLevel { get; set; }
        public GameLevelWrapper CurrentLevelWrapper => null;
        public void PlayGameFromSpecifiedLevel(int lvlNumber, GameMode mode) { }
        public void EndLevel() { }
        public void EndGame(GameEndReason reason, int score = 0) { }
        public void Restart() { }
        public void RestartDone() { }
    }

    // Runs an action inside a frame (where the game calls it: objects instantiated then wake at once).
    class Runner : MonoBehaviour
    {
        public Action Do;
        /// <summary>
        /// The action runs on the first Update only. Do is then cleared and the runner destroyed.
        /// </summary>
        void Update() { Do?.Invoke(); Do = null; Destroy(gameObject); }
    }

    public static void InFrame(Action a)
    {
        new GameObject("Runner").AddComponent<Runner>().Do = a;
        // The frame gives the runner its Update, so the action has run when InFrame returns.
        EngineLoop.RunFrame();
    }

    public static void Scene()
    {
        // Starts from the statics as the game starts them, whatever the last test left.
        Done();
        Errors.Clear();
        // A fixed frame rate and random seed make feeds, pops and drops come out the same on every
        // run.
        Application.targetFrameRate = 30;
        UnityEngine.Random.InitState(7);
        var gs = new GameObject("GlobalSettings").AddComponent<GlobalSettings>();
        // One storage entry with no sprites for each creature type and each bonus type, so a
        // lookup by type always finds one.
        foreach (FieldItems t in Enum.GetValues(typeof(FieldItems)))
            gs.MonsterStorage.Add(new MonsterStorageItem { MonsterType = t, Sprites = new List<SpriteStateItem>() });
        foreach (BonusType b in Enum.GetValues(typeof(BonusType)))
            gs.BonusStorage.Add(new BonusStorageItem { MonsterType = b, Sprites = new List<SpriteStateItem>() });
        foreach (var n in new[] { "DeadEffect", "ItemExplosiveDark", "WallFallEffect", "PepperExplosionEffect", "IllEffect",
                     "ACBonusApple", "ACBonusPepper", "ACBonusSoda" })
            gs.NamedStorage.Add(new NamedStorageItem { ItemName = n, Prefab = EngineLoop.Prefab(new GameObject(n)) });
        foreach (var n in new[] { "Jewel", "BonusCoin", "Apple", "Pepper", "Soda", "Mushroom" }) // what popped creatures drop
        {
            var go = new GameObject(n);
            // Each drop prefab gets a Rigidbody2D, a BoxCollider2D and DroppedScoreItemMB, so a
            // popped creature's drop can fall as in the game.
            go.AddComponent<Rigidbody2D>();
            go.AddComponent<BoxCollider2D>();
            go.AddComponent<DroppedScoreItemMB>();
            gs.NamedStorage.Add(new NamedStorageItem { ItemName = n, Prefab = EngineLoop.Prefab(go) });
        }
        var sm = new GameObject("SoundManager").AddComponent<SoundManager>();
        sm.EffectsList = new List<SoundItem>();
        sm.MusicList = new List<MusicItem>();
        sm.EffectsAudioSource = sm.gameObject.AddComponent<AudioSource>();
        sm.BackgroundAudioSource = sm.gameObject.AddComponent<AudioSource>();
        var player = new GameObject("Player");
        // The player stays inactive, so its own Update never runs. It only gives drops a position
        // to measure against.
        player.SetActive(false);
        GlobalSettings.Player = player.AddComponent<PlayerMB>();
        // One frame lets the objects made above wake before a level is built.
        EngineLoop.RunFrame();
    }

    // Leaves the statics as the game starts them (for the tests that drive the host's scenes next).
    public static void Done()
    {
        EngineLoop.Reset();
        PlayerPrefs.DeleteAll();
        Application.systemLanguage = SystemLanguage.English;
        GlobalSettings.LevelManager = new LevelManager();
        GlobalSettings.RetryPuzzlesCounter.Clear();
        GlobalSettings.LastGameStats = null;
        GlobalSettings.Player = null;
        GlobalSettings.Input = null;
    }

    // A level whose lines hold creatures from the player's side up, one letter each (t tiny, r/g middle red/green,
    // v/p large violet/purple, a multicolor, d bomber, w blocker, '.' none), as the current level.
    public static GameLevel Level(params string[] lines)
    {
        var s = new GameLevelSettings((byte)lines.Length, false, null, null, 8f, false, 1f, null, GameMode.Adventure, 0,
            true, true, 0, false, 30f, 15f, false, 0f, 30f, 25, 35, GameMode.Adventure);
        for (var x = 0; x < lines.Length; x++)
            for (var y = 0; y < lines[x].Length; y++)
                if (lines[x][y] != '.') s.GameGridProto[x, y] = Type(lines[x][y]);
        var level = new GameLevel(s);
        // Goes in through Levels, so code asking GlobalSettings.LevelManager for the current level
        // finds this one.
        GlobalSettings.LevelManager = new Levels { CurrentLevel = level };
        level.LineTimersController = new LineTimersController(level.GameLines, 8f);
        level.EnableFieldEffectSodaMB = new GameObject("SodaEffect").AddComponent<SodaTest>();
        level.PrepareGrid(new GameObject("PlayField").transform);
        EngineLoop.RunFrame();
        return level;
    }

    /// <summary>
    /// A letter's index in "trgvpadw" is its type: t is 0, r is 1, and so on up to w, which is 7.
    /// Any other letter gives (FieldItems)(-1).
    /// </summary>
    public static FieldItems Type(char c) => (FieldItems)"trgvpadw".IndexOf(c);

    public static FieldItem Item(char c) => FieldItemFactory.GetItemByType(Type(c), null);

    // Spits food at the lowest creature of a line, as PlayerMB does when that one can eat it, and lets it land.
    public static void Feed(GameLevel level, FieldItem food, int line)
    {
        var y = 0;
        while (level.GameGrid[line, y] == null) y++;
        Assert.True(food.CanBeEatenBy(level.GameGrid[line, y]));
        EngineLoop.RunFrame();
        level.StackItem = food;
        level.MooveItemFromStackAndConsume(line, y);
        // The 1.5 s lets the move, the eating and any pops finish before the caller looks.
        EngineLoop.Run(1.5f);
    }
}
