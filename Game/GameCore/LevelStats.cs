/*
 * Holds per-level counters and a running maximum of chain length, tagged with a level number that
 * is fixed when the object is built.
 */
namespace GameCore
{
    public class LevelStats
    {
        public int TotalCains;
        public int LargestChain;
        public int JewelCaught;
        public int Score;
        public int Moves;
        public float Time;

        public LevelStats(int number)
        {
            LevelNumber = number;
        }

        public int LevelNumber { get; private set; }
        /// <summary>
        /// Keeps the maximum: reports of 3, 7 and 5 leave LargestChain at 7.
        /// </summary>
        public void ReportChainLength(int chainLength)
        {
            if (chainLength > this.LargestChain)
            {
                this.LargestChain = chainLength;
            }
        }
    }
}
