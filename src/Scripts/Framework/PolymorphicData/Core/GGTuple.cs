/*
 * Mutable pair of two values; both public fields stay writable after construction.
 */
namespace BrataRen.Framework.PolymorphicData.Core
{
    public class GGTuple<T1, T2>
    {
        public T1 Item1;
        public T2 Item2;

        public GGTuple(T1 item1, T2 item2) {
            Item1 = item1;
            Item2 = item2;
        }
    }
}
