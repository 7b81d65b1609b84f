/*
 * A List whose own Add skips null items; because Add is hidden with new and not overridden, calls
 * through a List<T> or IList<T> reference, AddRange and the copying constructor still keep nulls.
 */
using System.Collections;
using System.Collections.Generic;

namespace GameCore.Tools
{
    public class NotEmptyList<T> : List<T> where T : class
    {
        public NotEmptyList() : base() { }

        public NotEmptyList(IEnumerable<T> collection) : base(collection) { }

        public NotEmptyList(int capacity) : base(capacity) { }

        public new void Add(T item)
        {
            if (item != null)
                base.Add(item);
        }
    }
}
