/*
 * Creature of kind BonusAnyColor with size 3, eaten only by larger ones.
 */
using GameCore.Enums;
using UnityEngine;

namespace GameField
{
    public class ItemBonusAnyColor : FieldItem
    {
        public ItemBonusAnyColor(Transform parent) : base(parent, FieldItems.BonusAnyColor, 3)
        {
        }
    }
}
