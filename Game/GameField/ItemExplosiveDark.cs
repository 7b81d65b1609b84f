/*
 * Dark explosive creature of size 4; eats creatures smaller than 4.
 */
using GameCore.Enums;
using UnityEngine;

namespace GameField
{
    public class ItemExplosiveDark : FieldItem
    {
        public ItemExplosiveDark(Transform parent) : base(parent, FieldItems.ExplosiveDark, 4)
        {
        }
    }
}
