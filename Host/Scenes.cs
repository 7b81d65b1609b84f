// The scenes Unity would load, built in code with the inspector values the scripts expect
// (the .unity/.prefab files and the art are not in the project: art, sound and fonts are blank placeholders).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameCore;
using GameCore.Entities;
using GameCore.Enums;
using GameField;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace CreaturesAndJewels.Host;

/// <summary>
/// Builds each scene in code. Build picks one of four scene methods by name. Each method calls
/// Common first, then creates objects through the Ui, Label, Btn and Child helpers and wires
/// controller fields and button listeners directly.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The player object's starting world y, which Player uses when it places the object.
    /// </summary>
    public const float PlayerY = 0.45f;
    /// <summary>
    /// Static, so Common creates the SoundManager object only while this is null: on the first
    /// build, or after Unity destroys the object, because a destroyed object compares equal to
    /// null.
    /// </summary>
    static SoundManager soundManager;

    // How many scenes were built so far.
    public static int Loads { get; private set; }

    // The scene loader: SceneManager.LoadScene(name) ends here.
    public static void Build(string name)
    {
        // Counted before the switch, so an unknown name still increments Loads.
        Loads++;
        switch (name)
        {
            case "LevelList": LevelList(); break;
            case "GameScene": GameScene(); break;
            case "MainMenu": MainMenu(); break;
            case "WinGame": WinGame(); break;
            // An unknown name only logs an error: Common is not called and no objects are created.
            default: Debug.LogError("Scene '" + name + "' couldn't be loaded"); break;
        }
    }

    /// <summary>
    /// Level list page: a title, a scroll area whose ListRoot starts with one placeholder child,
    /// two scroll buttons and a hidden loading panel, all handed to a new LevelListController
    /// together with the row templates, the tutorial entries and the star sprites.
    /// </summary>
    static void LevelList()
    {
        Common();
        var canvas = Ui("Canvas", null);
        var title = Label("PageTitle", canvas, "");
        var scroll = Ui("ScrollRect", canvas).AddComponent<ScrollRect>();
        var listRoot = Ui("ListRoot", Ui("Viewport", scroll.gameObject));
        // The placeholder row; ScreenText.ListItems leaves out children named Empty when it reads
        // the list.
        Ui("Empty", listRoot);
        var scrollUp = Btn("ScrollUp", canvas, null);
        var scrollDown = Btn("ScrollDown", canvas, null);
        // Created inactive and given to the controller as LoadingPanel.
        var loading = Ui("LoadingPanel", canvas, false);
        Label("Text", loading, "Loading", CommonStrings.Loading);

        var c = new GameObject("LevelListController").AddComponent<LevelListController>();
        c.ListRoot = listRoot;
        // There are two templates: the normal one has a StarPuzzlePanel with three stars and the
        // tutorial one has none.
        c.ItemTemplate = ListItem("ItemTemplate", true);
        c.ItemTemplateTutorial = ListItem("ItemTemplateTutorial", false);
        c.PageTitle = title;
        c.ScrollRect = scroll;
        c.LoadingPanel = loading;
        // Ten tutorial entries, where each index i gives Id i + 1 and the name (Tutorials)i. For
        // example, i = 0 gives Id 1 and (Tutorials)0.
        c.Tutorials = Enumerable.Range(0, 10)
            .Select(i => new TutorialListItemHelper { Id = i + 1, Name = (Tutorials)i, Icon = BlankSprite("Tutorial" + i) }).ToArray();
        c.StarFill = BlankSprite("StarFill");
        c.StarEmpty = BlankSprite("StarEmpty");
        // ScrollUp passes -2 and ScrollDown passes 2 to MoveContentPane, so only the sign differs.
        scrollUp.onClick.AddListener(() => c.MoveContentPane(-2f));
        scrollDown.onClick.AddListener(() => c.MoveContentPane(2f));
    }

    /// <summary>
    /// A list row with done and lock images, a txt label, a Button and, when stars is true, a
    /// StarPuzzlePanel with three Star images, turned into a prefab. ScreenText.ItemState and
    /// IsListItem find row parts by these child names and this nesting.
    /// </summary>
    static GameObject ListItem(string name, bool stars)
    {
        var item = Ui(name, null);
        Ui("imgLvlDone", item).AddComponent<Image>();
        Ui("imgLock", item).AddComponent<Image>();
        Label("txt", item, "");
        Ui("Button", item).AddComponent<Button>();
        if (stars)
        {
            var panel = Ui("StarPuzzlePanel", item);
            for (var i = 0; i < 3; i++) Ui("Star" + i, panel).AddComponent<Image>();
        }
        return EngineLoop.Prefab(item);
    }

    /// <summary>
    /// Main menu: three mode buttons that store a GameMode and load LevelList, and a music toggle
    /// whose caption follows GameSettings.AllowedToPlayMusic.
    /// </summary>
    static void MainMenu()
    {
        Common();
        var canvas = Ui("Canvas", null);
        Label("Title", canvas, "CREATURES AND JEWELS");
        ModeButton(canvas, "Adventure", GameMode.Adventure, CommonStrings.AdventureMode);
        ModeButton(canvas, "Puzzle", GameMode.Puzzle, CommonStrings.PuzzleMode);
        ModeButton(canvas, "Tutorial", GameMode.Tutorial, CommonStrings.Tutorials);
        // A local function, so the first caption and every later click both read the setting as it
        // is at that moment.
        CommonStrings Sound() => GameSettings.AllowedToPlayMusic ? CommonStrings.SoundOn : CommonStrings.SoundOff;
        var music = Btn("Music", canvas, null, Sound());   // the sound toggle
        // The click flips the setting first and relabels afterwards, so the caption shows the new
        // state. With music on, one click turns it off and shows the SoundOff string.
        music.onClick.AddListener(() =>
        {
            GameSettings.AllowedToPlayMusic = !GameSettings.AllowedToPlayMusic;
            music.GetComponentInChildren<Text>().text = Localisation.GetString(Sound());
        });
    }

    /// <summary>
    /// Stores the mode in GlobalSettings before it loads LevelList. ScreenText.LevelList prints
    /// that stored mode in its heading.
    /// </summary>
    static void ModeButton(GameObject canvas, string name, GameMode mode, CommonStrings label) =>
        Btn(name, canvas, () =>
        {
            GlobalSettings.LastSelectedGameMode = mode;
            SceneManager.LoadScene("LevelList");
        }, label);

    /// <summary>
    /// Win page: six stat lines when LastGameStats is set, then the Next, Levels and Menu buttons.
    /// When the stats are null, only the buttons are built.
    /// </summary>
    static void WinGame()
    {
        Common();
        var canvas = Ui("Canvas", null);
        var s = GlobalSettings.LastGameStats;
        if (s != null)
        {
            Stat(canvas, CommonStrings.WinGamePageScore, s.Score);
            Stat(canvas, CommonStrings.WinGamePageJewelCaught, s.JewelCaught);
            Stat(canvas, CommonStrings.WinGamePageTotalChain, s.TotalCains);
            Stat(canvas, CommonStrings.WinGamePageLargestChain, s.LargestChain);
            Stat(canvas, CommonStrings.WinGamePageMovesUsed, s.Moves);
            // The int cast truncates the time; for example, 83.9 is shown as 83.
            Stat(canvas, CommonStrings.WinGamePageTimeTakken, (int)s.Time);
        }
        // The cast to LevelManager happens at click time, so it uses whatever manager
        // GlobalSettings holds at that moment.
        Btn("Next", canvas, () => ((LevelManager)GlobalSettings.LevelManager).ReadyToNextLevel(), CommonStrings.Next);
        Btn("Levels", canvas, () => SceneManager.LoadScene("LevelList"));
        Btn("Menu", canvas, () => SceneManager.LoadScene("MainMenu"));
    }

    /// <summary>
    /// The label is named after the enum value. Its localized text is split on whitespace and
    /// rejoined with single spaces, then the number is appended. For example, "  Score\n" and 120
    /// give "Score 120".
    /// </summary>
    static void Stat(GameObject canvas, CommonStrings label, int value) =>
        Label(label.ToString(), canvas, string.Join(" ", Localisation.GetString(label).Split((char[])null, StringSplitOptions.RemoveEmptyEntries)) + " " + value);

    /// <summary>
    /// Game scene: Common and Settings run first, then the input, camera, background, vines,
    /// player, effect and controller objects are made, then the CanvasNew UI, and last a
    /// LevelBuilder that gets the UI pieces and becomes the target of the buttons.
    /// </summary>
    static void GameScene()
    {
        Common();
        Settings();
        new GameObject("KBInput").AddComponent<KBInput>();
        // Tagged MainCamera so Unity's Camera.main lookup returns this camera.
        var cam = new GameObject("MainCamera") { tag = "MainCamera" };
        cam.transform.position = new Vector3(0, 1f, -10);
        cam.AddComponent<Camera>().orthographicSize = 1.25f;
        cam.AddComponent<AudioSource>();

        var bg = new GameObject("Background").AddComponent<InGameBGController>();
        bg.BGMain = Child("BGMain", bg.gameObject).AddComponent<SpriteRenderer>();
        bg.BGHeader = Child("BGHeader", bg.gameObject).AddComponent<SpriteRenderer>();
        // Eight main and header pairs named backgr0 to backgr7, with the header names ending in
        // _header; ScreenText prints the main sprite's name.
        bg.Backgrounds = Enumerable.Range(0, 8)
            .Select(i => new InGameBGController.BGItem { Main = BlankSprite("backgr" + i), Header = BlankSprite("backgr" + i + "_header") }).ToList();

        var lianas = new GameObject("Lianas").AddComponent<LianasController>();
        // Seven vines, Liana0 to Liana6, each with a Highlight child whose SpriteRenderer becomes
        // RowHighlights[i]. ScreenText counts a highlight as lit when its alpha is above zero.
        lianas.RowHighlights = Enumerable.Range(0, 7)
            .Select(i => Child("Highlight", Child("Liana" + i, lianas.gameObject)).AddComponent<SpriteRenderer>()).ToArray();

        Player();
        var soda = new GameObject("SodaEffect");
        soda.AddComponent<SpriteRenderer>();
        soda.AddComponent<SodaTest>();
        new GameObject("BonusController").AddComponent<BonusController>();
        new GameObject("IllItemsController").AddComponent<IllItemsController>();

        // ScreenText searches for CanvasNew before Canvas, and reads the points bar through the
        // path CanvasNew/PointsBar/pbFill, so these names must stay.
        var canvas = Ui("CanvasNew", null);
        var fill = Ui("pbFill", Ui("PointsBar", canvas)).AddComponent<Image>();
        // Starts empty; ScreenText reports fillAmount times 100 as the bar percentage.
        fill.fillAmount = 0;
        var stack = Ui("StackImage", canvas).AddComponent<Image>();
        var header = Ui("TutorialHeader", canvas);   // active: LevelBuilder.Start looks up its Text (active ones only)
        Label("Text", header, "");
        var tutorial = TutorialUI(canvas);
        // Created hidden and given to LevelBuilder as TutorialUISkipButton; its click goes to
        // TutorialSkipOnClick.
        var skip = Btn("Skip", canvas, null, CommonStrings.Skip);
        skip.gameObject.SetActive(false);
        // The pause and loss menus start inactive. Each has Restart and MainMenu buttons, which
        // are wired below to shared handlers.
        var pause = Ui("PauseMenu", canvas, false);
        var cont = Btn("Continue", pause, null, CommonStrings.PauseContinue);
        var pauseRestart = Btn("Restart", pause, null, CommonStrings.PauseRestart);
        var pauseMainMenu = Btn("MainMenu", pause, null, CommonStrings.PauseMainMenu);
        var loose = Ui("LooseGameMenu", canvas, false);
        var lossRestart = Btn("Restart", loose, null, CommonStrings.PauseRestart);
        var lossMainMenu = Btn("MainMenu", loose, null, CommonStrings.PauseMainMenu);

        // All fields are set right after AddComponent, and Unity calls Start later, so
        // LevelBuilder.Start finds them filled.
        var lb = new GameObject("LevelBuilder").AddComponent<LevelBuilder>();
        lb.BoardMove = Clip("BoardMove");
        lb.TutorialUI = tutorial;
        lb.TutorialUISkipButton = skip.gameObject;
        lb.TutorialUIHeader = header;
        lb.PauseMenu = pause;
        lb.LooseGameMenu = loose;
        lb.StackImage = stack;
        skip.onClick.AddListener(lb.TutorialSkipOnClick);
        cont.onClick.AddListener(lb.ContinueOnPress);
        // Both Restart buttons call RestartOnPress, and both MainMenu buttons call
        // SaveAndExitOnPress.
        foreach (var b in new[] { pauseRestart, lossRestart }) b.onClick.AddListener(lb.RestartOnPress);
        foreach (var b in new[] { pauseMainMenu, lossMainMenu }) b.onClick.AddListener(lb.SaveAndExitOnPress);
    }

    // Names of the images the tutorial scripts of GameLevelsData show (fmtMonsterImage).
    static readonly string[] TutorialImages =
    {
        "Finger", "Player", "BonusCoin", "Mushroom", "Apple", "Pepper", "Soda", "XSmall", "XSmall2", "SmallGreen",
        "SmallGreen2", "SmallGreenFull", "StandartViolet", "BonusAnyColor", "BonusWall", "ExplosiveDark"
    };

    /// <summary>
    /// Hidden tutorial panel: a background, a text panel with an OK button, and an Adittional
    /// holder with one inactive Image per TutorialImages name. ScreenText finds the holder by the
    /// path TutorialUI/Adittional.
    /// </summary>
    static GameObject TutorialUI(GameObject canvas)
    {
        var ui = Ui("TutorialUI", canvas, false);
        Ui("BG", ui).AddComponent<Image>();
        var panel = Ui("TextPanel", ui);
        Label("Text", panel, "");
        Btn("OK", panel, null);
        var images = Ui("Adittional", ui);
        // Every image starts inactive, so ScreenText lists only the ones later switched on,
        // because GetComponentsInChildren skips inactive objects by default.
        foreach (var n in TutorialImages) Ui(n, images, false).AddComponent<Image>();
        return ui;
    }

    /// <summary>
    /// Player tagged Player1 at (-0.04, PlayerY). It gets a body sprite, tongue and tongue end
    /// raised by 0.05, a disabled 0.1 box with TonguePhysicHelperMB on the tongue end, star and
    /// particle children, a 0.12 by 0.2 body box, then PlayerMB wired to these parts, and an
    /// Animator.
    /// </summary>
    static void Player()
    {
        var p = new GameObject("Player") { tag = "Player1" };
        p.transform.position = new Vector3(-0.04f, PlayerY, 0);
        var body = Child("GameObject", p).AddComponent<SpriteRenderer>();
        var tongue = Child("Tongue", p);
        tongue.transform.localPosition = new Vector3(0, 0.05f, 0);
        var tongueEnd = Child("TongueEnd", p);
        tongueEnd.transform.localPosition = new Vector3(0, 0.05f, 0);
        var tongueCollider = tongueEnd.AddComponent<BoxCollider2D>();
        tongueCollider.size = new Vector2(0.1f, 0.1f);
        // Starts disabled, so the tongue end collides only after some code enables this collider.
        tongueCollider.enabled = false;
        tongueEnd.AddComponent<TonguePhysicHelperMB>();
        Child("EatStars", p);
        Child("DeadParticles", p).AddComponent<ParticleSystem>();
        var collider = p.AddComponent<BoxCollider2D>();
        collider.size = new Vector2(0.12f, 0.2f);
        p.AddComponent<AudioSource>();

        var mb = p.AddComponent<PlayerMB>();
        mb.Tongue = tongue.transform;
        mb.TongueEnd = tongueEnd.transform;
        mb.TongueSR = tongue.AddComponent<SpriteRenderer>();
        mb.TongueEndSR = tongueEnd.AddComponent<SpriteRenderer>();
        mb.PlayerGOSR = body;
        mb.TongueBoxCollider2D = tongueCollider;
        // Both tongue objects are deactivated only after every component is added and assigned; a
        // hidden object keeps its components and PlayerMB keeps its references.
        tongue.SetActive(false);
        tongueEnd.SetActive(false);
        PlayerAnimator(p.AddComponent<Animator>());
    }

    // The player's animator controller: the states PlayerMB plays, the behaviours their names and code say,
    // the grab speed multiplier and the clips' animation events.
    static void PlayerAnimator(Animator a)
    {
        // Kept in idle because GrabBonusOnFly falls back to it on MissingBonus and it becomes the
        // default state; its ResetAfterMoveBH sets left, right and missing.
        var idle = a.AddState("InitState", 1f, true, StateBehaviour<PlayerIdleBehavior>(), ResetAfterMove(left: true, right: true, missing: true));
        // Both Pusha states take their speed from the GrabSpeedMulti animator parameter.
        a.AddState("PushaBecomeFull", 0.4f, false, StateBehaviour<EatBehaviorBecomeFull>()).speedParameter = "GrabSpeedMulti";
        // Created by type name through ScriptableObject.CreateInstance(string) and cast to
        // StateMachineBehaviour.
        a.AddState("PushaBecomeEmpty", 0.4f, false, (StateMachineBehaviour)ScriptableObject.CreateInstance("EatBehaviorBecomeEmpty"))
            .speedParameter = "GrabSpeedMulti";
        // Its events fire in this order: BeginEat, EndEat, then OnGrabBonusEnd at 0.99, just
        // before the clip ends. EatBonus below adds the same three events.
        var eatAfterGrab = a.AddState("EatBonusAfterGrubOnFly", 0.4f, false, StateBehaviour<EatBehavior>(), ResetAfterMove(eating: true))
            .AddEvent(0f, "BeginEat").AddEvent(0.9f, "EndEat").AddEvent(0.99f, "OnGrabBonusEnd");
        // A grab either returns to idle through the MissingBonus transition or, through next, goes
        // on to eatAfterGrab.
        var grab = a.AddState("GrabBonusOnFly", 1f, false, StateBehaviour<BonusGabOnFlyBehaviour>()).AddTransition("MissingBonus", idle);
        grab.next = eatAfterGrab;
        a.AddState("EatBonus", 0.3f, false, StateBehaviour<EatBehavior>(), ResetAfterMove(eating: true))
            .AddEvent(0f, "BeginEat").AddEvent(0.9f, "EndEat").AddEvent(0.99f, "OnGrabBonusEnd");
        a.AddState("Player01EndGameWin", 1f, true);
        a.defaultState = idle;
    }

    static T StateBehaviour<T>() where T : StateMachineBehaviour => ScriptableObject.CreateInstance<T>();

    /// <summary>
    /// Flags left unset stay false; for example, ResetAfterMove(eating: true) sets only IsEating.
    /// </summary>
    static ResetAfterMoveBH ResetAfterMove(bool left = false, bool right = false, bool eating = false, bool missing = false)
    {
        var r = StateBehaviour<ResetAfterMoveBH>();
        r.IsLeft = left;
        r.IsRight = right;
        r.IsEating = eating;
        r.IsMissing = missing;
        return r;
    }

    /// <summary>
    /// Fills a new GlobalSettings with sprite sets for every FieldItems value except ActionBonus,
    /// sprite sets for Apple, Pepper and Soda, and named prefabs for effects, the two message kinds
    /// and the droppable objects.
    /// </summary>
    static void Settings()
    {
        var gs = new GameObject("GlobalSettings").AddComponent<GlobalSettings>();
        // The full and eating-full frames depend on the range SmallRed to StandartPurpure, so this
        // test relies on the enum's declared order.
        foreach (FieldItems t in Enum.GetValues(typeof(FieldItems)))
            if (t != FieldItems.ActionBonus)
                gs.MonsterStorage.Add(new MonsterStorageItem
                {
                    MonsterType = t, IconForStack = BlankSprite(t + "Icon"),
                    Sprites = States(t.ToString(), t >= FieldItems.SmallRed && t <= FieldItems.StandartPurpure)
                });
        foreach (var b in new[] { BonusType.Apple, BonusType.Pepper, BonusType.Soda })
            gs.BonusStorage.Add(new BonusStorageItem { MonsterType = b, Sprites = States(b.ToString(), false) });
        // Each name is the lookup key in NamedStorage. ScreenText finds the message clones as
        // MessageFS(Clone) and MessageFSRed(Clone).
        foreach (var n in new[] { "DeadEffect", "ItemExplosiveDark", "WallFallEffect", "PepperExplosionEffect", "IllEffect",
                     "ACBonusApple", "ACBonusPepper", "ACBonusSoda" })
            Named(gs, n, Effect(n));
        Named(gs, "MessageFS", Message("MessageFS"));
        Named(gs, "MessageFSRed", Message("MessageFSRed"));
        foreach (var n in new[] { "Jewel", "BonusCoin", "Apple", "Pepper", "Soda", "Mushroom" }) Named(gs, n, Drop(n));
    }

    /// <summary>
    /// Each object is passed through EngineLoop.Prefab and stored under its name.
    /// </summary>
    static void Named(GlobalSettings gs, string name, GameObject prefab) =>
        gs.NamedStorage.Add(new NamedStorageItem { ItemName = name, Prefab = EngineLoop.Prefab(prefab) });

    // Two frames for each visual state of FieldItemMB; Idle first (the stack icon of a bonus is Sprites[0].Sprites[0]).
    static List<SpriteStateItem> States(string name, bool canBeFull)
    {
        var list = new List<SpriteStateItem>();
        foreach (FieldItemMB.ItemVisualState s in Enum.GetValues(typeof(FieldItemMB.ItemVisualState)))
        {
            // Unknown is always skipped. IdleFull and EatingFull are skipped unless canBeFull is
            // true, so a bonus gets all other states.
            if (s == FieldItemMB.ItemVisualState.Unknown || !canBeFull && s is FieldItemMB.ItemVisualState.IdleFull or FieldItemMB.ItemVisualState.EatingFull)
                continue;
            // Two blank frames 0.1 apart per state, named name + state + index, for example
            // SodaIdle0 and SodaIdle1. Idle, IdleFull and MoveLine loop, and every other state
            // plays once.
            list.Add(new SpriteStateItem
            {
                State = s, FrameDelay = 0.1f, Sprites = new[] { BlankSprite(name + s + "0"), BlankSprite(name + s + "1") },
                PlayOnce = s is not (FieldItemMB.ItemVisualState.Idle or FieldItemMB.ItemVisualState.IdleFull or FieldItemMB.ItemVisualState.MoveLine)
            });
        }
        return list;
    }

    /// <summary>
    /// An effect prefab holds only a SpriteRenderer with no sprite.
    /// </summary>
    static GameObject Effect(string name)
    {
        var go = new GameObject(name);
        go.AddComponent<SpriteRenderer>();
        return go;
    }

    // A message over the field: its clip ends with the OnMessageDisplayed event.
    static GameObject Message(string name)
    {
        // Carries MessageFS, whose ShowMessage writes into this Text child and destroys the object
        // after ShowTime, 2 by default.
        var go = Ui(name, null);
        go.AddComponent<MessageFS>();
        var text = Label("Text", go, "");
        go.AddComponent<MessageOnField>().txt = text;
        go.AddComponent<Animator>().AddState("MessageShow", 2f).AddEvent(0.99f, "OnMessageDisplayed");
        return go;
    }

    // What a popped creature drops (LevelScore names the prefab): falls, the player catches it.
    static GameObject Drop(string name)
    {
        // A drop carries a sprite named after it, a 0.08 square collider and DroppedScoreItemMB;
        // ScreenText reads its Kind, Row and position.
        var go = new GameObject(name);
        go.AddComponent<SpriteRenderer>().sprite = BlankSprite(name);
        // Gravity scale 0, so Rigidbody2D gravity does not move the drop.
        go.AddComponent<Rigidbody2D>().gravityScale = 0;
        var box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(0.08f, 0.08f);
        go.AddComponent<DroppedScoreItemMB>();
        return go;
    }

    // What every scene holds: the sound manager (kept across scenes) and the fonts the Localizators use.
    static void Common()
    {
        if (soundManager == null)
        {
            var go = new GameObject("SoundManager");
            soundManager = go.AddComponent<SoundManager>();
            soundManager.BackgroundAudioSource = Child("Music", go).AddComponent<AudioSource>();
            soundManager.EffectsAudioSource = Child("Sound", go).AddComponent<AudioSource>();
            // One clip per Sounds value, each named after that value.
            soundManager.EffectsList = Enum.GetValues(typeof(Sounds)).Cast<Sounds>()
                .Select(s => new SoundItem { SoundType = s, Audio = new List<AudioClip> { Clip(s.ToString()) } }).ToList();
            // Music ids 1 to 10. Each clip is named after the file name, without extension, that
            // SoundManager.ConvertFromID returns for the id.
            soundManager.MusicList = Enumerable.Range(1, 10).Select(id => new MusicItem
            {
                MuisicId = id, Audio = new List<AudioClip> { Clip(Path.GetFileNameWithoutExtension(SoundManager.ConvertFromID(id))) }
            }).ToList();
        }
        // Unlike the sound manager, FontCollections is created on every build, so each scene gets
        // its own.
        var fonts = new GameObject("FontCollections").AddComponent<FontCollections>();
        fonts.Fonts = Fonts("Main");
        fonts.Fonts2 = Fonts("Second");
    }

    /// <summary>
    /// An English and a Russian entry per set. For example, Fonts("Main") makes fonts named MainEn
    /// and MainRu.
    /// </summary>
    static List<FontCollectionItem> Fonts(string set) => new List<FontCollectionItem>
    {
        new FontCollectionItem { Lang = Supportedlanguages.En, Font = new Font { name = set + "En" }, FontMaterial = new Material() },
        new FontCollectionItem { Lang = Supportedlanguages.Ru, Font = new Font { name = set + "Ru" }, FontMaterial = new Material() }
    };

    /// <summary>
    /// Blank assets carry only a name, which ScreenText compares, for example StarFill for a filled
    /// star.
    /// </summary>
    static Sprite BlankSprite(string name) => new Sprite { name = name };
    static AudioClip Clip(string name) => new AudioClip { name = name };

    static GameObject Child(string name, GameObject parent)
    {
        var go = new GameObject(name);
        // SetParent with false keeps the local values, so a new child starts at its parent's
        // origin until a localPosition is set.
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// Adds a RectTransform and sets a parent only when parent is non-null; scene roots and prefab
    /// rows pass null.
    /// </summary>
    static GameObject Ui(string name, GameObject parent, bool active = true)
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        if (parent != null) go.transform.SetParent(parent.transform, false);
        // Active state is set last; an inactive object cannot be found by GameObject.Find.
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Adds a Localizator only for a real key. Unknow keeps the fixed text, as with the main menu
    /// title.
    /// </summary>
    static Text Label(string name, GameObject parent, string text, CommonStrings str = CommonStrings.Unknow)
    {
        var t = Ui(name, parent).AddComponent<Text>();
        t.text = text;
        if (str != CommonStrings.Unknow)
        {
            var l = t.gameObject.AddComponent<Localizator>();
            l.TextView = t;
            l.Strings = str;
        }
        return t;
    }

    /// <summary>
    /// The caption is a child Label named Text that starts as the upper-cased name, for example
    /// NEXT for Next, and is localized when str is given. ScreenText prints each button as [name:
    /// caption].
    /// </summary>
    static Button Btn(string name, GameObject parent, UnityAction onClick, CommonStrings str = CommonStrings.Unknow)
    {
        var b = Ui(name, parent).AddComponent<Button>();
        if (onClick != null) b.onClick.AddListener(onClick);
        Label("Text", b.gameObject, name.ToUpperInvariant(), str);
        return b;
    }
}
