/*
 * Localisation keys: supported languages, tutorial identifiers and common interface strings.
 */
namespace GameCore
{
    public enum Supportedlanguages
    {
        /// <summary>
        /// Each language also keys a FontCollectionItem.
        /// </summary>
        En,
        Ru
    }

    public enum Tutorials
    {
        GameplayBasics,
        Chains,
        FoodChains,
        DarkExplosive,
        SuperFoods,
        InfectedCreatures,
        BonusAnyColor,
        Soda,
        Wall,
        Pepper,
        Puzzle1
    }

    public enum CommonStrings
    {
        /// <summary>
        /// Zero, so an unset CommonStrings value is Unknow.
        /// </summary>
        Unknow = 0,
        Level,
        LevelPrefix,
        Tutorial,
        Tutorials,
        TutorialPrefix,
        Puzzle,
        PuzzlePrefix,
        Next,
        MMLoadingList,
        Bonus,
        AdventureMode,
        PuzzleMode,
        Unlock,
        Skip,
        Foodchain1,
        Combo1,
        SoundOn,
        SoundOff,
        Loading,
        WinGamePageTotalChain,
        WinGamePageLargestChain,
        WinGamePageJewelCaught,
        WinGamePageScore,
        WinGamePagePuzzle,
        WinGamePageMovesUsed,
        WinGamePageTimeTakken,
        WinGamePageBestTime,
        OutOfMoves,
        PauseContinue,
        PauseRestart,
        PauseMainMenu,
        PuzzleShortPrefix
    }
}
