/*
 * Keeps one persistent audio manager that plays sound effects and looping background music through
 * two AudioSources, reached through static methods. Awake builds lookup tables from the inspector
 * lists MusicList and EffectsList and subscribes to the music permission event. When playing is
 * turned off, background music fades out, and when it is turned back on, the last track restarts.
 * Effects are rate-limited by a timer that Update advances. Both effects and music pick a random
 * clip when an item lists several.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameCore.Enums;

namespace GameCore
{
    public class SoundManager : MonoBehaviour
    {

        public List<MusicItem> MusicList;
        public List<SoundItem> EffectsList;
        /// <summary>
        /// Built in Awake from EffectsList, keyed by SoundType; ToDictionary throws on a duplicate
        /// key, so each SoundType may appear only once in the list.
        /// </summary>
        Dictionary<Sounds, SoundItem> EffectsDict;
        /// <summary>
        /// Maps each MuisicId to that item's clips, with the same one-entry-per-key rule as
        /// EffectsDict.
        /// </summary>
        Dictionary<int, List<AudioClip>> MuiscDict;
        public AudioSource BackgroundAudioSource;
        public AudioSource EffectsAudioSource;

        private static SoundManager instance = null;

        private Sounds lastPlayed;
        private int lastPlayedMusicId;
        /// <summary>
        /// Seconds since the last effect played; Update adds to it each frame and IntPlaySound sets
        /// it back to 0.
        /// </summary>
        private float dt;
        /// <summary>
        /// The running fade-out coroutine, kept so that a new fade or a new track can halt it
        /// first.
        /// </summary>
        private Coroutine stoppingMusic;

        /// <summary>
        /// Path template that ConvertFromID fills with a track name.
        /// </summary>
        public const string fmt = "assets/music/{0}.mp3";

        static public AudioClip cLast;
        static public int cLastLvlNum;


        // Use this for initialization

        void Awake()
        {

            // Only the first instance to wake survives; any later copy destroys its own GameObject
            // before it builds tables or subscribes.
            if (instance != null && instance != this)
            {
                Destroy(this.gameObject);
                return;
            }
            else
            {
                instance = this;
            }
            DontDestroyOnLoad(this.gameObject);

            EffectsDict = EffectsList.ToDictionary(c => c.SoundType, j => j);
            MuiscDict = MusicList.ToDictionary(c => c.MuisicId, j => j.Audio);

            // OnDestroy removes this handler; a destroyed duplicate never added it, and removing
            // an absent handler has no effect.
            GameSettings.OnAllowedToPlayMusicChanged += GameSettings_OnAllowedToPlayMusicChanged;
        }

        private void OnDestroy()
        {
            GameSettings.OnAllowedToPlayMusicChanged -= GameSettings_OnAllowedToPlayMusicChanged;
        }

        private void GameSettings_OnAllowedToPlayMusicChanged(bool allowToPlayMusic)
        {
            // Turning music off starts the fade; turning it on replays the last id, which
            // IntPlayBG ignores if that id is not in MuiscDict.
            if (!allowToPlayMusic)
                StopBGMusic();
            else if (lastPlayedMusicId >= 0) 
                IntPlayBG(lastPlayedMusicId, true);
        }

        /// <summary>
        /// Null until some SoundManager has run Awake, so every static entry point needs one in the
        /// scene first.
        /// </summary>
        private static SoundManager GetInstance()
        {
            return instance;
        }

        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            dt += Time.deltaTime;
        }

        public static void StopBGMusic()
        {
            GetInstance().IntStopBG();
        }

        public static void UnloadMusicBundles()
        {
            GetInstance().UnloadBundle();
        }

        void IntStopBG()
        {
            // Halts a fade already in progress so that two coroutines never lower the volume
            // together.
            if (stoppingMusic != null)
            {
                StopCoroutine(stoppingMusic);
            }
            stoppingMusic = StartCoroutine(StopBG());
        }

        IEnumerator StopBG()
        {
            while (true)
            {
                // Fades in steps of 0.1 every 0.05 s: from volume 1 this takes about nine or ten
                // steps, roughly half a second, before the source stops.
                yield return new WaitForSeconds(0.05f);
                if (BackgroundAudioSource.volume > 0.1f)
                {
                    BackgroundAudioSource.volume = BackgroundAudioSource.volume - 0.1f;
                }
                else
                {
                    break;
                }
            }
            BackgroundAudioSource.Stop();
            // Restores full volume so the next track does not start quiet.
            BackgroundAudioSource.volume = 1;
        }


        public static void PlaySound(Sounds sound, bool force = false)
        {
            GetInstance().IntPlaySound(sound, force);
        }

        public static void PlaySound(Sounds sound, float delay, bool force = false)
        {
            GetInstance().StartPlaySoundWithDelay(sound, delay, force);
        }

        public static void PlayBGMusic(int id)
        {
            GetInstance().IntPlayBG(id);
        }

        void StartPlaySoundWithDelay(Sounds sound, float delay, bool force = false)
        {
            StartCoroutine(StartSoundWithDelay(sound, delay, force));
        }

        IEnumerator StartSoundWithDelay(Sounds sound, float delay, bool force = false)
        {
            yield return new WaitForSeconds(delay);
            IntPlaySound(sound, force);
        }


        void IntPlaySound(Sounds sound, bool force)
        {
            if (!GameSettings.AllowedToPlayMusic)
                return;

            // Example: a non-forced effect at dt 0.03 is dropped, while one at dt 0.06 plays and
            // resets dt to 0; force skips this check.
            if (dt > 0.05f || force)
            {
                if (EffectsDict.ContainsKey(sound))
                {
                    List<AudioClip> clips = EffectsDict[sound].Audio;
                    var i = 0;
                    // Random.Range with int bounds excludes the upper bound, so any index from 0
                    // to Count-1 can be chosen.
                    if (clips.Count > 1)
                        i = UnityEngine.Random.Range(0, clips.Count);
                    EffectsAudioSource.volume = EffectsDict[sound].Volume;
                    EffectsAudioSource.PlayOneShot(clips[i]);
                    lastPlayed = sound;
                    dt = 0;
                }
            }

        }

        void IntPlayBG(int id, bool restart = false)
        {
            if (!GameSettings.AllowedToPlayMusic)
                return;

            // Halting the fade here stops it from lowering the volume of the new track and from
            // stopping it.
            if (stoppingMusic != null)
            {
                StopCoroutine(stoppingMusic);
            }

            if (MuiscDict.ContainsKey(id))
            {
                
                List<AudioClip> clips = MuiscDict[id];
                var i = 0;
                if (clips.Count > 1)
                {
                    i = UnityEngine.Random.Range(0, clips.Count);
                }
                // The source is always restarted with a freshly chosen clip, even when the same id
                // is already playing.
                BackgroundAudioSource.Stop();
                BackgroundAudioSource.clip = clips[i];
                BackgroundAudioSource.loop = true;
                BackgroundAudioSource.volume = 1;
                BackgroundAudioSource.Play();
                lastPlayedMusicId = id;
                
            }
        }
        public void UnloadBundle()
        {
        }



        /// <summary>
        /// Ids 1–3, 4–6 and 7–9 each share one track name, 10 has its own, and every other id,
        /// including 0 and negatives, falls to the default name.
        /// </summary>
        public static string ConvertFromID(int id)
        {
            switch (id)
            {
                case 1: return (String.Format(SoundManager.fmt, "African_fun_long"));
                case 2: return (String.Format(SoundManager.fmt, "African_fun_long"));
                case 3: return (String.Format(SoundManager.fmt, "African_fun_long"));
                case 4: return (String.Format(SoundManager.fmt, "african_son"));
                case 5: return (String.Format(SoundManager.fmt, "african_son"));
                case 6: return (String.Format(SoundManager.fmt, "african_son"));
                case 7: return (String.Format(SoundManager.fmt, "calypso_cruise"));
                case 8: return (String.Format(SoundManager.fmt, "calypso_cruise"));
                case 9: return (String.Format(SoundManager.fmt, "calypso_cruise"));
                case 10: return (String.Format(SoundManager.fmt, "city_shopping"));
                default: return (String.Format(SoundManager.fmt, "fiesta_siesta"));
            }
        }

        private IEnumerator DownloadAndCache(string bundleURL, int version, Action<AssetBundle> action = null)
        {
            // LoadFromCacheOrDownload needs the cache system ready, so this yields one frame at a
            // time until it is.
            while (!Caching.ready)
                yield return null;

            using (var www = WWW.LoadFromCacheOrDownload(bundleURL, version))
            {
                while (!www.isDone)
                {
                    // Leaves the polling loop as soon as an error appears instead of waiting for
                    // isDone.
                    if (www.error != null)
                        break;
                    yield return null;
                }

                if (www.error != null) yield break;

                var bundle = www.assetBundle;
                if (action != null)
                    action(bundle);
                // Unload(false) releases the bundle but keeps any assets already loaded from it,
                // so the callback must load what it needs before it returns.
                bundle.Unload(false);
            }
        }
    }

    /// <summary>
    /// Serializable so that Unity can edit and save these items in the inspector lists.
    /// </summary>
    [Serializable]
    public class SoundItem : AudioItem
    {
        public Sounds SoundType;
    }

    [Serializable]
    public class MusicItem : AudioItem
    {
        public int MuisicId;
    }
}
