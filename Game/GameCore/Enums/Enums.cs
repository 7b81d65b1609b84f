/*
 * Enumerations shared across the game: creature kinds, super food kinds, game modes, puzzle stars,
 * level states, and reasons for ending or logging a game.
 */
namespace GameCore.Enums
{
    public enum FieldItems
    {
        XSmall,
        SmallRed,
        SmallGreen,
        StandartViolet,
        StandartPurpure,
        BonusAnyColor,
        ExplosiveDark,
        BonusWall,
        ActionBonus
    }

    public enum BonusType
    {
        /// <summary>
        /// The no-bonus value: a creature with it drops no super food and takes its sprites from
        /// monster storage.
        /// </summary>
        NotBonus,
        Apple,
        Pepper,
        Soda
    }

    public enum GrabDirection
    {
        Unspecified,
        Grab,
        UnGrab
    }

    public enum Sounds
    {
        BoardExplosion,
        PlayerEat,
        MonsterEat,
        ActionBonusPepper,
        MoveLine,
        EndGameWin,
        EndGameLoose,
        StartGame
    }

    public enum GameMode
    {
        /// <summary>
        /// Mode names become part of PlayerPrefs keys in GameSettings, so renaming one loses the
        /// saved progress for that mode.
        /// </summary>
        Adventure,
        Puzzle,
        Tutorial
    }

    public enum PuzzleStar
    {
        /// <summary>
        /// These values are the star counts stored in PlayerPrefs and compared as numbers to keep
        /// the best result.
        /// </summary>
        None = 0,
        One = 1,
        Two = 2,
        Three = 3
    }

    public enum MenuLevel
    {
        MainMenu
    }

    public enum LevelAvailability
    {
        Avail,
        Passed,
        Locked,
        NotAvailInFree
    }

    public enum GameEndReason
    {
        NoFreeLines,
        NoMoreMoves,
        NoMorelevels,
        TimeOut,
        TutorialEnd,
        UserExitSave,
        UserWinGame
    }

    public enum ServerLogMethod
    {
        StartLevel,
        RestartGame,
        UseBuyButton,
        Go2MM,
        GameLoose,
        GameWin
    }
}
