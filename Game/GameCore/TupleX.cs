/*
 * Small immutable pair and triple; the triple derives from the pair, so it can be passed wherever
 * a TupleX<T1, T2> is expected.
 */
namespace GameCore
{
    public class TupleX<T1, T2>
    {
        public TupleX(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public T1 First { get; private set; }
        public T2 Second { get; private set; }
    }

    public class TupleX<T1, T2, T3> : TupleX<T1, T2>
    {
        public TupleX(T1 first, T2 second, T3 third) : base(first, second)
        {
            Third = third;
        }

        public T3 Third { get; private set; }
    }
}
