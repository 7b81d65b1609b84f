/*
 * Declares the StandartPurpure field item, passing 3 and the parent transform to FieldItem.
 */
using GameCore.Enums;
using UnityEngine;

namespace GameField
{
    public class ItemPurpure : FieldItem
    {
        public ItemPurpure(Transform parent) : base(parent, FieldItems.StandartPurpure, 3)
        {
        }
    }
}
