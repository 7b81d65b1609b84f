// Stands in for the Unity engine: renderers, sprites, camera and screen; nothing is drawn, values are stored.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object { }
    public class Material : Object { }
    public class Font : Object { }

    public class Renderer : Component
    {
        private static readonly List<string> sortingLayers = new List<string> { "Default" };

        public bool enabled { get; set; } = true;
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }

        public string sortingLayerName
        {
            get => sortingLayerID < sortingLayers.Count ? sortingLayers[sortingLayerID] : "";
            set
            {
                if (!sortingLayers.Contains(value))
                    sortingLayers.Add(value);
                sortingLayerID = sortingLayers.IndexOf(value);
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public static class Screen
    {
        /// <summary>
        /// Unity reports the real display size and has no setters; here the size is a fixed default
        /// that callers can overwrite.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }

    // Orthographic camera looking along +z.
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5;

        public static Camera main
        {
            get
            {
                var go = GameObject.FindGameObjectWithTag("MainCamera");
                var cam = go != null ? go.GetComponent<Camera>() : null;
                return cam != null && cam.enabled ? cam : null;
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var k = orthographicSize / (Screen.height / 2f);
            var c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * k, c.y + (p.y - Screen.height / 2f) * k, c.z + p.z);
        }
    }

    // No asset files in the stand-in.
    public static class Resources
    {
        public static Object Load(string path, Type systemTypeInstance) => null;
    }

    public enum AndroidActivityIndicatorStyle
    {
        DontShow = -1,
        Large = 0
    }

    /// <summary>
    /// These do nothing here, whereas Unity shows and hides the device's activity indicator on iOS
    /// and Android.
    /// </summary>
    public static class Handheld
    {
        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
        public static void StartActivityIndicator() { }
        public static void StopActivityIndicator() { }
    }
}
