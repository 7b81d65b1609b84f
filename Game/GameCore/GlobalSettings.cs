/*
 * Holds the game's shared state in static members so any script can reach it. Start copies the
 * inspector-filled prefab lists into static storage, indexes the named prefabs by name, and binds
 * two static delegates to this instance so static callers can run coroutines. Until Start has run,
 * the timed overload of InstantiateNamedPrefab and InitiateDelay have no delegate to call. Setting
 * Player1Row or MenuLevel to a different value notifies subscribers. Per-puzzle retry counts feed
 * the star rating of the last played level.
 */
using System;
using System.Collections.Generic;
using GameCore.Entities;
using GameCore.Enums;
using GameCore.Tools;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;
using GameField;

namespace GameCore
{
    public class GlobalSettings : MonoBehaviour
    {
        public static List<MonsterStorageItem> MonsterStorageStatic;

        public static List<BonusStorageItem> BonusStorageStatic;

        public static Dictionary<string, GameObject> NamedStorageStatic;

        public List<MonsterStorageItem> MonsterStorage = new List<MonsterStorageItem>();

        public List<NamedStorageItem> NamedStorage = new List<NamedStorageItem>();

        public List<BonusStorageItem> BonusStorage = new List<BonusStorageItem>();
        public static Action<byte, byte> OnPlayer1RowChanged;

        public static ILevelManager LevelManager = new LevelManager();

        private static byte player1Row;

        /// <summary>
        /// When the row changes and a subscriber exists, the callback gets the old and new rows
        /// before the field is written, so reading Player1Row inside the callback still returns the
        /// old row.
        /// </summary>
        public static byte Player1Row
        {
            get
            {
                return player1Row;
            }
            set
            {
                if (player1Row != value && OnPlayer1RowChanged != null)
                {
                    OnPlayer1RowChanged(player1Row, value);
                }
                player1Row = value;
            }
        }

        [UsedImplicitly]
        public void Start()
        {
            MonsterStorageStatic = MonsterStorage;
            BonusStorageStatic = BonusStorage;
            // If two entries share an ItemName, the indexer overwrites, so the later entry in the
            // list wins.
            NamedStorageStatic = new Dictionary<string, GameObject>(NamedStorage.Count);
            for (int i = 0; i < NamedStorage.Count; i++)
            {
                NamedStorageStatic[NamedStorage[i].ItemName] = NamedStorage[i].Prefab;
            }
            // These instance methods back the static wrappers, since a coroutine can only be
            // started from a live MonoBehaviour.
            InstantiateNamedPrefabHelper = StartInstantiateNamedPrefab;
            DelayHelper = StartDelay;
        }

        public static int? LastGameLevel;

        public static int? LastGameScore { get; set; }

        private static LevelStats lastGameStats;

        public static LevelStats LastGameStats;

        public static GameMode? LastGameMode;

        /// <summary>
        /// Rating starts at 1, gains one if the level took under 120 and one if the puzzle has no
        /// retry entry. For example, Time 90 with no retries gives 3, and Time 150 with a retry
        /// gives 1. The count is then cast to PuzzleStar, and None is returned only when no stats
        /// exist.
        /// </summary>
        public static PuzzleStar LastLevelStars
        {
            get
            {
                if (LastGameStats == null)
                {
                    return PuzzleStar.None;
                }

                int result = 1;

                if (LastGameStats.Time < 120) { result++; }

                if (!RetryPuzzlesCounter.ContainsKey(LastGameStats.LevelNumber)) { result++; }

                return (PuzzleStar)result;
            }
        }

        public static Action<MenuLevel> OnMenuLevelChanged;

        public static KBInput Input;

        public static MenuLevel menuLevel = MenuLevel.MainMenu;

        /// <summary>
        /// Unlike Player1Row, the new value is stored before the callback runs, so subscribers read
        /// the updated level.
        /// </summary>
        public static MenuLevel MenuLevel
        {
            get
            {
                return menuLevel;
            }
            set
            {
                var isChanged = menuLevel != value;
                menuLevel = value;
                if (isChanged && OnMenuLevelChanged != null)
                {
                    OnMenuLevelChanged(menuLevel);
                }
            }
        }

