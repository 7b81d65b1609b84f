// Stands in for the Unity engine: WWW, Caching and AssetBundle, reached only from dead code; they load nothing.
using System;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        public bool isDone => true;
        public string error => "no network in the stand-in";
        public AssetBundle assetBundle => null;

        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW();

        public void Dispose() { }
    }

    public static class Caching
    {
        public static bool ready => true;
    }

    public class AssetBundle : Object
    {
        public T LoadAsset<T>(string name) where T : Object => null;
        public void Unload(bool unloadAllLoadedObjects) { }
    }
}
