/*
 * Declares the XSmall field item, passing 1 and the parent transform to FieldItem.
 */
using GameCore.Enums;
using UnityEngine;

namespace GameField
{
    public class ItemXSmall : FieldItem
    {
        public ItemXSmall(Transform parent) : base(parent, FieldItems.XSmall, 1)
        {
        }
    }
}
