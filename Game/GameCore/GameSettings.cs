/*
 * Reads and writes per-mode progress under keys built from the mode name and level number. The
 * stars and last-level setters only ever raise a stored record, and the puzzle time only ever
 * falls, so replaying a level with a worse result keeps the best one.
 */
using System;
using GameCore.Enums;
using UnityEngine;

namespace GameCore
{
    // the player's progress and settings, kept in PlayerPrefs
    public static class GameSettings
    {
        private const string keyMusic = "AllowedToPlayMusic";
        private const string fmtLastLevel = "LastLevel.{0}";
        private const string fmtLevelStars = "Stars.{0}.{1}";
        private const string fmtPuzzleTime = "PuzzleTime.{0}";

        public static event Action<bool> OnAllowedToPlayMusicChanged;

        public static bool AllowedToPlayMusic
        {
            // An unset key reads as 1, so music is on for a new player.
            get { return PlayerPrefs.GetInt(keyMusic, 1) == 1; }
            set
            {
                PlayerPrefs.SetInt(keyMusic, value ? 1 : 0);
                // Raised on every set, even when the value is unchanged.
                if (OnAllowedToPlayMusicChanged != null) OnAllowedToPlayMusicChanged(value);
            }
        }

        public static int GetLastLevelNumber(GameMode mode)
        {
            return PlayerPrefs.GetInt(string.Format(fmtLastLevel, mode), 0);
        }

        public static void SetLastLevelNumber(GameMode mode, int levelNumber, PuzzleStar stars)
        {
            if (levelNumber > GetLastLevelNumber(mode))
                PlayerPrefs.SetInt(string.Format(fmtLastLevel, mode), levelNumber);

            var key = string.Format(fmtLevelStars, mode, levelNumber);
            // For example, a stored Two and a new One leaves Two.
            if ((int)stars > PlayerPrefs.GetInt(key, 0))
                PlayerPrefs.SetInt(key, (int)stars);
        }

        public static PuzzleStar[] GetLevelStars(GameMode mode)
        {
            var stars = new PuzzleStar[new GameLevelsData().Count(mode)];
            for (int i = 0; i < stars.Length; i++)
                stars[i] = (PuzzleStar)PlayerPrefs.GetInt(string.Format(fmtLevelStars, mode, i + 1), 0);
            return stars;
        }

        public static void SetPuzzleSolvedTime(int levelNumber, int seconds)
        {
            var key = string.Format(fmtPuzzleTime, levelNumber);
            // HasKey is checked because a missing time would read as 0 and no real time could beat
            // it; after the first save, a time is stored only if it is lower.
            if (!PlayerPrefs.HasKey(key) || seconds < PlayerPrefs.GetInt(key, 0))
                PlayerPrefs.SetInt(key, seconds);
        }
    }
}
