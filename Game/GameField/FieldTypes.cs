/*
 * Shared field types: the pause contract for scene objects, a value comparer for FieldItems, and a
 * grid coordinate triple.
 */
using System.Collections.Generic;
using GameCore.Enums;

namespace GameField
{
    public interface IPausable
    {
        void Pause();
        void Resume();
    }

    public struct FieldItemsEnumComparer : IEqualityComparer<FieldItems>
    {
        public bool Equals(FieldItems x, FieldItems y)
        {
            return x == y;
        }

        public int GetHashCode(FieldItems obj)
        {
            return (int)obj;
        }
    }
}

namespace GameField.Entities
{
    public struct Coordinates
    {
        public Coordinates(int x, int y, int z)
        {
            // LevelScore reads X as the item's line; the values can't change after construction.
            X = x;
            Y = y;
            Z = z;
        }

        public int X { get; private set; }
        public int Y { get; private set; }
        public int Z { get; private set; }
    }
}
