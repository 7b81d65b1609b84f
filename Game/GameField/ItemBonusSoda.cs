/*
 * Soda super food: kind ActionBonus, size 0, sprites from bonus storage.
 */
using GameCore.Enums;
using UnityEngine;

namespace GameField
{
    public class ItemBonusSoda : FieldItem
    {
        public ItemBonusSoda(Transform parent) : base(parent, FieldItems.ActionBonus, 0, BonusType.Soda)
        {
        }
    }
}
