/*
 * Serializable inspector data linking game types to visuals: FieldItem's constructor picks a
 * MonsterStorageItem by creature type or a BonusStorageItem by bonus type and turns its
 * SpriteStateItem list into one frame set per visual state. NamedStorageItem pairs a name with a
 * prefab.
 */
using System;
using System.Collections.Generic;
using GameCore.Enums;
using GameField;
using UnityEngine;

namespace GameCore.Entities
{
    [Serializable]
    public class MonsterStorageItem
    {
        public FieldItems MonsterType;
        public Sprite IconForStack;
        public List<SpriteStateItem> Sprites;
    }

    [Serializable]
    public class BonusStorageItem
    {
        /// <summary>
        /// Holds a bonus type; matched against FieldItem.ItemBonusType.
        /// </summary>
        public BonusType MonsterType;
        public List<SpriteStateItem> Sprites;
    }

    // the frames of one visual state, as FieldItemMB.Init takes them: (frame delay, frames, play once)
    [Serializable]
    public class SpriteStateItem
    {
        public FieldItemMB.ItemVisualState State;
        public float FrameDelay;
        public Sprite[] Sprites;
        public bool PlayOnce;
    }

    [Serializable]
    public class NamedStorageItem
    {
        public string ItemName;
        public GameObject Prefab;
    }
}
