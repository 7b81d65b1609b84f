/*
 * Represents one level entry by its number, name, tutorial flag and optional BeforeLevel, with a
 * delegate that supplies fresh settings. GetLevelNew builds a GameLevel from those settings and
 * caches it. GetCurrentLevel returns that cached level, building one only on its first call.
 */
using GameCore.Tools;
using JetBrains.Annotations;
using UnityEngine;
namespace GameCore
{
    public class GameLevelWrapper
    {
        private System.Func<GameLevelSettings> levelSettingFunc;
        private GameLevel gl;
        public GameLevelWrapper([NotNull] System.Func<GameLevelSettings> levelSetting, int lnumber, string lname,
            bool isTutorial, int? beforeLevel = null)
        {
            levelSettingFunc = levelSetting;
            LevelNumber = lnumber;
            LevelName = lname;
            IsTutorial = isTutorial;
            BeforeLevel = beforeLevel;
        }

        public int LevelNumber { get; private set; }
        public string LevelName { get; private set; }
        public bool IsTutorial { get; private set; }
        public int? BeforeLevel { get; private set; }

        public GameLevel GetLevelNew()
        {
            // The delegate runs on every call. The wrapper's number always overwrites the
            // settings' number, but the wrapper's name is used only when the settings leave it
            // empty.
            var settings = levelSettingFunc();


            if (Utils.IsNullOrEmpty(settings.Name))
                settings.Name = LevelName;

            settings.Number = LevelNumber;

            gl = new GameLevel(settings);
            return gl;
        }

        public GameLevel GetCurrentLevel()
        {
            if (gl == null)
            {
                return GetLevelNew();
            }
            return gl;
        }
    }

}
