/*
 * Builds the plain creature or blocker for a FieldItems value. ActionBonus super foods are not
 * built here, so asking for one throws ArgumentOutOfRangeException, as does any value outside the
 * enum.
 */
using System;
using GameCore.Enums;
using UnityEngine;

namespace GameField
{
    public static class FieldItemFactory
    {
        /// <summary>
        /// Each call returns a new item whose scene object is already parented under parent.
        /// </summary>
        public static FieldItem GetItemByType(FieldItems itemType, Transform parent)
        {
            switch (itemType)
            {
                case FieldItems.XSmall:
                    return new ItemXSmall(parent);
                case FieldItems.SmallRed:
                    return new ItemRed(parent);
                case FieldItems.SmallGreen:
                    return new ItemGreen(parent);
                case FieldItems.StandartViolet:
                    return new ItemViolet(parent);
                case FieldItems.StandartPurpure:
                    return new ItemPurpure(parent);
                case FieldItems.BonusAnyColor:
                    return new ItemBonusAnyColor(parent);
                case FieldItems.ExplosiveDark:
                    return new ItemExplosiveDark(parent);
                case FieldItems.BonusWall:
                    return new ItemBonusWall(parent);
                default:
                    throw new ArgumentOutOfRangeException("itemType", itemType, null);
            }
        }
    }
}
