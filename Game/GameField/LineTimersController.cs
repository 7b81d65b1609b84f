using System.Linq;

namespace GameField
{
    // One timer a line: a line may drop new creatures once its timer reaches the level's drop interval
    public class LineTimersController
    {
        /// <summary>
        /// One elapsed-time value per line, in the same units as the deltaTime passed to
        /// TimersOneTick.
        /// </summary>
        private readonly float[] timers;
        private readonly float delay;

        public LineTimersController(byte gameLines, float delayBeforeGenerateNewItems)
        {
            timers = new float[gameLines];
            delay = delayBeforeGenerateNewItems;
        }

        public void TimersOneTick(float deltaTime)
        {
            for (int i = 0; i < timers.Length; i++)
            {
                timers[i] += deltaTime;
            }
        }

        /// <summary>
        /// line must be in 0..gameLines-1.
        /// </summary>
        public bool IsTimeForLine(int line)
        {
            return timers[line] >= delay;
        }

        public bool IsTimeForAllLines()
        {
            return timers.All(t => t >= delay);
        }

        public void ResetLineTimer(int line)
        {
            timers[line] = 0;
        }

        public void ResetLineTimers()
        {
            for (int i = 0; i < timers.Length; i++)
            {
                timers[i] = 0;
            }
        }

        // After a drop the lines go on together: all wait as long as the latest one
        public void SyncLineTimers()
        {
            // For example, {0.4, 1.2, 0.9} becomes {0.4, 0.4, 0.4}. Min throws on an empty array,
            // so this needs at least one line.
            float min = timers.Min();
            for (int i = 0; i < timers.Length; i++)
            {
                timers[i] = min;
            }
        }
    }
}
