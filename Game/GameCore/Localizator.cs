/*
 * Localises one Unity object when it starts, using the language from Localisation. A text view
 * gets a font from the first or second font set, optionally its material, its common string and a
 * per-language font size. A sprite renderer or UI image gets the per-language sprite, and a rect
 * transform can get per-language position and size. Each part runs only when its component and
 * data are assigned.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

/// <summary>
/// Pairs a language with a sprite; lookups take the first entry whose Lang matches.
/// </summary>
[System.Serializable]
public class ImageCollectionItem
{
    public GameCore.Supportedlanguages Lang;
    public Sprite Sprite;
}

/// <summary>
/// Pairs a language with a font size, used only when overrideFontSize is set.
/// </summary>
[System.Serializable]
public class SizeCollectionItem
{
    public GameCore.Supportedlanguages Lang;
    public int Size;
}

/// <summary>
/// Per-language layout values; the two flags choose whether position, size or both are applied.
/// </summary>
[System.Serializable]
public class ObjectSizesCollectionItem
{
    public GameCore.Supportedlanguages Lang;
    public bool OvveridePosXY;
    public bool OvverideWH;
    public float PosX;
    public float PosY;
    public float Width;
    public float Heigh;
}

namespace GameCore
{
    /// <summary>
    /// Fields are set in the Unity inspector; null components and empty lists skip their step.
    /// </summary>
    public class Localizator : MonoBehaviour
    {
        public List<ImageCollectionItem> Images;
        public SpriteRenderer SpriteRenderer;
        public Image Image;

        public Text TextView;
        public RectTransform RectTransform;
        public CommonStrings Strings;
        public bool useSecondFontSet;
        public bool overrideFontSize;
        public bool ignoreFontMaterial;

        public List<SizeCollectionItem> Sizes;
        public List<ObjectSizesCollectionItem> ObjectsSizes;

        /// <summary>
        /// Runs once at start, so a language change afterwards is not reflected.
        /// </summary>
        void Start()
        {
            if (TextView != null)
            {
                // The first font set also applies the font material unless ignoreFontMaterial is
                // set; the second set never changes the material.
                if (!useSecondFontSet)
                {
                    var font = Localisation.GetFont();
                    TextView.font = font.Font;
                    if (!ignoreFontMaterial)
                    {
                        TextView.material = font.FontMaterial;
                    }
                }
                else
                {
                    var font = Localisation.GetFont2();
                    TextView.font = font.Font;    
                }

                // Unknow leaves the text already on the view unchanged.
                if (Strings != CommonStrings.Unknow)
                {
                    TextView.text = Localisation.GetString(Strings);
                }
                // No matching size entry leaves the current font size.
                if (overrideFontSize && Sizes != null && Sizes.Count > 0)
                {
                    var sizecollectionItem = Sizes.FirstOrDefault(c => c.Lang == Localisation.GetCurrentLanguage());
                    if (sizecollectionItem != null)
                    {
                        TextView.fontSize = sizecollectionItem.Size;
                    }
                }
            }

            // The same Images list feeds both the sprite renderer and the UI image, so both get
            // the same sprite when both are assigned.
            if (SpriteRenderer != null && Images != null && Images.Count > 0)
            {
                var sprit = Images.FirstOrDefault(c => c.Lang == Localisation.GetCurrentLanguage());
                if (sprit != null)
                {
                    SpriteRenderer.sprite = sprit.Sprite;
                }
            }

            if (Image != null && Images != null && Images.Count > 0)
            {
                var sprit = Images.FirstOrDefault(c => c.Lang == Localisation.GetCurrentLanguage());
                if (sprit != null)
                {
                    Image.sprite = sprit.Sprite;
                }
            }

            // PosX and PosY go to the pivot position, and Width and Heigh to the rect's width and
            // height.
            if (RectTransform != null && ObjectsSizes != null && ObjectsSizes.Count > 0)
            {
                var objectSizesItem = ObjectsSizes.FirstOrDefault(c => c.Lang == Localisation.GetCurrentLanguage());
                if (objectSizesItem != null)
                {
                    if (objectSizesItem.OvveridePosXY)
                    {
                        RectTransform.SetPositionOfPivot(new Vector2(objectSizesItem.PosX, objectSizesItem.PosY));        

                    }

                    if (objectSizesItem.OvverideWH)
                    {
                        RectTransform.SetWidth(objectSizesItem.Width);
                        RectTransform.SetHeight(objectSizesItem.Heigh);
                    }
                }
            }
        }
        
    }
}
