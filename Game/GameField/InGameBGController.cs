/*
 * Picks the level's background and header sprites from an inspector list, or loads them from an
 * asset bundle. Start reads the current level's BackgroundId and assigns that entry's pair to the
 * two renderers, falling back to a random entry when the id is absent or not below the list count.
 * ExtractFile downloads or loads a cached bundle and fetches both sprites by formatted path. It
 * either shows them at once and records them in the static current fields, or only stores them in
 * the static next fields, which all instances share.
 */
using System.Collections;
using System.Collections.Generic;
using GameCore;
using JetBrains.Annotations;
using UnityEngine;

namespace GameField
{
    public class InGameBGController : MonoBehaviour
    {
        [UsedImplicitly] public SpriteRenderer BGMain;
        [UsedImplicitly] public SpriteRenderer BGHeader;
        [UsedImplicitly] public List<BGItem> Backgrounds = new List<BGItem>(5);

        /// <summary>
        /// {0} takes the background number, so bgi 3 gives ".../backgr3.png"; fmtHeader adds
        /// "_header" the same way.
        /// </summary>
        public const string fmt = "assets/textures/gamelevel/ingamebackgrounds/backgr{0}.png";
        public const string fmtHeader = "assets/textures/gamelevel/ingamebackgrounds/backgr{0}_header.png";

        public static Sprite cMainBG;
        public static Sprite cMainBGHeader;
        public static int cLevelNum;

        private static Sprite cNextMainBG;
        private static Sprite cNextMainBGHeader;
        private static int cNextLevelNum;

        [System.Serializable]
        public class BGItem
        {
            public Sprite Main;
            public Sprite Header;
        }

        /// <summary>
        /// Перед запуском сцени завантажуєм фоновий малюнок.
        /// </summary>
        [UsedImplicitly]
        private void Start()
        {
            var bgi = GlobalSettings.LevelManager.CurrentLevel.Settings.BackgroundId;
            // The int overload of Random.Range excludes its upper bound, so with 5 entries an id
            // of 7 picks a random index from 0 to 4.
            var bgitem = Backgrounds[bgi.HasValue && bgi.Value < Backgrounds.Count ? bgi.Value : Random.Range(0, Backgrounds.Count)];

            BGMain.sprite = bgitem.Main;
            BGHeader.sprite = bgitem.Header;
        }

        private IEnumerator ExtractFile(string bundleURL, int version, int bgi, bool save2Next = false)
        {
            // The bundle is not requested until Unity's cache system is ready.
            while (!Caching.ready)
                yield return null;

            using (var www = WWW.LoadFromCacheOrDownload(bundleURL, version))
            {
                yield return www;

                if (www.error != null)
                {
                    // On a download error the coroutine ends silently and the renderers keep their
                    // current sprites.
                    yield break;
                }

                var bundle = www.assetBundle;

                if (!save2Next)
                {
                    cMainBG = bundle.LoadAsset<Sprite>(string.Format(fmt, bgi));
                    cMainBGHeader = bundle.LoadAsset<Sprite>(string.Format(fmtHeader, bgi));
                    cLevelNum = bgi;

                    BGMain.sprite = cMainBG;
                    BGHeader.sprite = cMainBGHeader;
                }
                else
                {
                    cNextMainBG = bundle.LoadAsset<Sprite>(string.Format(fmt, bgi));
                    cNextMainBGHeader = bundle.LoadAsset<Sprite>(string.Format(fmtHeader, bgi));
                    cNextLevelNum = bgi;
                }

                // Passing false frees the bundle but keeps the sprites already loaded from it.
                bundle.Unload(false);
            }
        }
    }
}
