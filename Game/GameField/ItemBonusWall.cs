/*
 * Blocker of size 0 that can't be grabbed or eaten.
 */
using GameCore.Enums;
using UnityEngine;

namespace GameField
{
    public class ItemBonusWall : FieldItem
    {
        public ItemBonusWall(Transform parent) : base(parent, FieldItems.BonusWall, 0)
        {
        }
    }
}
