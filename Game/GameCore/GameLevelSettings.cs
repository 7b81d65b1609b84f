/*
 * Carries the rules of one level: most are fixed by the constructor, and a few (name, number,
 * points goal, generator, tutorial script) are set later by property. ItemGenerationEnabled
 * depends on whether a LineGenerationController is attached, and TutorialMode on whether a script
 * string is present and not disabled.
 */
using System.Collections.Generic;
using GameCore.Enums;

namespace GameCore
{
    public class GameLevelSettings
    {
        private bool tutorialModeDisabled;

        public GameLevelSettings(
            byte gameLines, bool useBlinkAnimation, List<BonusType> bonusTypeRestrictions,
            Dictionary<FieldItems, byte> allowedItems, float delayBeforeGenerateNewItems,
            bool unused6, float unused7, int? maxMovesCount, GameMode gameMode, byte initialLines,
            bool userInteractionEnabled, bool skipAd, byte backgroundId,
            bool bonusGenerationEnabled, float bonusGenerationDelay, float bonusGenerationLifetime,
            bool illItemsAllowed, float illItemChance, float unused19,
            int illItemSpreadDelayMin, int illItemSpreadDelayMax, GameMode unusedMode)
        {
            // Every cell starts null; the grid is gameLines by 7, the height GameLevel also uses,
            // and GameLevel takes its line count from this array.
            GameGridProto = new FieldItems?[gameLines, 7];
            // A null restriction list becomes empty, so readers can iterate it without a null
            // check.
            BonusTypeRestrictions = bonusTypeRestrictions ?? new List<BonusType>();
            AllowedItems = allowedItems;
            DelayBeforeGenerateNewItems = delayBeforeGenerateNewItems;
            MaxMovesCount = maxMovesCount;
            GameMode = gameMode;
            InitialLines = initialLines;
            UserInteractionEnabled = userInteractionEnabled;
            SkipAd = skipAd;
            // The byte converts to int?, so BackgroundId has a value after construction.
            BackgroundId = backgroundId;
            BonusGenerationEnabled = bonusGenerationEnabled;
            BonusGenerationDelay = bonusGenerationDelay;
            BonusGenerationLifetime = bonusGenerationLifetime;
            IllItemsAllowed = illItemsAllowed;
            IllItemChance = illItemChance;
            IllItemSpreadDelayMin = illItemSpreadDelayMin;
            IllItemSpreadDelayMax = illItemSpreadDelayMax;
        }

        public string Name { get; set; }
        public int Number { get; set; }
        public GameMode GameMode { get; private set; }
        public int? PointsMax { get; set; }
        public int? MaxMovesCount { get; private set; }
        public byte InitialLines { get; private set; }
        public int? BackgroundId { get; private set; }
        public bool SkipAd { get; private set; }
        public bool SkipLevelNameAnimation { get; set; }

        // [line, height]: the creatures the level starts with
        public FieldItems?[,] GameGridProto { get; private set; }
        public Dictionary<FieldItems, byte> AllowedItems { get; private set; }
        public LineGenerationController LineGenerationController { get; set; }
        public bool UseOldGeneration { get; set; }
        public float DelayBeforeGenerateNewItems { get; private set; }

        // Levels without a generator (puzzles, most tutorials) get no new lines
        public bool ItemGenerationEnabled
        {
            get { return LineGenerationController != null; }
        }

        public bool BonusGenerationEnabled { get; private set; }
        public float BonusGenerationDelay { get; private set; }
        public float BonusGenerationLifetime { get; private set; }
        public List<BonusType> BonusTypeRestrictions { get; private set; }

        public bool IllItemsAllowed { get; private set; }
        public float IllItemChance { get; private set; }
        public int IllItemSpreadDelayMin { get; private set; }
        public int IllItemSpreadDelayMax { get; private set; }

        public bool UserInteractionEnabled { get; set; }
        public string TutorialScriptString { get; set; }
        public bool TutorialCanBeSkipped { get; set; }
        public bool ShowTutorialHeader { get; set; }

        public List<PlayerAction> TutorialScript
        {
            // Decodes the string anew on every read; nothing is cached.
            get { return TutorialScriptUtils.DecodeTutorialString(TutorialScriptString); }
        }

        // True while the level's tutorial script runs
        public bool TutorialMode
        {
            // A level without a script is never a tutorial; once disabled, a scripted level stays
            // out of tutorial mode, because nothing clears the flag.
            get { return TutorialScriptString != null && !tutorialModeDisabled; }
        }

        public void DisableTutorialMode()
        {
            // Also lets the player act once the script stops; GameLevel.ItemGenerationEnabled can
            // turn true from here on if a generator is attached.
            tutorialModeDisabled = true;
            UserInteractionEnabled = true;
        }
    }
}
