/*
 * Contracts for the object that starts, ends and restarts levels and for the source of level lists
 * and their availability, plus an equality comparer for GameMode.
 */
using System.Collections.Generic;
using GameCore.Enums;

namespace GameCore
{
    public interface ILevelManager
    {
        GameLevel CurrentLevel { get; }
        GameLevelWrapper CurrentLevelWrapper { get; }
        void PlayGameFromSpecifiedLevel(int lvlNumber, GameMode mode);
        void EndLevel();
        void EndGame(GameEndReason reason, int score = 0);
        void Restart();
        void RestartDone();
    }

    public interface ILevelsDataProvider
    {
        IEnumerable<GameLevelWrapper> GetLevels(GameMode gameMode);
        List<LevelAvailabilityStatus> GetLevelAvailabilityStatuses(GameMode gameMode);
    }

    public struct GameModeEnumComparer : IEqualityComparer<GameMode>
    {
        public bool Equals(GameMode x, GameMode y)
        {
            return x == y;
        }

        public int GetHashCode(GameMode obj)
        {
            // Hashes by the enum's integer value, which differs for each mode.
            return (int)obj;
        }
    }
}