        public static GameMode LastSelectedGameMode = GameMode.Adventure;

        public static PlayerMB Player { get; set; }

        public static BonusController BonusController { get; set; }

        public static IllItemsController IllItemsController { get; set; }

        public static bool IsFullGame { get { return false; } }

        public static bool IsGameOnPause { get; set; }

        /// <summary>
        /// Returns null for an unknown name, and each InstantiateNamedPrefab overload passes that
        /// result straight to Instantiate.
        /// </summary>
        private static GameObject GetNamedPrefab(string name)
        {
            GameObject result;
            if (NamedStorageStatic.TryGetValue(name, out result))
            {
                return result;
            }

            return null;
        }

        public static GameObject InstantiateNamedPrefab(string name)
        {
            return Instantiate(GetNamedPrefab(name));
        }

        public static GameObject InstantiateNamedPrefab(string name, Vector3 vector3, Quaternion quaternion)
        {
            return Instantiate(GetNamedPrefab(name), vector3, quaternion);
        }

        private static Tools.Action<string, Vector3, Quaternion, float, float> InstantiateNamedPrefabHelper;

        /// <summary>
        /// Returns at once. The clone appears after waitBefore seconds and is destroyed waitAfter
        /// seconds after that, so the caller never gets a reference to it.
        /// </summary>
        public static void InstantiateNamedPrefab(string name, Vector3 vector3, Quaternion quaternion, float waitBefore, float waitAfter)
        {
            InstantiateNamedPrefabHelper(name, vector3, quaternion, waitBefore, waitAfter);
        }

        void StartInstantiateNamedPrefab(string prefabName, Vector3 vector3, Quaternion quaternion, float waitBefore, float waitAfter)
        {
            StartCoroutine(InstantiateNamedPrefabRoutine(prefabName, vector3, quaternion, waitBefore, waitAfter));
        }

        private System.Collections.IEnumerator InstantiateNamedPrefabRoutine(string prefabName, Vector3 vector3, Quaternion quaternion, float waitBefore, float waitAfter)
        {
            yield return new WaitForSeconds(waitBefore);
            var go = Instantiate(GetNamedPrefab(prefabName), vector3, quaternion);
            Destroy(go, waitAfter);
        }

        private static Action<float, Action> DelayHelper;
        public static void InitiateDelay(float waitSeconds, Action onFinish)
        {
            DelayHelper(waitSeconds, onFinish);
        }

        /// <summary>
        /// A wait under 0.001 seconds in magnitude runs onFinish synchronously, before
        /// InitiateDelay returns. For example, 0.0005 fires immediately, while 0.5 waits for a
        /// coroutine.
        /// </summary>
        void StartDelay(float waitSeconds, Action onFinish)
        {
            if (Math.Abs(waitSeconds) < 0.001)
            {
                onFinish();
            }
            else
            {
                StartCoroutine(DelayRoutine(waitSeconds, onFinish));
            }
        }

        private System.Collections.IEnumerator DelayRoutine(float waitSeconds, Action onFinish)
        {
            yield return new WaitForSeconds(waitSeconds);
            onFinish();
        }

        void OnDestroy1()
        {
            Player = null;
            Input = null;
            OnMenuLevelChanged = null;
        }

        public static string UID;

        public static Dictionary<int, int> RetryPuzzlesCounter = new Dictionary<int, int>(63);

        /// <summary>
        /// The first retry stores 1 and each later retry adds one. Any entry at all costs that
        /// puzzle a star in LastLevelStars.
        /// </summary>
        public static void CountRetryForPuzzle(int number)
        {
            if (RetryPuzzlesCounter.ContainsKey(number))
            {
                RetryPuzzlesCounter[number]++;
            }
            else
            {
                RetryPuzzlesCounter[number] = 1;
            }
        }
    }
}
