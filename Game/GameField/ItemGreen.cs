/*
 * Declares the SmallGreen field item, passing 2 and the parent transform to FieldItem.
 */
using GameCore.Enums;
using UnityEngine;

namespace GameField
{
    public class ItemGreen : FieldItem
    {
        public ItemGreen(Transform parent) : base(parent, FieldItems.SmallGreen, 2)
        {
        }
    }
}
