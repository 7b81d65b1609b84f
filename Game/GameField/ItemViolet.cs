/*
 * Declares the StandartViolet field item, passing 3 and the parent transform to FieldItem.
 */
using GameCore.Enums;
using UnityEngine;

namespace GameField
{
    public class ItemViolet : FieldItem
    {
        public ItemViolet(Transform parent) : base(parent, FieldItems.StandartViolet, 3)
        {
        }
    }
}
