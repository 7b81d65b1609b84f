/*
 * Keeps per-language font lists on a scene object reached through the static instance, which Awake
 * sets, so it is null before that object wakes and points at the last one to wake. Also adds
 * RectTransform helpers that each change one value and keep the rest.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace GameCore
{
    [System.Serializable]
    public class FontCollectionItem
    {
        public Supportedlanguages Lang;
        public Font Font;
        public Material FontMaterial;
    }

    public class FontCollections : MonoBehaviour
    {
        public static FontCollections instance;

        public List<FontCollectionItem> Fonts;
        public List<FontCollectionItem> Fonts2;

        [UsedImplicitly]
        void Awake()
        {
            instance = this;
        }
    }

    public static class RectTransformExtensions
    {
        public static void SetPositionOfPivot(this RectTransform trans, Vector2 newPos)
        {
            trans.localPosition = new Vector3(newPos.x, newPos.y, trans.localPosition.z);
        }

        public static void SetWidth(this RectTransform trans, float newSize)
        {
            // sizeDelta is the width only when the horizontal anchors coincide; with stretched
            // anchors this sets the extra size instead.
            trans.sizeDelta = new Vector2(newSize, trans.sizeDelta.y);
        }

        public static void SetHeight(this RectTransform trans, float newSize)
        {
            trans.sizeDelta = new Vector2(trans.sizeDelta.x, newSize);
        }
    }
}
