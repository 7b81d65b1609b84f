/*
 * Tracks the level being played by keeping one enumerator over level wrappers for each game mode,
 * with the levels loaded from a data provider. SkipLevelsUnitl reloads a mode's sequence and
 * advances its enumerator to a requested level. CurrentLevel and CurrentLevelWrapper read whatever
 * the active mode's enumerator points at, so they are usable only after a sequence has been loaded
 * and advanced. Play then moves through ReadyToNextLevel, EndLevel, EndGame or a restart, each of
 * which reports to the server, writes results into global and saved settings, and loads a Unity
 * scene. Three flags stop these transitions from re-entering one another.
 */
using System;
using System.Collections.Generic;
using GameCore.Enums;
using UnityEngine;
using UnityEngine.SceneManagement;
namespace GameCore
{
    public class LevelManager : ILevelManager
    {
        private ILevelsDataProvider dataProvider;
        private GameMode currentGameMode;
        /// <summary>
        /// One enumerator per mode: switching modes keeps the other mode's position, while
        /// AddLevels replaces the current mode's enumerator outright. The capacity of 2 is only an
        /// initial size.
        /// </summary>
        private IDictionary<GameMode, IEnumerator<GameLevelWrapper>> levelEnumerators =
         new Dictionary<GameMode, IEnumerator<GameLevelWrapper>>(2, new GameModeEnumComparer());
        /// <summary>
        /// Set for the whole of ReadyToNextLevel so that a nested or repeated call returns at once.
        /// </summary>
        private bool movingToNextLevel;
        private bool endingGame;
        /// <summary>
        /// Stays true from RestartLevel until RestartDone is called, and while it is true EndGame
        /// does nothing.
        /// </summary>
        private bool restarting;

        public LevelManager()
        {
            this.PlayerLeftLifes = 0;
            dataProvider = new GameLevelsData();
        }

        public GameLevel CurrentLevel
        {
            get
            {
                // Throws KeyNotFoundException if no levels were ever added for the current mode.
                return levelEnumerators[currentGameMode].Current.GetCurrentLevel();
            }
        }
        public GameLevelWrapper CurrentLevelWrapper
        {
            get
            {
                return levelEnumerators[currentGameMode].Current;
            }
        }

        public void ClearLoadedLevelList()
        {
            this.PlayerLeftLifes = 0;
        }

