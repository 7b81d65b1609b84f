/*
 * Holds the state of one running level: a creature grid of lines by 7 heights, with the line count
 * taken from the settings' prototype grid, plus busy lines, the item in the player's mouth,
 * falling drops per line, score and stats. The constructor builds LevelScore around this level, so
 * score code reaches the grid, stats and registry through it. Scene objects for the soda effect
 * and line timers are attached later by setters; FieldEffectInProgress and EnableFieldEffectSoda
 * need EnableFieldEffectSodaMB set first.
 */
using System;
using System.Collections.Generic;
using GameField;
using UnityEngine;

namespace GameCore
{
    public class GameLevel
    {
        private readonly bool[] busyLines;
        private FieldItem stackItem;

        public GameLevel(GameLevelSettings settings)
        {
            Settings = settings;
            // Stored as a byte, so a line count above 255 wraps.
            GameLines = (byte) settings.GameGridProto.GetLength(0);
            GameGrid = new FieldItem[GameLines, 7];
            busyLines = new bool[GameLines];
            LastStackItem = new List<FieldItem>();
            BonusRegistry = new Dictionary<int, List<DroppedScoreItemMB>>();
            Stats = new LevelStats(settings.Number);
            Score = new LevelScore(this);
        }

        public GameLevelSettings Settings { get; private set; }
        public byte GameLines { get; private set; }

        // [line, height]: height 0 is next to the player, 6 is at the top of the vines
        public FieldItem[,] GameGrid { get; private set; }

        // The creature or super food in the player's mouth; spitting it out is a move
        public FieldItem StackItem
        {
            get { return stackItem; }
            set
            {
                // Only emptying a full mouth counts: putting an item in, or swapping one item for
                // another, adds no move.
                if (stackItem != null && value == null)
                {
                    Stats.Moves++;
                }
                stackItem = value;
            }
        }

        public int StackItemCount
        {
            get { return StackItem == null ? 0 : 1; }
        }

        public List<FieldItem> LastStackItem { get; private set; }
        public LevelScore Score { get; private set; }
        public LevelStats Stats { get; private set; }
        public bool IgnoreScore { get; set; }
        // No level of the game is timed
        public float? TimeOut { get; private set; }

        // The jewels, coins, super foods and mushrooms falling in each line
        public Dictionary<int, List<DroppedScoreItemMB>> BonusRegistry { get; private set; }

        public bool IsTutorial
        {
            get { return Settings.TutorialMode; }
        }

        // No new creatures while the tutorial script plays the level
        public bool ItemGenerationEnabled
        {
            get { return Settings.ItemGenerationEnabled && !IsTutorial; }
        }

        public Action AdditionalGUIHandler { get; set; }
        public Action UseSodaBonus { get; set; }
        public LineTimersController LineTimersController { get; set; }
        public SodaTest EnableFieldEffectSodaMB { get; set; }

        public bool FieldEffectInProgress
        {
            get { return EnableFieldEffectSodaMB.InProgress; }
        }

        public void EnableFieldEffectSoda(float worldY)
        {
            EnableFieldEffectSodaMB.Play(worldY);
        }

        public void SetLineBusy(byte row)
        {
            // Indexed by line; a row at or above GameLines throws.
            busyLines[row] = true;
        }

        public void ClearLineBusy(byte row)
        {
            busyLines[row] = false;
        }

        public bool IsLineBusy(byte row)
        {
            return busyLines[row];
        }

        public void UpdatePositionForStackItem(byte row)
        {
            if (StackItem == null)
            {
                return;
            }

            Transform tr = StackItem.GO.transform;
            // Only x changes, so the item moves sideways to that line's player position and keeps
            // its height.
            tr.position = new Vector3(GlobalSettings.Player.GetCoordinatesForPlayerRow(GameLines, row),
                tr.position.y, tr.position.z);
        }
    }
}
