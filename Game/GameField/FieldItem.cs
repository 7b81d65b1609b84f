/*
 * Base of every field item: the constructor builds its scene object, sprite renderer and
 * FieldItemMB, giving the latter one frame set per visual state. The droppable bonus and infection
 * setters tell FieldItemMB about each change; the other properties are flags and counters set
 * during field processing. CanBeEatenBy applies the size rule, and IsItemStillProcessing reports
 * whether the item is moving or has a consume or explosion pending.
 */
using System.Collections.Generic;
using System.Linq;
using GameCore;
using GameCore.Entities;
using GameCore.Enums;
using UnityEngine;

namespace GameField
{
    public abstract class FieldItem
    {
        // Who eats whom: a creature eats only smaller ones, colour does not matter
        private readonly byte size;
        private BonusType containsDroppableBonus;
        private bool illItem;

        protected FieldItem(Transform parent, FieldItems itemType, byte size, BonusType itemBonusType = BonusType.NotBonus)
        {
            ItemType = itemType;
            ItemBonusType = itemBonusType;
            this.size = size;

            // Bonus items take sprites by bonus type and others by creature type; First throws if
            // storage has no match.
            List<SpriteStateItem> sprites = itemBonusType == BonusType.NotBonus
                ? GlobalSettings.MonsterStorageStatic.First(c => c.MonsterType == itemType).Sprites
                : GlobalSettings.BonusStorageStatic.First(c => c.MonsterType == itemBonusType).Sprites;

            // Named after the concrete class and placed under parent, keeping its local
            // coordinates.
            GO = new GameObject(GetType().Name);
            GO.transform.SetParent(parent, false);
            GetSpriteRenderer = GO.AddComponent<SpriteRenderer>();
            GetSpriteRenderer.sortingLayerName = "Monsters";
            GOClass = GO.AddComponent<FieldItemMB>();
            // ToDictionary throws if two entries share a state.
            GOClass.Init(this, sprites.ToDictionary(
                s => s.State,
                s => new TupleX<float, Sprite[], bool>(s.FrameDelay, s.Sprites, s.PlayOnce),
                new FieldItemMB.ItemVisualStateEnumComparer()));
        }

        public FieldItems ItemType { get; private set; }

        public BonusType ItemBonusType { get; private set; }

        public GameObject GO { get; private set; }

        public FieldItemMB GOClass { get; private set; }

        public SpriteRenderer GetSpriteRenderer { get; private set; }

        public BonusType ContainsDroppableBonus
        {
            get { return containsDroppableBonus; }
            set
            {
                // Notified with the old and the new value before the store, so FieldItemMB can
                // tell what changed.
                GOClass.OnContainsBonusChanged(containsDroppableBonus, value);
                containsDroppableBonus = value;
            }
        }

        public bool IllItem
        {
            get { return illItem; }
            set
            {
                GOClass.OnIllItemChanged(illItem, value);
                illItem = value;
            }
        }

        public int IllSpreadDelay { get; set; }

        // Creatures eaten: 2 pops it; a full one (1) counts as two for its eater
        public int FoodLevel { get; set; }

        public int ChainNumber { get; set; }

        public int DelayBeforeExplosion { get; set; }

        public bool ReadyToConsume { get; set; }

        public bool ReadyToExplode { get; set; }

        public bool ReadyToConsumeFood { get; set; }

        public bool ReadyToFall { get; set; }

        public bool ChainExplode { get; set; }

        public bool IgnoreChain { get; set; }

        public bool FoodChainHost { get; set; }

        public bool FirstInChainExplosion { get; set; }

        // Blockers can't be grabbed
        public bool CanBeMooved
        {
            get { return ItemType != FieldItems.BonusWall; }
        }

        /// <summary>
        /// Strictly larger eats smaller: size 4 eats 3, but two size-3 creatures can't eat each
        /// other. A null eater or a wall as food always gives false.
        /// </summary>
        public bool CanBeEatenBy(FieldItem other)
        {
            if (other == null || ItemType == FieldItems.BonusWall)
            {
                return false;
            }

            // Super food can be spit at any creature
            return ItemType == FieldItems.ActionBonus || other.size > size;
        }

        public bool IsItemStillProcessing()
        {
            // Moving, or any pending consume or explode flag, counts as still processing;
            // ReadyToFall does not.
            return GOClass.IsMooving || ReadyToConsume || ReadyToConsumeFood || ReadyToExplode || ChainExplode;
        }
    }
}