        public void AddLevels([JetBrains.Annotations.NotNull]IEnumerable<GameLevelWrapper> gls)
        {
            // The new enumerator starts before its first element, so Current has no meaning until
            // MoveNext runs.
            levelEnumerators[currentGameMode] = gls.GetEnumerator();
        }
        public void SkipLevelsUnitl(int lvlNumber)
        {
            this.SkipLevelsUnitl(lvlNumber, currentGameMode);
        }
        /// <summary>
        /// Makes mode current, reloads its levels and steps forward until it finds the target. In
        /// Tutorial mode any wrapper with that LevelNumber stops the search. In other modes the
        /// search stops on a non-tutorial wrapper with that number, or earlier on a tutorial
        /// wrapper whose BeforeLevel equals it, so a tutorial placed before level 5 is chosen ahead
        /// of level 5. A lvlNumber of zero or less stops on the first level.
        /// </summary>
        public void SkipLevelsUnitl(int lvlNumber, GameMode mode)
        {
            currentGameMode = mode;
            this.ClearLoadedLevelList();
            this.AddLevels(dataProvider.GetLevels(mode));
            // The levels have already been requested for mode before an unknown value is rejected
            // here.
            switch (mode)
            {
                case GameMode.Adventure:
                    break;

                case GameMode.Puzzle:

                    break;

                case GameMode.Tutorial:
                    break;

                default:
                    throw new ArgumentOutOfRangeException("mode", mode, null);
            }

            while (true)
            {
                var enumerator = levelEnumerators[mode];
                // If the target is never found, the enumerator is rewound to the first level. For
                // example, asking for level 50 in a ten-level list ends on level 1.
                if (!enumerator.MoveNext())
                {
                    enumerator.Reset();
                    enumerator.MoveNext();
                    break;
                }
                if (lvlNumber > 0)
                {
                    if (mode == GameMode.Tutorial)
                    {
                        if (CurrentLevelWrapper.LevelNumber == lvlNumber)
                        {
                            break;
                        }
                    }
                    else
                    {
                        if (CurrentLevelWrapper.LevelNumber == lvlNumber && !CurrentLevelWrapper.IsTutorial)
                        {
                            break;
                        }

                        if (CurrentLevelWrapper.BeforeLevel != null)
                        {
                            if (CurrentLevelWrapper.BeforeLevel == lvlNumber && CurrentLevelWrapper.IsTutorial)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    break;
                }
            }
        }

        public void PlayGameFromSpecifiedLevel(int lvlNumber, GameMode mode)
        {
            this.SkipLevelsUnitl(lvlNumber, mode);
            // A skippable tutorial is logged under Tutorial mode; any other level is logged under
            // the requested mode.
            if (CurrentLevel != null)
            {
                if (CurrentLevel.IsTutorial && CurrentLevel.Settings.TutorialCanBeSkipped)
                {
                    ServerLogic.InformServer(ServerLogMethod.StartLevel, GameMode.Tutorial.ToString(), lvlNumber.ToString());
                }
                else
                {
                    ServerLogic.InformServer(ServerLogMethod.StartLevel, mode.ToString(), lvlNumber.ToString());
                }
            }

            // A non-null number stops PlayGame from skipping again to the saved level.
            this.PlayGame(lvlNumber);
        }

        public void ShowWinGamePage()
        {
            SceneManager.LoadScene("WinGame");
        }

        public void SaveLastLevel()
        {
            // Tutorial levels are never saved. Puzzle levels also store the solve time, cast from
            // float to int.
            if (!CurrentLevel.IsTutorial)
            {
                GameSettings.SetLastLevelNumber(currentGameMode, CurrentLevel.Settings.Number,
                    GlobalSettings.LastLevelStars);
                if (CurrentLevel.Settings.GameMode == GameMode.Puzzle)
                {
                    GameSettings.SetPuzzleSolvedTime(CurrentLevel.Settings.Number,
                        (int)GlobalSettings.LastGameStats.Time);
                }
            }
        }
        public void EndLevel()
        {
            if (CurrentLevel.IsTutorial)
            {
                this.ReadyToNextLevel();
            }
            else
            {
                // Stats must be set before SaveLastLevel, because the puzzle time is read from
                // them.
                GlobalSettings.LastGameStats = CurrentLevel.Stats;
                SaveLastLevel();
                this.ShowWinGamePage();
            }
        }
        public void ReadyToNextLevel()
        {
            if (movingToNextLevel)
            {
                return;
            }

            movingToNextLevel = true;
            // Captured before MoveNext. Afterwards CurrentLevel points at the next level or past
            // the end, and only the old level can tell a tutorial end from running out of levels.
            GameLevel cl = CurrentLevel;
            if (levelEnumerators[currentGameMode].MoveNext())
            {
                // The number logged is the new level's, because MoveNext has already advanced.
                ServerLogic.InformServer(ServerLogMethod.StartLevel, currentGameMode.ToString(), CurrentLevel.Settings.Number.ToString());

                SceneManager.LoadScene("GameScene");
            }
            else
            {
                bool isTutorial = false;
                if (cl != null)
                {
                    isTutorial = cl.IsTutorial;
                }
                if (isTutorial)
                {
                    EndGame(GameEndReason.TutorialEnd, 0);
                }
                else
                {
                    EndGame(GameEndReason.NoMorelevels, 0);
                }
            }

            movingToNextLevel = false;
        }

        public bool EndGameInProgress
        {
            get
            {
                return endingGame || restarting;
            }
        }
        public void EndGame(GameEndReason reason, int score)
        {
            if (endingGame || restarting)
            {
                return;
            }

            endingGame = true;

            // A life is spent only on NoFreeLines or TimeOut while lives remain, and the same
            // level is replayed instead of returning to the menu.
            if (PlayerLeftLifes > 0 &&
                (reason == GameEndReason.NoFreeLines || reason == GameEndReason.TimeOut))
            {
                PlayerLeftLifes--;
                this.RestartLevel(score);
            }
            else
            {
                if (reason == GameEndReason.UserExitSave || reason == GameEndReason.TutorialEnd)
                {
                    GlobalSettings.MenuLevel = MenuLevel.MainMenu;
                }
                else
                {
                    GlobalSettings.MenuLevel = MenuLevel.MainMenu;
                }

                // Adds to the running LastGameScore; tutorial levels add nothing.
                GlobalSettings.LastGameScore = GlobalSettings.LastGameScore + (CurrentLevel.IsTutorial ? 0 : score);
                // LastGameLevel is kept only for NoFreeLines and NoMoreMoves. LastGameMode becomes
                // Puzzle only for NoMoreMoves and Adventure for every other reason.
                GlobalSettings.LastGameLevel = reason == GameEndReason.NoFreeLines ||
                                               reason == GameEndReason.NoMoreMoves
                        ? CurrentLevel.Settings.Number
                        : (int?)null;
                GlobalSettings.LastGameMode = reason == GameEndReason.NoMoreMoves
                        ? GameMode.Puzzle
                        : GameMode.Adventure;

                if (reason == GameEndReason.UserWinGame)
                {
                    GameSettings.SetPuzzleSolvedTime(CurrentLevel.Settings.Number, (int)CurrentLevel.Stats.Time);
                }

                GlobalSettings.LastGameStats = CurrentLevel.Stats;
                // This only resets PlayerLeftLifes to zero; the level enumerators stay where they
                // are.
                this.ClearLoadedLevelList();
                SceneManager.LoadScene("MainMenu");
            }

            // Only endingGame is cleared here; a restart begun above keeps restarting true until
            // RestartDone.
            endingGame = false;
        }

        /// <summary>
        /// Counts a puzzle retry, logs the restart, then has the wrapper build a fresh level before
        /// logging its start. The enumerator position does not change.
        /// </summary>
        public void Restart()
        {
            if (currentGameMode == GameMode.Puzzle)
            {
                GlobalSettings.CountRetryForPuzzle(CurrentLevel.Settings.Number);
            }

            ServerLogic.InformServer(ServerLogMethod.RestartGame, this.currentGameMode.ToString(),
                this.CurrentLevel.Settings.Number.ToString());
            this.CurrentLevelWrapper.GetLevelNew();
            if (CurrentLevel != null)
            {
                if (CurrentLevel.IsTutorial && CurrentLevel.Settings.TutorialCanBeSkipped)
                {
                    ServerLogic.InformServer(ServerLogMethod.StartLevel, GameMode.Tutorial.ToString(), CurrentLevel.Settings.Number.ToString());
                }
                else
                {
                    ServerLogic.InformServer(ServerLogMethod.StartLevel, currentGameMode.ToString(), CurrentLevel.Settings.Number.ToString());
                }
            }

            this.PlayGame(this.CurrentLevel.Settings.Number);
        }

        /// <summary>
        /// Compares the current level number with per-mode thresholds that depend on IsFullGame.
        /// For example, Adventure level 12 is last in the limited game (12 &gt;= 10) but not in the
        /// full game (12 &lt; 27).
        /// </summary>
        public bool IsLastLevel()
        {
            if (GlobalSettings.IsFullGame)
            {
                switch (currentGameMode)
                {
                    case GameMode.Adventure:
                        return CurrentLevel.Settings.Number >= 27;
                    case GameMode.Puzzle:
                        return CurrentLevel.Settings.Number >= 63;
                    case GameMode.Tutorial:
                        return CurrentLevel.Settings.Number >= 9;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            switch (currentGameMode)
            {
                case GameMode.Adventure:
                    return CurrentLevel.Settings.Number >= 10;
                case GameMode.Puzzle:
                    return CurrentLevel.Settings.Number >= 10;
                case GameMode.Tutorial:
                    return CurrentLevel.Settings.Number >= 9;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// With no number, resumes from the saved last level of the current mode. Both public
        /// callers pass a number. The large activity indicator is started before the scene loads.
        /// </summary>
        private void PlayGame(int? lvlNum = null)
        {
            if (lvlNum == null)
            {
                this.SkipLevelsUnitl(GameSettings.GetLastLevelNumber(this.currentGameMode), this.currentGameMode);
            }

            Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
            Handheld.StartActivityIndicator();
            SceneManager.LoadScene("GameScene");
        }

        private void RestartLevel(int score)
        {
            if (restarting)
            {
                return;
            }
            restarting = true;
            // The row count is read through GlobalSettings.LevelManager, while cells are read from
            // this instance's CurrentLevel across 7 fixed columns. Each occupied cell's GameObject
            // is destroyed.
            for (int y = 0; y < GlobalSettings.LevelManager.CurrentLevel.GameLines; y++)
            {
                for (int x = 0; x < 7; x++)
                {
                    GameField.FieldItem gi = CurrentLevel.GameGrid[y, x];
                    if (gi != null)
                    {
                        UnityEngine.Object.Destroy(gi.GOClass);
                    }
                }
            }

            // The held stack item's GameObject is destroyed and the reference cleared.
            if (CurrentLevel.StackItem != null)
            {
                while (CurrentLevel.StackItem != null)
                {
                    UnityEngine.Object.Destroy(CurrentLevel.StackItem.GOClass);
                    CurrentLevel.StackItem = null;
                }
            }

            // The wrapper supplies a new level object before GameScene reloads. restarting stays
            // true until RestartDone.
            this.CurrentLevelWrapper.GetLevelNew();
            SceneManager.LoadScene("GameScene");
        }
        /// <summary>
        /// Lives that EndGame may spend on a retry. It is set to zero by the constructor and by
        /// ClearLoadedLevelList, and decremented only in EndGame.
        /// </summary>
        protected int PlayerLeftLifes { get; set; }

        /// <summary>
        /// Must be called once a restart finishes; until then EndGameInProgress reports true and
        /// EndGame and RestartLevel both return early.
        /// </summary>
        public void RestartDone()
        {
            restarting = false;
        }
    }
}
