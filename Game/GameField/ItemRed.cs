/*
 * Declares the SmallRed field item, passing 2 and the parent transform to FieldItem.
 */
using GameCore.Enums;
using UnityEngine;

namespace GameField
{
    public class ItemRed : FieldItem
    {
        public ItemRed(Transform parent) : base(parent, FieldItems.SmallRed, 2)
        {
        }
    }
}
