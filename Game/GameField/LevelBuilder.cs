/*
 * Runs one level of a grid-based item game as a Unity component: Start takes the current level
 * from GlobalSettings, builds the play field, seeds the first item lines, subscribes to player
 * events and starts an intro animation. Update then advances timers every frame, while most field
 * logic runs on a tick of about 0.1 s, in this order: the tutorial script, explosion resolution,
 * pushing a new item line into the grid, and end-of-level checks. The grid is
 * currentLevel.GameGrid, indexed [line, row] with rows 0 to 6; new items enter at row 6 and every
 * push shifts a line one row toward row 0. End checks set beginEndGame and gameEndReason.
 * ProcessEndGame then acts once, either starting a win or lose coroutine or handing the level back
 * to LevelManager. The pause menu, the tutorial UI and the held "stack" item are all driven from
 * here through shared flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GameCore;
using GameCore.Entities;
using GameCore.Enums;
using GameField.Entities;
using GameField.Enums;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

namespace GameField
{
    public class LevelBuilder : MonoBehaviour
    {
        /// <summary>
        /// Accumulator for the logic tick in Update. It starts at 1 so the very first Update
        /// already runs a tick.
        /// </summary>
        private float dt = 1;
        /// <summary>
        /// Time since the last ItemsMoveTest pass. It starts at 1 so the first tick runs that pass
        /// at once; after that it runs every 0.4 s or more.
        /// </summary>
        private float dtRedraw = 1;
        /// <summary>
        /// Time since the last real explosion. CheckMoveLine waits until this exceeds 0.7 s, and
        /// the starting value of 2 means the first push is not held back.
        /// </summary>
        private float dtLastExplosion = 2;
        /// <summary>
        /// Replaced in Start: 2.5 s for Puzzle mode and 0.5 s otherwise, giving puzzle chains
        /// longer to settle before the level is judged.
        /// </summary>
        private float endGameCheckTimeout = 2.5f;
        /// <summary>
        /// Time since the last CommonExplossion call; it is compared against 0.1 s inside the tick.
        /// </summary>
        private float dtExplosion = 1;

        /// <summary>
        /// Fully transparent color used to hide the stack image when there is no sprite to show.
        /// </summary>
        private static readonly Color transparent = new Color(0, 0, 0, 0);

        public AudioClip BoardMove;

        /// <summary>
        /// Wall-clock time taken when the component instance is created; elapsed whole seconds from
        /// it are sent with the server reports.
        /// </summary>
        private DateTime dtStart = DateTime.Now;

        public GameObject TutorialUI;
        public GameObject TutorialUISkipButton;
        public GameObject TutorialUIHeader;
        private GameObject LevelRoot;

        private GameObject PlayField;
        public GameObject PauseMenu;
        public GameObject LooseGameMenu;

        private AudioSource audioSource;

        /// <summary>
        /// Unpaused play time, compared with the level's TimeOut in CheckLevelEndConditions.
        /// </summary>
        private float dtSinceLevelStart;

        /// <summary>
        /// Time since the last line push; CheckMoveLine needs more than 0.3 s. Explosions subtract
        /// 0.2, delayed explosions reset it to 0, and the soda bonus sets it to -6, so each of
        /// these postpones the next push.
        /// </summary>
        private float dtmoveLine;
        /// <summary>
        /// Time since the last end-game check. Player ungrabs reset it, so the check waits a full
        /// endGameCheckTimeout after every move.
        /// </summary>
        private float dtEndGameCheck;
        /// <summary>
        /// Time spent on the current tutorial step, compared with that step's WaitAfter.
        /// </summary>
        private float dtTutorial;
        /// <summary>
        /// Frame delta cached once per Update, so every timer advances by the same amount.
        /// </summary>
        private float delta;
        /// <summary>
        /// Moves left in move-limited levels; null means there is no move limit.
        /// </summary>
        private int? totalMoves;

        [UsedImplicitly]
        private void Start()
        {
            // Caps rendering at 30 fps. Field logic still runs on its own 0.1 s tick, so it does
            // not depend on this value.
            Application.targetFrameRate = 30;
            // Creates PlayField before anything that parents objects to it, such as PrepareGrid
            // and item creation.
            InitPlayFieldGO();
            currentLevel = GlobalSettings.LevelManager.CurrentLevel;
            itemGenerationEnabled = currentLevel.Settings.ItemGenerationEnabled;
            currentLevel.Score.Init();

            audioSource = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<AudioSource>();
            // Created before InitialLineGeneration, which resets the line timers through this
            // controller.
            lineTimersController = new LineTimersController(currentLevel.GameLines,
                currentLevel.Settings.DelayBeforeGenerateNewItems);
            currentLevel.LineTimersController = lineTimersController;
            // Requires a scene object named "SodaEffect" that has a SodaTest component.
            currentLevel.EnableFieldEffectSodaMB = GameObject.Find("SodaEffect").GetComponent<SodaTest>();

            // Outside Puzzle mode, end conditions are checked four to five times more often.
            endGameCheckTimeout = currentLevel.Settings.GameMode == GameMode.Puzzle ? 2.5f : 0.5f;

            // Writes the starting item types into GameGridProto before PrepareGrid receives the
            // level. This order matters: PrepareGrid must be handed the already-seeded prototype.
            InitialLineGeneration();

            FieldLogicUtils.PrepareGrid(currentLevel, PlayField.transform);

            if (currentLevel.IsTutorial)
            {
                PlayerAction.TutorialUI = TutorialUI;
                // MoveNext is called once here, so Current already holds the first tutorial action
                // when Update first reads it.
                tutorialEnumerator = currentLevel.Settings.TutorialScript.GetEnumerator();
                tutorialEnumerator.MoveNext();

                if (currentLevel.Settings.TutorialCanBeSkipped)
                {
                    TutorialUISkipButton.SetActive(true);
                }

                if (currentLevel.Settings.ShowTutorialHeader)
                {
                    TutorialUIHeader.SetActive(true);
                }

                // The header text is set even when the header stays hidden, so it is correct if
                // the header is shown later.
                TutorialUIHeader.GetComponentInChildren<Text>().text = currentLevel.Settings.Name;
            }

            // Set only after the initial seeding; during that pass the flag is still false, which
            // the doNotCreateItems path tolerates. GenerateNewItemsPerLine can only clear it,
            // never set it again.
            canGenerateNewItems = true;

            //Stack item
            currentLevel.StackItem = null;

            // Copy of the move limit that OnPlayerGrab counts down; the settings value itself is
            // never changed.
            totalMoves = currentLevel.Settings.MaxMovesCount;

            // With dtmoveLine at -6, CheckMoveLine's > 0.3 gate keeps the next line push back for
            // roughly 6.3 s.
            currentLevel.UseSodaBonus = () => { dtmoveLine = -6; };

            // Both handlers are removed in OnDestroy, so a destroyed builder is not called by the
            // persistent player object.
            GlobalSettings.Player.Grab += OnPlayerGrab;
            GlobalSettings.Player.GrabBonus += OnUserGrabBonus;
            // A plain assignment, so it replaces any earlier row-change handler instead of adding
            // to it.
            GlobalSettings.OnPlayer1RowChanged = SyncStackItemPositionWithPlayerPosition;
            GlobalSettings.LevelManager.RestartDone();

            // A missing BackgroundId becomes 0, which selects music track 1; a BackgroundId of 2
            // selects track 3.
            SoundManager.PlayBGMusic(currentLevel.Settings.BackgroundId.GetValueOrDefault() + 1);

            ShowLevelNumberMessage();

            // Unless the level skips ads, the banner is shown, or requested if no banner unit
            // exists yet. When ads are skipped, an existing banner is hidden and told not to
            // appear after loading.
            if (!currentLevel.Settings.SkipAd)
            {
                if (AdsProvider.AdUnitBanner != null)
                {
                    AdsProvider.ShowAfterLoadingBanner = true;
                    AdsProvider.AdUnitBanner.Show();
                }
                else
                {
                    AdsProvider.RequestNewBannerAddUnit(true);
                }
            }
            else if (AdsProvider.AdUnitBanner != null)
            {
                AdsProvider.ShowAfterLoadingBanner = false;
                AdsProvider.AdUnitBanner.Hide();
            }

            Handheld.StopActivityIndicator();

            // Ensures the pause menu is hidden, clears the global pause flag and resumes any
            // registered bonus items.
            SetPause(false);
            // The coroutine sets beginStartGame before its first yield, so Update does nothing
            // until the intro slide ends.
            StartCoroutine(BeginAnimationLevelStart());
        }

        /// <summary>
        /// Seeds InitialLines rows of item types into GameGridProto only; no objects are created.
        /// Loop index i maps to row 6 - i. With InitialLines = 3, generated row 0 goes to row 4,
        /// row 1 to row 5 and row 2 to row 6, so the first generated row lies deepest. When
        /// generation is off, initialLineGenerationDone stays false, and CheckMoveLine will not
        /// push lines.
        /// </summary>
        private void InitialLineGeneration()
        {
            if (itemGenerationEnabled)
            {
                // Timers are reset first, so the first timed push is measured from level start.
                lineTimersController.ResetLineTimers();
                List<List<FieldItems>> initialLineItemTypes = currentLevel.Settings.LineGenerationController.GenerateInitialLines(
                    currentLevel.GameLines, 1, currentLevel.Settings.InitialLines);
                for (int i = currentLevel.Settings.InitialLines - 1; i >= 0; i--)
                {
                    for (int j = 0; j < currentLevel.GameLines; j++)
                    {
                        GenerateNewItemsPerLine(j, false,
                            (byte) (7 - (1 + i)),
                            doNotCreateItems: true, ovverideItemType: initialLineItemTypes[currentLevel.Settings.InitialLines - 1 - i][j]);
                    }
                }

                // CheckMoveLine requires this flag, so line pushing cannot start before the
                // seeding has finished.
                initialLineGenerationDone = true;
            }
        }

        /// <summary>
        /// Asks the level's generation controller for one new line of types, one entry per game
        /// line. CheckMoveLine passes entry i to line i.
        /// </summary>
        private List<FieldItems> GenerateNewSimple()
        {
            return currentLevel.Settings.LineGenerationController.GenerateLine(currentLevel.GameLines, 1, true);
        }

        private List<FieldItems> GenerateNewSimple1()
        {
            List<FieldItems> ret = new List<FieldItems>(currentLevel.GameLines);

            IEnumerable<KeyValuePair<FieldItems, byte>> qryLnq1 =
                currentLevel.Settings.AllowedItems.OrderBy(ai => ai.Value).
                    Select(ai => new KeyValuePair<FieldItems, byte>(ai.Key, currentLevel.Settings.AllowedItems[ai.Key]));

            var kvp = qryLnq1.ToDictionary(k => k.Key, v => v.Value, new FieldItemsEnumComparer());

            bool anyLineGenerated = false;

            for (int i = 0; i < currentLevel.GameLines; i++)
            {
                double ro = UnityEngine.Random.Range(1, 101);
                Int16 num = 0;
                foreach (KeyValuePair<FieldItems, byte> item in kvp)
                {
                    num += item.Value;
                    if (ro <= num)
                    {
                        ret.Add(item.Key);
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Unity calls this when the builder is destroyed, including on restart or exit. It removes
        /// the player subscriptions and hides the banner so it does not stay on screen outside the
        /// level.
        /// </summary>
        [UsedImplicitly]
        private void OnDestroy()
        {
            GlobalSettings.Player.Grab -= OnPlayerGrab;
            GlobalSettings.Player.GrabBonus -= OnUserGrabBonus;

            if (AdsProvider.AdUnitBanner != null)
            {
                AdsProvider.ShowAfterLoadingBanner = false;
                AdsProvider.AdUnitBanner.Hide();
            }
        }

        [UsedImplicitly]
        private void Update()
        {
            // During the intro slide nothing runs, not even the timers, so level time starts after
            // the animation.
            if (beginStartGame)
                return;

            // AdditionalGUIHandler is one-shot: it runs once and is cleared. It is held back while
            // the exit confirmation is open.
            if (!exitConfirmationUI && currentLevel != null && currentLevel.AdditionalGUIHandler != null)
            {
                currentLevel.AdditionalGUIHandler();
                currentLevel.AdditionalGUIHandler = null;
            }

            // While the Escape pause is open, Update returns before any timer advances, so play
            // time and line timers freeze.
            if (exitConfirmationUI)
                return;

            // Once the end has begun, ProcessEndGame is called every frame but acts only the first
            // time, and Escape is ignored. Timers and ticks keep running so explosions can finish.
            if (beginEndGame)
            {
                ProcessEndGame();
            }
            else if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Backspace))
            {
                exitConfirmationUI = true;

                if (currentLevel != null)
                {
                    // The current input state is saved so ContinueOnPress, SaveAndExitOnPress or
                    // RestartOnPress can restore it.
                    oldUserInteractionEnabled = GlobalSettings.Input.UserInteractionEnabled;
                    GlobalSettings.Input.UserInteractionEnabled = false;
                }

                SetPause(true);

                if (tutorialEnumerator != null)
                {
                    // Records whether the skip button was visible, so ContinueOnPress shows it
                    // again only in that case.
                    tutorialSkipButtonWasActive = TutorialUISkipButton.activeSelf;
                    TutorialUI.SetActive(false);
                    TutorialUIHeader.SetActive(false);
                    if (tutorialSkipButtonWasActive && currentLevel.Settings.TutorialCanBeSkipped)
                    {
                        TutorialUISkipButton.SetActive(false);
                    }
                }
            }

            delta = Time.deltaTime;

            // Tutorial script: the current action's InitiateAction runs on every frame while that
            // step is current, not only once. A step finishes when it reports Done and WaitAfter
            // seconds have passed on it. Usually only one step advances per frame; a finished step
            // with DoNotSkipFrame lets the loop go straight into the next step in the same frame.
            if (tutorialEnumerator != null)
            {
                dtTutorial += delta;
                if (!tutorialSkippButtonPressed)
                {
                    while (true)
                    {
                        var ta = tutorialEnumerator.Current;
                        if (ta != null && currentLevel != null)
                        {
                            ta.InitiateAction();
                            if (ta.WaitAfter <= dtTutorial && ta.Done)
                            {
                                currentLevel.AdditionalGUIHandler = null;
                                dtTutorial = 0;
                                // This kind of step leaves tutorial mode but keeps the level
                                // running, with item generation restored from the settings.
                                if (ta.NeedExitFromTutorialMode)
                                {
                                    tutorialEnumerator = null;
                                    itemGenerationEnabled = currentLevel.Settings.ItemGenerationEnabled;
                                    TutorialUISkipButton.SetActive(false);
                                    TutorialUIHeader.SetActive(false);
                                }
                                else
                                {
                                    bool doNotSkipFrame = ta.DoNotSkipFrame;
                                    // Running out of scripted steps counts as winning the level.
                                    if (tutorialEnumerator.MoveNext() == false)
                                    {
                                        tutorialEnumerator = null;
                                        beginEndGame = true;
                                        gameEndReason = GameEndReason.UserWinGame;
                                    }
                                    else if (doNotSkipFrame)
                                        continue;
                                }
                            }
                        }
                        break;
                    }
                }
                else
                {
                    if (currentLevel.Settings.TutorialCanBeSkipped)
                    {
                        dtTutorial = 0;
                        tutorialEnumerator = null;
                        beginEndGame = true;
                        gameEndReason = GameEndReason.UserWinGame;
                    }
                    else
                    {
                        currentLevel.Settings.DisableTutorialMode();
                        dtTutorial = 0;
                        tutorialEnumerator = null;
                        TutorialUI.SetActive(false);
                        TutorialUISkipButton.SetActive(false);
                        TutorialUIHeader.SetActive(false);
                        itemGenerationEnabled = currentLevel.Settings.ItemGenerationEnabled;
                    }
                }
            }

            // Stats.Time gathers only time that is not paused, because of the early returns above.
            if (currentLevel != null)
            {
                currentLevel.Stats.Time += delta;
            }

            dtSinceLevelStart += delta;

            dt += delta;
            dtRedraw += delta;
            dtmoveLine += delta;
            dtLastExplosion += delta;
            // Line timers advance on every frame with the exact delta, not on the coarse tick.
            lineTimersController.TimersOneTick(delta);
            dtExplosion += delta;
            dtEndGameCheck += delta;
            // Logic tick. At 30 fps, delta is about 0.033, so dt first exceeds 0.1 on the fourth
            // frame (about 0.133) and the tick runs about every fourth frame. The remainder over
            // 0.1 is dropped when dt is zeroed.
            if (dt > 0.1f)
            {
                dt = 0;
                if (currentLevel != null)
                {
                    // dtExplosion grows by the same deltas as dt and is zeroed on the same tick,
                    // so this holds on practically every tick.
                    if (dtExplosion >= 0.1f)
                    {
                        dtExplosion = 0;
                        CommonExplossion();
                    }

                    if (dtRedraw > 0.4f)
                    {
                        dtRedraw = 0;
                        FieldLogicUtils.ItemsMoveTest(currentLevel);
                    }

                    // Line pushing is checked before the end conditions, so a push in this tick
                    // can affect the checks that follow.
                    CheckMoveLine();

                    CheckLevelEndConditions();
                }
            }
        }

        /// <summary>
        /// Pushes a new item into every line at once. The timing gates are: more than 0.3 s since
        /// the last push, more than 0.7 s since the last explosion, no busy eat animation, and no
        /// end game. A push also needs either every line's timer to be due or a quick-generation
        /// allowance. It is skipped entirely if any item in rows 1 to 6 of any line is still
        /// processing; row 0 is not checked.
        /// </summary>
        private void CheckMoveLine()
        {
            if (itemGenerationEnabled && initialLineGenerationDone && canGenerateNewItems && !EatBehaviorParams.IsItemBusy 
                && dtmoveLine > 0.3f && dtLastExplosion > 0.7f && !beginEndGame)
            {
                bool anyLineGenerated = false;
                // Read before the push because the allowance is used up only when at least one
                // line actually received an item.
                bool quick = FieldLogicUtils.CanGenerateNewItemsQuick(currentLevel);
                if (FieldLogicUtils.CanGenerateNewItems(currentLevel))
                {
                    if (GenerationAllowedOnAllLines() || quick)
                    {
                        bool someAreStillProcessing = false;

                        for (int i = 0; i < currentLevel.GameLines; i++)
                        {
                            for (int j = 1; j < 7; j++)
                            {
                                if (currentLevel.GameGrid[i, j] != null)
                                {
                                    FieldItem field = currentLevel.GameGrid[i, j];

                                    if (field.IsItemStillProcessing())
                                    {
                                        someAreStillProcessing = true;
                                        // This break leaves only the row loop; the outer loop
                                        // keeps scanning, but the flag is already set, so the push
                                        // is skipped anyway.
                                        break;
                                    }
                                }
                            }
                        }

                        if (someAreStillProcessing == false)
                        {
                            List<FieldItems> newLineItemTypes = null;

                            for (int i = 0; i < currentLevel.GameLines; i++)
                            {
                                if (newLineItemTypes == null)
                                {
                                    // One type list is generated lazily and shared by all lines of
                                    // this push.
                                    newLineItemTypes = GenerateNewSimple();
                                }

                                // A line that refuses the push, for example because it is full or
                                // still busy, keeps its timer. Only lines that accepted an item
                                // have their timer reset.
                                if (GenerateNewItemsPerLine(i, false, null, false, newLineItemTypes[i]))
                                {
                                    anyLineGenerated = true;
                                    lineTimersController.ResetLineTimer(i);
                                }
                            }

                            if (anyLineGenerated)
                            {
                                IllItemsController.GenerateIllItem();
                                // After a push the per-line timers are synced and dtmoveLine is
                                // zeroed, so the 0.3 s gate starts again.
                                lineTimersController.SyncLineTimers();
                                dtmoveLine = 0;
                                SoundManager.PlaySound(Sounds.MoveLine);

                                if (quick)
                                {
                                    FieldLogicUtils.BurnQuickGenerationTicket(currentLevel);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only when every line's timer is due; with zero lines it is vacuously true.
        /// </summary>
        private bool GenerationAllowedOnAllLines()
        {
            for (int i = 0; i < currentLevel.GameLines; i++)
            {
                if (lineTimersController.IsTimeForLine(i) == false)
                {
                    return false;
                }
            }
            return true;
        }

        #region ButtonHandlers

        /// <summary>
        /// Undoes the Escape pause: it restores the saved input state, hides the pause menu,
        /// resumes bonus items and brings the tutorial UI back. The skip button returns only if it
        /// was visible before the pause.
        /// </summary>
        [UsedImplicitly]
        public void ContinueOnPress()
        {
            if (currentLevel != null)
                GlobalSettings.Input.UserInteractionEnabled = oldUserInteractionEnabled;

            exitConfirmationUI = false;
            SetPause(false);

            if (tutorialEnumerator != null)
            {
                TutorialUI.SetActive(true);
                if (tutorialSkipButtonWasActive && currentLevel.Settings.TutorialCanBeSkipped)
                {
                    TutorialUISkipButton.SetActive(true);
                }

                if (currentLevel.Settings.ShowTutorialHeader)
                {
                    TutorialUIHeader.SetActive(true);
                }
            }
        }

        [UsedImplicitly]
        public void SaveAndExitOnPress()
        {
            // Reports the whole seconds since the component was created before leaving to the main
            // menu.
            ServerLogic.InformServer(ServerLogMethod.Go2MM, ((int)(DateTime.Now - dtStart).TotalSeconds).ToString());

            // Ends through LevelManager directly rather than through beginEndGame, so
            // ProcessEndGame and its animations do not run.
            GlobalSettings.LevelManager.EndGame(GameEndReason.UserExitSave);

            exitConfirmationUI = false;

            if (currentLevel != null)
                GlobalSettings.Input.UserInteractionEnabled = oldUserInteractionEnabled;

            SoundManager.StopBGMusic();
        }

        [UsedImplicitly]
        public void RestartOnPress()
        {
            // LevelManager handles the restart; a new Start later calls RestartDone.
            GlobalSettings.LevelManager.Restart();

            exitConfirmationUI = false;

            if (currentLevel != null)
                GlobalSettings.Input.UserInteractionEnabled = oldUserInteractionEnabled;
        }

        /// <summary>
        /// Only raises a flag and hides the tutorial UI; the skip itself is handled in the next
        /// Update.
        /// </summary>
        [UsedImplicitly]
        public void TutorialSkipOnClick()
        {
            tutorialSkippButtonPressed = true;
            TutorialUI.SetActive(false);
            TutorialUISkipButton.SetActive(false);
            TutorialUIHeader.SetActive(false);
        }

        #endregion

        #region InitilizationHelperFunctions

        /// <summary>
        /// Creates the root PlayField object at the origin, tagged "Field", with a child named
        /// "Level". Start calls this before any grid objects are created.
        /// </summary>
        private void InitPlayFieldGO()
        {
            PlayField = new GameObject("PlayField");
            PlayField.tag = "Field";
            PlayField.transform.position = new Vector3(0, 0, 0);

            LevelRoot = new GameObject("Level");
            LevelRoot.transform.position = new Vector3(0, 0, 0);
            LevelRoot.transform.SetParent(PlayField.transform);
        }

        #endregion

        #region PlayerAndBonusHandling

        /// <summary>
        /// Ignores oldRow and moves the held item to the player's new row; once the end game has
        /// begun, the held item no longer follows.
        /// </summary>
        private void SyncStackItemPositionWithPlayerPosition(byte oldRow, byte newRow)
        {
            if (!beginEndGame)
                currentLevel.UpdatePositionForStackItem(newRow);
        }

        /// <summary>
        /// UnGrab: if the player still holds an item, it is moved to the player's row and its stack
        /// icon is looked up by type; a missing icon or an empty hand clears the image. Grab: the
        /// icon of the grabbed type is shown. First throws if itemType is null or no storage entry
        /// matches, so callers must pass a stored type.
        /// </summary>
        private void OnPlayerGrab(GrabDirection direction, FieldItems? itemType)
        {
            if (direction == GrabDirection.UnGrab)
            {
                FieldItem fi = currentLevel.StackItem;
                if (fi != null)
                {
                    SyncStackItemPositionWithPlayerPosition(GlobalSettings.Player1Row,
                        GlobalSettings.Player1Row);
                    FieldItems t = fi.ItemType;
                    var stackItem = GlobalSettings.MonsterStorageStatic.FirstOrDefault(c => c.MonsterType == t);
                    if (stackItem != null)
                    {
                        SetStackItemSprite(stackItem.IconForStack);
                    }
                    else
                    {
                        SetStackItemSprite(null);
                    }
                }
                else
                {
                    SetStackItemSprite(null);
                }

                // In Puzzle mode each ungrab uses one move, and at zero moves input is switched
                // off. In every mode, dtEndGameCheck is zeroed so the next end check waits a full
                // timeout after the move, letting its chain resolve first.
                if (currentLevel.Settings.GameMode == GameMode.Puzzle)
                {
                    totalMoves--;
                    if (totalMoves > 0)
                    {
                        dtEndGameCheck = 0;
                    }
                    else
                    {
                        GlobalSettings.Input.UserInteractionEnabled = false;
                        dtEndGameCheck = 0;
                    }
                }
                else
                {
                    dtEndGameCheck = 0;
                }
            }
            else
            {
                SetStackItemSprite(
                    GlobalSettings.MonsterStorageStatic.First(
                        (c => c.MonsterType == itemType && itemType != null)).IconForStack);

                // In level 1 outside the tutorial, grabbing while any line has an item in row 2
                // restarts all line timers, which holds off the next push.
                if (currentLevel.Settings.Number == 1 && !currentLevel.IsTutorial)
                {
                    for (int j = 0; j < currentLevel.GameLines; j++)
                    {
                        if (currentLevel.GameGrid[j, 2] != null)
                        {
                            lineTimersController.ResetLineTimers();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns a grabbed bonus into the held stack item. The bonus object is placed at the player
        /// with its own renderer hidden and replaces any item already held; the stack image shows
        /// the first frame of the bonus's first sprite set. Soda gets FoodLevel -1, and any other
        /// unknown bonus type throws.
        /// </summary>
        private void OnUserGrabBonus(BonusType bonusType)
        {
            FieldItem fi;
            Transform pft = PlayField.transform;

            switch (bonusType)
            {
                case BonusType.Apple:
                    fi = new ItemBonusApple(pft);
                    break;
                case BonusType.Pepper:
                    fi = new ItemBonusPepper(pft);
                    break;
                case BonusType.Soda:
                    fi = new ItemBonusSoda(pft);
                    fi.FoodLevel = -1;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("bonusType", bonusType, null);
            }

            fi.GO.transform.position = GlobalSettings.Player.transform.position;

            ZDebug.IF(currentLevel.StackItem != null, () => { });

            fi.GetSpriteRenderer.enabled = false;

            currentLevel.StackItem = fi;
            SetStackItemSprite(
                GlobalSettings.BonusStorageStatic.First(c => c.MonsterType == bonusType).Sprites[0].Sprites[0]);
        }

        #endregion

        #region EndGame

        /// <summary>
        /// Picks the intro caption. Skipping the animation resets the message. In a tutorial, the
        /// wrapper's LevelName is used, or else the localized prefix plus the number. Otherwise the
        /// settings Name is used, or the prefix plus the number, so level 5 with no name shows the
        /// prefix followed by "5".
        /// </summary>
        private void ShowLevelNumberMessage()
        {
            levelNameMessage = GlobalSettings.InstantiateNamedPrefab("MessageFS").GetComponent<MessageFS>();

            // If the prefab has no MessageFS component, nothing is shown.
            if (levelNameMessage == null)
            {
                return;
            }
            if (currentLevel.Settings.SkipLevelNameAnimation)
            {
                levelNameMessage.Reset();
            }
            else if (currentLevel.IsTutorial)
            {
                if (!string.IsNullOrEmpty(GlobalSettings.LevelManager.CurrentLevelWrapper.LevelName))
                {
                    levelNameMessage.ShowMessage(GlobalSettings.LevelManager.CurrentLevelWrapper.LevelName);
                }
                else
                {
                    levelNameMessage.ShowMessage(Localisation.GetString(CommonStrings.LevelPrefix) + currentLevel.Settings.Number);
                }
            }
            else if (!string.IsNullOrEmpty(currentLevel.Settings.Name))
            {
                levelNameMessage.ShowMessage(currentLevel.Settings.Name);
            }
            else
                levelNameMessage.ShowMessage(Localisation.GetString(CommonStrings.LevelPrefix) + currentLevel.Settings.Number);
        }

        /// <summary>
        /// Shows the red full-screen "out of moves" message; CheckLevelEndConditions calls it only
        /// when moves run out.
        /// </summary>
        private void ShowEndLevelMessage()
        {
            MessageFS outOfMovesMessage = GlobalSettings.InstantiateNamedPrefab("MessageFSRed").GetComponent<MessageFS>();

            if (outOfMovesMessage == null)
            {
                return;
            }

            outOfMovesMessage.ShowMessage(Localisation.GetString(CommonStrings.OutOfMoves));
        }

        /// <summary>
        /// Evaluated at most once per endGameCheckTimeout, and never while paused or after the end
        /// has begun. Later verdicts in the same call overwrite earlier gameEndReason values. For
        /// example, a timeout that also reaches PointsMax ends as UserWinGame, and an empty puzzle
        /// field is a win even when other checks also fired.
        /// </summary>
        private void CheckLevelEndConditions()
        {
            if(beginEndGame || GlobalSettings.IsGameOnPause)
                return;

            if (dtEndGameCheck >= endGameCheckTimeout)
                dtEndGameCheck = 0f;
            else
                return;


            bool timeOutCondition = false;
            bool totalScoreCondition = false;
            bool fieldIsEmpty = false;

            GameLevel cl = currentLevel;

            // A timeout first marks the level as a win; the check below changes the reason to
            // TimeOut only when the score target was not met.
            if (cl.TimeOut != null)
            {
                if (dtSinceLevelStart > cl.TimeOut.Value)
                {
                    beginEndGame = true;
                    gameEndReason = GameEndReason.UserWinGame;
                    timeOutCondition = true;
                }
            }

            if (cl.Settings.PointsMax != null)
            {
                if (cl.Score.CurrentPoints >= cl.Settings.PointsMax.Value)
                {
                    totalScoreCondition = true;
                }
            }

            if (timeOutCondition && !totalScoreCondition)
            {
                beginEndGame = true;
                gameEndReason = GameEndReason.TimeOut;
            }

            // Levels without a move limit are lost when every line timer is due but the grid
            // cannot take new items.
            if (!totalScoreCondition)
            {
                if (currentLevel.Settings.MaxMovesCount == null)
                {
                    if (lineTimersController.IsTimeForAllLines())
                    {
                        if (FieldLogicUtils.CanGenerateNewItems(currentLevel) == false)
                        {
                            beginEndGame = true;
                            gameEndReason = GameEndReason.NoFreeLines;
                        }
                    }
                }
            }

            // Reaching PointsMax wins and stops further line pushes.
            if (totalScoreCondition)
            {
                beginEndGame = true;
                gameEndReason = GameEndReason.UserWinGame;
                itemGenerationEnabled = false;
            }


            bool itemsStillProcessing;
            bool canInteract;

            // Only Puzzle mode with an empty hand can report an empty field; the out values
            // describe the cells scanned.
            fieldIsEmpty = PuzzleLevelEndCheckFieldForEmptiness(out itemsStillProcessing, out canInteract);

            if (fieldIsEmpty)
            {
                beginEndGame = true;
                gameEndReason = GameEndReason.UserWinGame;
            }
            else if (!itemsStillProcessing && !EatBehaviorParams.IsItemBusy)
            {
                if (currentLevel.Settings.MaxMovesCount != null)
                {
                    // While a line still has more than one separate gap with items after it, the
                    // puzzle goes on regardless of the move count.
                    if (PuzzleLevelEndCheckFieldForFreeHoles() == false)
                    {
                        if (totalMoves != null && totalMoves <= 0)
                        {
                            beginEndGame = true;
                            gameEndReason = GameEndReason.NoMoreMoves;

                            ShowEndLevelMessage();
                        }
                        else if (canInteract == false && currentLevel.StackItem == null)
                        {
                            beginEndGame = true;
                            gameEndReason = GameEndReason.NoMoreMoves;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only in Puzzle mode with an empty hand and no item in rows 0 to 6 of any
        /// line. The scan stops at the first item that is still busy, so itemsReadyToBeDestroed
        /// describes that item, or the last one checked. canInteract is true if any non-wall item
        /// was seen before the scan stopped. In every other case, both outputs are false.
        /// </summary>
        private bool PuzzleLevelEndCheckFieldForEmptiness(out bool itemsReadyToBeDestroed, out bool canInteract)
        {
            itemsReadyToBeDestroed = false;
            canInteract = false;
            if (currentLevel.Settings.GameMode == GameMode.Puzzle)
            {
                if (currentLevel.StackItem == null)
                {
                    bool anyItemFound = false;

                    for (int i = 0; i < currentLevel.GameLines; i++)
                    {
                        for (int j = 0; j < 7; j++)
                        {
                            if (currentLevel.GameGrid[i, j] != null)
                            {
                                FieldItem field = currentLevel.GameGrid[i, j];

                                itemsReadyToBeDestroed = field.ChainExplode || field.ReadyToExplode ||
                                                         field.ReadyToConsume || field.ReadyToConsumeFood
                                                         || field.GOClass.IsMooving || field.DelayBeforeExplosion > 0;

                                anyItemFound = true;

                                if (field.ItemType != FieldItems.BonusWall)
                                {
                                    canInteract = true;
                                }

                                if (itemsReadyToBeDestroed)
                                    break;
                            }
                        }

                        if (itemsReadyToBeDestroed)
                            break;
                    }

                    return !anyItemFound;
                }
            }

            return false;
        }


        /// <summary>
        /// Reports whether some line, in Puzzle mode with an empty hand, has at least two gaps that
        /// each have an item after them. Row 0 counts as an open gap when empty. Example: rows
        /// [empty, A, empty, B] give a first gap closed by A and a second closed by B, so it
        /// returns true. Rows [X, empty, A, B] have only one such gap, so that line does not count.
        /// </summary>
        private bool PuzzleLevelEndCheckFieldForFreeHoles()
        {
            if (currentLevel.Settings.GameMode == GameMode.Puzzle)
            {
                if (currentLevel.StackItem == null)
                {
                    bool hole = false;
                    byte holes = 0;
                    FieldItem[,] gameGrid = currentLevel.GameGrid;
                    for (int i = 0; i < currentLevel.GameLines; i++)
                    {
                        hole = gameGrid[i, 0] == null;
                        // The gap state and gap count restart for each line, so gaps in different
                        // lines never add up.
                        holes = 0;
                        for (int j = 1; j < 7; j++)
                        {
                            FieldItem f = gameGrid[i, j];
                            if (f != null)
                            {
                                if (hole)
                                {
                                    hole = false;
                                    ++holes;
                                }

                                if (holes > 1)
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                if (!hole)
                                {
                                    hole = true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Runs the end sequence once; processEndGameDone blocks repeat calls from Update. Loss
        /// reasons report to the server and play the lose animation. A save-exit or tutorial end
        /// goes straight to LevelManager. A win plays the win animation and reports Tutorial as the
        /// mode for tutorial levels. Any other reason throws.
        /// </summary>
        private void ProcessEndGame()
        {
            if (processEndGameDone)
                return;

            processEndGameDone = true;
            SoundManager.StopBGMusic();

            switch (gameEndReason)
            {
                case GameEndReason.NoMorelevels:
                case GameEndReason.TimeOut:
                case GameEndReason.NoFreeLines:
                case GameEndReason.NoMoreMoves:
                    ServerLogic.InformServer(ServerLogMethod.GameLoose, currentLevel.Settings.GameMode.ToString(),
                        currentLevel.Settings.Number.ToString(), ((int)(DateTime.Now - dtStart).TotalSeconds).ToString());
                    StartCoroutine(BeginAnimationLevelEndLoosing());
                    break;
                case GameEndReason.UserExitSave:
                case GameEndReason.TutorialEnd:
                    GlobalSettings.LevelManager.EndGame(gameEndReason);
                    break;
                case GameEndReason.UserWinGame:
                    StartCoroutine(BeginAnimationLevelEndWinning());
                    GameMode mode = currentLevel.IsTutorial ? GameMode.Tutorial : currentLevel.Settings.GameMode;
                    ServerLogic.InformServer(ServerLogMethod.GameWin, mode.ToString(),
                        currentLevel.Settings.Number.ToString(), ((int)(DateTime.Now - dtStart).TotalSeconds).ToString());
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Win sequence. Every remaining item is marked to explode, so the normal explosion ticks
        /// clear the field; the level's IgnoreScore is set and input is switched off. After 2 s in
        /// Puzzle mode, or no extra wait otherwise, the player slides up to y = 2.5 before
        /// LevelManager.EndLevel.
        /// </summary>
        private IEnumerator BeginAnimationLevelEndWinning()
        {
            SoundManager.PlaySound(Sounds.EndGameWin, true);

            for (int i = 0; i < currentLevel.GameLines; i++)
            {
                for (int j = 0; j < 7; ++j)
                {
                    FieldItem gridItem = currentLevel.GameGrid[i, j];
                    if (gridItem != null)
                    {
                        gridItem.ReadyToExplode = true;
                    }
                }
            }

            currentLevel.IgnoreScore = true;

            GlobalSettings.Input.UserInteractionEnabled = false;

            yield return new WaitForSeconds(currentLevel.Settings.GameMode == GameMode.Puzzle ? 2 : 0);

            Transform tr = GlobalSettings.Player.transform;

            GlobalSettings.Player.EndGameWin();

            Vector2 moveDestination = new Vector2(0, tr.position.y);
            Vector2 startPosition = tr.position;

            float startTime = Time.time;
            float duration = 0.2f;

            // These values replace the ones above, so the slide up lasts 0.7 s.
            startTime = Time.time;
            duration = 0.7f;

            moveDestination = new Vector2(tr.position.x, 2.5f);
            startPosition = tr.position;

            // SmoothStep clamps its input to 0..1, so after 0.7 s the Lerp lands exactly on the
            // target and the distance test ends the loop. The position is updated every 0.05 s,
            // not every frame.
            while (true)
            {
                tr.position = Vector2.Lerp(startPosition, moveDestination,
                    Mathf.SmoothStep(0f, 1f, (Time.time - startTime) / duration));
                if (Vector2.Distance(tr.position, moveDestination) < 0.001)
                {
                    tr.position = moveDestination;
                    break;
                }
                yield return new WaitForSeconds(0.05f);
            }
            GlobalSettings.LevelManager.EndLevel();
        }

        /// <summary>
        /// Lose sequence: input and line pushes stop, and every item runs MoveGameLoose toward the
        /// player. The last argument is false for the first six items found (counter 5 down to 0)
        /// and true for every later one. The second argument is 7 - row, so it is 7 for row 0 and 1
        /// for row 6. After 0.25 s the lose sound and player animation play, and 6 s later the lose
        /// menu appears.
        /// </summary>
        private IEnumerator BeginAnimationLevelEndLoosing()
        {
            GlobalSettings.Input.UserInteractionEnabled = false;
            itemGenerationEnabled = false;
            Vector3 plrPos = GlobalSettings.Player.transform.position;
            int countItemForEatAnimation = 5;

            for (int i = 0; i < currentLevel.GameLines; i++)
            {
                Vector2 line = FieldLogicUtils.GridCordToField(i, 0);

                for (int j = 0; j < 7; ++j)
                {
                    var fieldItem = currentLevel.GameGrid[i, j];

                    if (fieldItem == null)
                    {
                        continue;
                    }

                    fieldItem.GOClass.MoveGameLoose(line, plrPos, 7 - j, countItemForEatAnimation < 0);

                    countItemForEatAnimation--;
                }
            }

            yield return new WaitForSeconds(0.25f);

            SoundManager.PlaySound(Sounds.EndGameLoose, true);

            GlobalSettings.Player.EndGameLoose();

            yield return new WaitForSeconds(6);

            LooseGameMenu.SetActive(true);
        }

        /// <summary>
        /// Intro sequence: the player starts at y = 2.5 and slides to its original y over 0.8 s
        /// while keeping its x. Input is disabled for the slide and then set back to the value it
        /// had before. beginStartGame is true the whole time, which keeps Update idle.
        /// </summary>
        private IEnumerator BeginAnimationLevelStart()
        {
            beginStartGame = true;

            Transform tr = GlobalSettings.Player.transform;
            Vector3 pos = tr.position;
            float posY = pos.y;
            pos.y = 2.5f;
            tr.position = pos;

            bool userInteractionEnabled = GlobalSettings.Input.UserInteractionEnabled;
            GlobalSettings.Input.UserInteractionEnabled = false;

            Vector2 moveDestination = new Vector2(0, posY);
            Vector2 startPosition = tr.position;

            float startTime = Time.time;
            float duration = 0.2f;

            startTime = Time.time;
            duration = 0.8f;

            moveDestination = new Vector2(tr.position.x, posY);
            startPosition = tr.position;

            while (true)
            {
                tr.position = Vector2.Lerp(startPosition, moveDestination,
                    Mathf.SmoothStep(0f, 1f, (Time.time - startTime) / duration));
                if (Vector2.Distance(tr.position, moveDestination) < 0.001)
                {
                    tr.position = moveDestination;
                    break;
                }
                yield return new WaitForSeconds(0.05f);
            }

            SoundManager.PlaySound(Sounds.StartGame, false);

            GlobalSettings.Input.UserInteractionEnabled = userInteractionEnabled;

            beginStartGame = false;
        }

        #endregion

        private void CommonExplossion()
        {
            bool isAnyItemMarkedAsBeginDestroy = false;
            bool wasExplosion = false;
            int lastChainId = 0;

            CommonExplosionProcessField(true, ref wasExplosion, ref isAnyItemMarkedAsBeginDestroy, ref lastChainId);

            if (wasExplosion)
            {
                // Each real explosion shortens the time counted since the last push by 0.2 s,
                // which postpones the next line push.
                dtmoveLine -= 0.2f;
            }

            WallExplosionCheck();
            DarkExplosionCheck();

            //Burn Items With Player
            if (currentLevel.LastStackItem.Count > 0)
            {
                // Walks the list backward so RemoveAt does not shift entries that are still to be
                // visited. Each consumed item plays its visual explosion, its GameObject is
                // destroyed after 0.2 s, and it is flagged BeginDestroy.
                for (int i = currentLevel.LastStackItem.Count - 1; i >= 0; i--)
                {
                    FieldItem lastStackItem = currentLevel.LastStackItem[i];
                    if (lastStackItem == null || !lastStackItem.ReadyToConsume)
                    {
                        continue;
                    }

                    lastStackItem.GOClass.StartVisualExplosion(false);

                    Destroy(lastStackItem.GO, 0.2f);
                    lastStackItem.GOClass.BeginDestroy = true;

                    currentLevel.LastStackItem.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Steps the line index up or down for the direction chosen in CommonExplosionProcessField.
        /// </summary>
        private void Incr(bool plus, ref int i)
        {
            if (plus)
                i++;
            else
                i--;
        }

        #region obsolete
        #region obsolete2
        private void CommonExplosionProcessField1(bool toRight, ref bool wasExplosion, ref bool isAnyItemMarkedAsBeginDestroy, ref int lastChainId)
        {
        }
        #endregion
        #endregion
        /// <summary>
        /// Visits each line in the direction given by toRight, and rows 0 to 6 within it, skipping
        /// items that are moving or already being destroyed. A positive DelayBeforeExplosion counts
        /// down by one per tick and keeps the push timer at zero; for example, a delay of 2 means
        /// the item is handled on the third tick that reaches it. Items whose delay has run out are
        /// removed from the grid and exploded.
        /// </summary>
        private void CommonExplosionProcessField(bool toRight, ref bool wasExplosion, ref bool isAnyItemMarkedAsBeginDestroy, ref int lastChainId)
        {
            int i = toRight ? 0 : currentLevel.GameLines - 1;
            while (toRight ? i < currentLevel.GameLines : i >= 0)
            {
                for (int j = 0; j < 7; j++)
                {
                    FieldItem grItem = currentLevel.GameGrid[i, j];

                    if (grItem == null)
                    {
                        continue;
                    }

                    try
                    {
                        if (grItem.GOClass.IsMooving || grItem.GOClass.BeginDestroy)
                        {
                            continue;
                        }
                    }
                    catch (Exception)
                    {
                        // If reading the item's visual state throws, the Unity editor is paused
                        // here and the item is then processed as if it were not moving.
                        Debug.Break();
                    }

                    if (grItem.DelayBeforeExplosion > 0)
                    {
                        grItem.DelayBeforeExplosion--;
                        dtmoveLine = 0;
                    }
                    else
                    {
                        FieldItem field = grItem;

                        ZDebug.IF(field.ReadyToConsume || field.ReadyToExplode, () => { });

                        //Explode items with not enought foodLevel
                        if (field.ReadyToConsume)
                        {
                            field.GOClass.PreItemExplosionVisualActions();
                            currentLevel.GameGrid[i, j] = null;
                            field.GOClass.StartVisualExplosion(false);
                        }

                        // An exploding item scores, leaves the grid and restarts dtLastExplosion,
                        // which blocks line pushes for the next 0.7 s.
                        if (field.ReadyToExplode || field.ChainExplode)
                        {
                            wasExplosion = true;

                            dtLastExplosion = 0;

                            if (field.ChainExplode)
                            {
                                currentLevel.Score.AddScoreNew(field);
                            }
                            else
                            {
                                currentLevel.Score.AddScoreNew(field);
                            }

                            field.GOClass.PreItemExplosionVisualActions();
                            currentLevel.GameGrid[i, j] = null;
                            field.GOClass.StartVisualExplosion(true);
                            FieldItems exType = field.ItemType;

                            // Looks at the four side neighbours, or all eight for ExplosiveDark.
                            // Through the ref arguments it reports whether a neighbour with no
                            // chain number qualifies: any neighbour for ExplosiveDark, and
                            // otherwise one of the same type, with BonusAnyColor matching on
                            // either side.
                            if (!field.IgnoreChain)
                            {
                                FieldItem[] neighboors = new[] { FieldLogicUtils.GetItemFromUp(i, j), FieldLogicUtils.GetItemFromRight(i, j),
                                                                 FieldLogicUtils.GetItemFromDown(i, j), FieldLogicUtils.GetItemFromLeft(i, j) };

                                if (exType == FieldItems.ExplosiveDark)
                                {
                                    neighboors = new[]
                                    {
                                        FieldLogicUtils.GetItemFromUp(i, j), FieldLogicUtils.GetItemFromRight(i, j),
                                        FieldLogicUtils.GetItemFromDown(i, j), FieldLogicUtils.GetItemFromLeft(i, j),
                                        FieldLogicUtils.GetItemFromUpLeft(i, j), FieldLogicUtils.GetItemFromUpRight(i, j),
                                        FieldLogicUtils.GetItemFromDownLeft(i, j), FieldLogicUtils.GetItemFromDownRight
                                            (i, j)
                                    };
                                }

                                foreach (FieldItem neighboor in neighboors)
                                {
                                    if (neighboor != null)
                                    {
                                        if (neighboor.ChainNumber <= 0)
                                        {
                                            if (exType == FieldItems.ExplosiveDark)
                                            {
                                                isAnyItemMarkedAsBeginDestroy = true;
                                                
                                                lastChainId = field.ChainNumber;
                                            }
                                            else if (neighboor.ItemType == exType ||
                                                     neighboor.ItemType == FieldItems.BonusAnyColor ||
                                                     exType == FieldItems.BonusAnyColor)
                                            {
                                                isAnyItemMarkedAsBeginDestroy = true;
                                                
                                                lastChainId = field.ChainNumber;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                Incr(toRight, ref i);
            }
        }


        /// <summary>
        /// Lets a non-moving BonusWall explode once the downward scan from its row to row 0,
        /// through GetItemFromDown, finds nothing but walls or items that are already exploding. A
        /// wall with an empty top neighbour that is not in row 6 starts a new chain. A wall under
        /// an exploding item chains with a delay one larger than that item's, so a stack of walls
        /// goes off one tick apart.
        /// </summary>
        private void WallExplosionCheck()
        {
            // The skip decision is cached in a nullable flag on first use. Tutorials always run
            // the check; other levels skip it when their generation controller has a wall
            // frequency of 0.
            if (excludeWallExplosionCheck == null)
            {
                if (currentLevel.IsTutorial)
                {
                    excludeWallExplosionCheck = false;
                }
                else
                {
                    excludeWallExplosionCheck = currentLevel.Settings.LineGenerationController != null &&
                                                currentLevel.Settings.LineGenerationController.BonusWallFrequency == 0;
                }
            }

            if (excludeWallExplosionCheck.Value)
            {
                return;
            }

            for (int i = 0; i < currentLevel.GameLines; i++)
            {
                for (int j = 0; j < 7; j++)
                {
                    if (currentLevel.GameGrid[i, j] != null
                        && currentLevel.GameGrid[i, j].GOClass.IsMooving == false
                        && currentLevel.GameGrid[i, j].ItemType == FieldItems.BonusWall)
                    {
                        FieldItem up = FieldLogicUtils.GetItemFromUp(i, j);
                        int jTemp = j;
                        bool findItemsToButtom = false;
                        while (jTemp >= 0)
                        {
                            FieldItem currentField = FieldLogicUtils.GetItemFromDown(i, jTemp--);
                            if (currentField != null && currentField.ItemType != FieldItems.BonusWall &&
                                !currentField.ReadyToExplode && !currentField.ChainExplode)
                            {
                                jTemp = -1;
                                findItemsToButtom = true;
                            }
                        }

                        // If a live item remains below the wall, the rest of this line is not
                        // scanned in this pass.
                        if (findItemsToButtom)
                            break;

                        FieldItem fl = currentLevel.GameGrid[i, j];

                        if (up == null)
                        {
                            if (j + 1 < 7)
                            {
                                // ReadyToFall is set to true if the wall was not already
                                // exploding; otherwise it keeps its earlier value.
                                fl.ReadyToFall = (fl.ReadyToExplode == false) || fl.ReadyToFall;
                                fl.ChainNumber = FieldLogicUtils.GetAndIncrementChainNumber();
                                fl.ReadyToExplode = true;
                                fl.ChainExplode = false;
                            }

                        }
                        if (up != null)
                        {
                            if (up.ReadyToExplode || up.ChainExplode)
                            {
                                fl.ReadyToFall = (fl.ReadyToExplode == false) || fl.ReadyToFall;
                                fl.ReadyToExplode = true;
                                fl.ChainExplode = false;
                                fl.IgnoreChain = true;
                                fl.ChainNumber = FieldLogicUtils.GetAndIncrementChainNumber();
                                fl.DelayBeforeExplosion = up.DelayBeforeExplosion + 1;
                                // Stops scanning this line after the first wall that joins a
                                // chain, so at most one wall per line is marked by this rule in
                                // one pass.
                                break;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Same scheme as the wall check, for ExplosiveDark items that do not yet belong to a
        /// chain. With an empty top neighbour, the item is marked to explode without a new chain
        /// number. Under an exploding item, it joins with a new chain number, and its delay is
        /// taken only if it was not already marked. The skip decision is cached once and depends
        /// only on the explosive frequency being 0.
        /// </summary>
        private void DarkExplosionCheck()
        {
            if (excludeDarkExplosionCheck == null)
            {
                excludeDarkExplosionCheck = currentLevel.Settings.LineGenerationController != null &&
                                            currentLevel.Settings.LineGenerationController.BonusExplosiveFrequency == 0;
            }

            if (excludeDarkExplosionCheck.Value)
            {
                return;
            }

            for (int i = 0; i < currentLevel.GameLines; i++)
            {
                for (int j = 0; j < 7; j++)
                {
                    if (currentLevel.GameGrid[i, j] != null
                        && currentLevel.GameGrid[i, j].GOClass.IsMooving == false
                        && currentLevel.GameGrid[i, j].ItemType == FieldItems.ExplosiveDark)
                    {
                        if (currentLevel.GameGrid[i, j].ChainNumber > 0)
                        {
                            continue;
                        }

                        FieldItem up = FieldLogicUtils.GetItemFromUp(i, j);

                        int jTemp = j;
                        bool findItemsToButtom = false;

                        while (jTemp >= 0)
                        {
                            FieldItem currentField = FieldLogicUtils.GetItemFromDown(i, jTemp--);

                            if (currentField != null && currentField.ItemType != FieldItems.ExplosiveDark
                                && !currentField.ReadyToExplode && !currentField.ChainExplode)
                            {
                                jTemp = -1;
                                findItemsToButtom = true;
                            }
                        }

                        if (findItemsToButtom)
                            break;

                        FieldItem fl = currentLevel.GameGrid[i, j];

                        if (up == null)
                        {
                            if (j + 1 < 7)
                            {
                                fl.ReadyToExplode = true;
                                fl.ChainExplode = false;
                            }
                        }
                        if (up != null)
                        {
                            if (up.ReadyToExplode || up.ChainExplode)
                            {
                                if (!fl.ReadyToExplode && !fl.ChainExplode)
                                {
                                    fl.DelayBeforeExplosion = up.DelayBeforeExplosion + 1;
                                }

                                fl.ReadyToExplode = true;
                                fl.ChainExplode = false;
                                fl.IgnoreChain = true;
                                fl.ChainNumber = FieldLogicUtils.GetAndIncrementChainNumber();
                                break;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Pushes one line: every item in rows 1 to 6 moves one row toward 0, in ascending order so
        /// each target cell has just been vacated, and the new item enters row 6 or ovverideRow.
        /// For example, items in rows 5 and 6 move to 4 and 5, and the new item takes row 6. The
        /// push is refused if the level's generation is off (unless ignoreLevelSetting is set), if
        /// the grid check fails, or if any item in rows 1 to 6 is still processing.
        /// </summary>
        private bool GenerateNewItemsPerLine(int line, bool ignoreLevelSetting = false, byte? ovverideRow = null,
            bool doNotCreateItems = false, FieldItems? ovverideItemType = null)
        {
            if ((currentLevel.ItemGenerationEnabled || ignoreLevelSetting) == false)
            {
                return false;
            }

            // This latch can only go from true to false. Once any line fails the grid check, no
            // later push creates items, though doNotCreateItems seeding still passes.
            canGenerateNewItems = canGenerateNewItems && FieldLogicUtils.CanGenerateNewItems(currentLevel, line);
            if (!canGenerateNewItems && !doNotCreateItems)
            {
                return false;
            }

            int newItemLine = line;

            for (int i = 1; i < 7; ++i)
            {
                FieldItem fi = currentLevel.GameGrid[newItemLine, i];
                if (fi != null && fi.IsItemStillProcessing())
                {
                    return false;
                }
            }

            //New version move items one to one
            for (int i = 1; i < 7; ++i)
            {
                FieldItem item = currentLevel.GameGrid[newItemLine, i];
                if (item != null)
                {
                    if (item.IsItemStillProcessing())
                    {
                        continue;
                    }

                    item.GOClass.Move(FieldLogicUtils.GridCordToField(newItemLine, i - 1),
                        MoveReason.MoveLines, -1);
                    // Row 0 receives the item from row 1 in the grid array.
                    currentLevel.GameGrid[newItemLine, i - 1] = item;
                    currentLevel.GameGrid[newItemLine, i] = null;
                }
            }

            Transform playFieldTransform = PlayField.transform;
            //generate at top
            if (doNotCreateItems)
            {
                currentLevel.Settings.GameGridProto[newItemLine, ovverideRow.Value] = ovverideItemType;
                return true;
            }

            FieldItem newItem;

            // Each known type maps to its item class; a null or unlisted type throws.
            if (ovverideItemType != null)
            {
                switch (ovverideItemType)
                {
                    case FieldItems.XSmall:
                        newItem = new ItemXSmall(playFieldTransform);
                        break;
                    case FieldItems.SmallRed:
                        newItem = new ItemRed(playFieldTransform);
                        break;
                    case FieldItems.SmallGreen:
                        newItem = new ItemGreen(playFieldTransform);
                        break;
                    case FieldItems.StandartViolet:
                        newItem = new ItemViolet(playFieldTransform);
                        break;
                    case FieldItems.StandartPurpure:
                        newItem = new ItemPurpure(playFieldTransform);
                        break;
                    case FieldItems.BonusAnyColor:
                        newItem = new ItemBonusAnyColor(playFieldTransform);
                        break;
                    case FieldItems.ExplosiveDark:
                        newItem = new ItemExplosiveDark(playFieldTransform);
                        break;
                    case FieldItems.BonusWall:
                        newItem = new ItemBonusWall(playFieldTransform);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException();
            }


            if (ovverideRow == null)
            {
                currentLevel.GameGrid[newItemLine, 6] = newItem;
            }
            else
            {
                currentLevel.GameGrid[newItemLine, ovverideRow.Value] = newItem;
            }

            // The object is first placed one grid step past its cell (Y + 1) and Move then slides
            // it into the cell, so new items visibly enter the field.
            Coordinates? t = FieldLogicUtils.GetGridCoordinates(newItem);
            newItem.GO.transform.localPosition = FieldLogicUtils.GridCordToField
                (t = new Coordinates(t.Value.X, t.Value.Y + 1, t.Value.Z));
            newItem.GOClass.Move(FieldLogicUtils.GridCordToField(
                FieldLogicUtils.GetGridCoordinates(newItem)), MoveReason.MoveLines, -1);

            return true;
        }

        /// <summary>
        /// An Image with no sprite draws a plain rectangle in its color, so an empty sprite is
        /// paired with a transparent color and a real one with white. Nothing happens if no
        /// StackImage is assigned.
        /// </summary>
        private void SetStackItemSprite(Sprite img)
        {
            if (StackImage != null)
            {
                StackImage.sprite = img;

                if (img != null)
                {
                    StackImage.color = Color.white;
                }
                else
                {
                    StackImage.color = transparent;
                }
            }
        }

        /// <summary>
        /// Shows or hides the pause menu, sets the global pause flag that CheckLevelEndConditions
        /// obeys, and pauses or resumes every registered dropped score item, skipping null entries.
        /// </summary>
        private void SetPause(bool state)
        {
            PauseMenu.SetActive(state);
            GlobalSettings.IsGameOnPause = state;
            foreach (KeyValuePair<int, List<DroppedScoreItemMB>> pair in currentLevel.BonusRegistry)
            {
                foreach (IPausable pausable in pair.Value)
                {
                    if (pausable != null)
                        if (state)
                            pausable.Pause();
                        else
                            pausable.Resume();
                }
            }
        }
        
        #region Helpers

        /// <summary>
        /// True while the Escape pause is open; Update returns early and button handlers clear it.
        /// </summary>
        private bool exitConfirmationUI;
        private LineTimersController lineTimersController;
        /// <summary>
        /// Push permission latch; see GenerateNewItemsPerLine.
        /// </summary>
        private bool canGenerateNewItems;
        /// <summary>
        /// Set by end checks, tutorial completion or skip; Update then hands control to
        /// ProcessEndGame.
        /// </summary>
        private bool beginEndGame;
        /// <summary>
        /// True for the whole intro slide, keeping Update idle.
        /// </summary>
        private bool beginStartGame;
        private GameEndReason gameEndReason;
        private GameLevel currentLevel;
        /// <summary>
        /// Null means the wall skip decision has not been computed yet; afterward it holds the
        /// cached answer.
        /// </summary>
        private bool? excludeWallExplosionCheck;
        private MessageFS levelNameMessage;
        /// <summary>
        /// Null until DarkExplosionCheck first runs; afterward it holds the cached answer.
        /// </summary>
        private bool? excludeDarkExplosionCheck;
        private FieldItems[] predefineItemsTypes;
        /// <summary>
        /// Input state saved when the pause opened, restored by the pause buttons.
        /// </summary>
        private bool oldUserInteractionEnabled;
        /// <summary>
        /// Local push switch read by CheckMoveLine. It is separate from
        /// currentLevel.ItemGenerationEnabled, which GenerateNewItemsPerLine checks; both must be
        /// on for items to be created.
        /// </summary>
        private bool itemGenerationEnabled;
        private bool tutorialSkippButtonPressed;
        private bool tutorialSkipButtonWasActive;
		/// <summary>
		/// UI image showing the held item; it may be left unassigned.
		/// </summary>
		public Image StackImage;
        /// <summary>
        /// Tutorial script cursor; null when there is no tutorial or once it has ended.
        /// </summary>
        private IEnumerator<PlayerAction> tutorialEnumerator;

        private bool initialLineGenerationDone;
        /// <summary>
        /// Guards ProcessEndGame so the end sequence and server report happen once.
        /// </summary>
        private bool processEndGameDone;

        #endregion
    }
}
