/*
 * Picks a random line-generation pattern for a given field width and type variation from a fixed
 * table. The static constructor fills the public Patterns list once. Each request clamps the
 * width, takes the matching patterns for that width and variation, sorts them by Chance and caches
 * that list under a combined integer key. It then draws a number from a shared Random and walks
 * the cumulative chances to choose one pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameCore
{
    /// <summary>
    /// Selection goes Patterns, then a filtered and sorted list in patternsCache, then one weighted
    /// draw; the cache is never cleared.
    /// </summary>
    public static class LineGenerationPatterns
    {
        static LineGenerationPatterns()
        {
            // One cached list is built per distinct width and variation key, so each filter and
            // sort runs once per key.
            patternsCache = new Dictionary<int, List<LineGenerationPattern>>(10);
            Patterns = new List<LineGenerationPattern>(38);
            // In every entry the byte array's length equals the first argument and its values add
            // up to the second; in each group sharing those two arguments the third arguments
            // total 100, except the group with 3 and 4, which totals 95.
            Patterns.Add(new LineGenerationPattern(3, 3, 10, new byte[3] { 3, 0, 0 }));
            Patterns.Add(new LineGenerationPattern(3, 3, 45, new byte[3] { 2, 1, 0 }));
            Patterns.Add(new LineGenerationPattern(3, 3, 45, new byte[3] { 1, 1, 1 }));
            Patterns.Add(new LineGenerationPattern(3, 4, 75, new byte[3] { 1, 1, 2 }));
            Patterns.Add(new LineGenerationPattern(3, 4, 10, new byte[3] { 2, 2, 0 }));
            Patterns.Add(new LineGenerationPattern(3, 4, 5, new byte[3] { 3, 1, 0 }));
            Patterns.Add(new LineGenerationPattern(3, 4, 5, new byte[3] { 4, 0, 0 }));
            Patterns.Add(new LineGenerationPattern(3, 5, 71, new byte[3] { 2, 2, 1 }));
            Patterns.Add(new LineGenerationPattern(3, 5, 20, new byte[3] { 3, 2, 0 }));
            Patterns.Add(new LineGenerationPattern(3, 5, 3, new byte[3] { 3, 2, 0 }));
            Patterns.Add(new LineGenerationPattern(3, 5, 3, new byte[3] { 4, 1, 0 }));
            Patterns.Add(new LineGenerationPattern(3, 5, 3, new byte[3] { 5, 0, 0 }));
            Patterns.Add(new LineGenerationPattern(3, 6, 20, new byte[3] { 2, 2, 2 }));
            Patterns.Add(new LineGenerationPattern(3, 6, 70, new byte[3] { 3, 2, 1 }));
            Patterns.Add(new LineGenerationPattern(3, 6, 2, new byte[3] { 3, 3, 0 }));
            Patterns.Add(new LineGenerationPattern(3, 6, 2, new byte[3] { 4, 2, 0 }));
            Patterns.Add(new LineGenerationPattern(3, 6, 2, new byte[3] { 4, 1, 1 }));
            Patterns.Add(new LineGenerationPattern(3, 6, 2, new byte[3] { 5, 1, 0 }));
            Patterns.Add(new LineGenerationPattern(3, 6, 2, new byte[3] { 6, 0, 0 }));
            Patterns.Add(new LineGenerationPattern(4, 6, 21, new byte[4] { 2, 2, 2, 0 }));
            Patterns.Add(new LineGenerationPattern(4, 6, 36, new byte[4] { 3, 2, 1, 0 }));
            Patterns.Add(new LineGenerationPattern(4, 6, 15, new byte[4] { 3, 3, 0, 0 }));
            Patterns.Add(new LineGenerationPattern(4, 6, 7, new byte[4] { 4, 2, 0, 0 }));
            Patterns.Add(new LineGenerationPattern(4, 6, 7, new byte[4] { 4, 1, 1, 0 }));
            Patterns.Add(new LineGenerationPattern(4, 6, 2, new byte[4] { 5, 1, 0, 0 }));
            Patterns.Add(new LineGenerationPattern(4, 6, 2, new byte[4] { 6, 0, 0, 0 }));
            Patterns.Add(new LineGenerationPattern(4, 6, 10, new byte[4] { 3, 1, 1, 1 }));
            Patterns.Add(new LineGenerationPattern(5, 6, 9, new byte[5] { 2, 2, 2, 0, 0 }));
            Patterns.Add(new LineGenerationPattern(5, 6, 6, new byte[5] { 3, 1, 1, 1, 0 }));
            Patterns.Add(new LineGenerationPattern(5, 6, 73, new byte[5] { 3, 2, 1, 0, 0 }));
            Patterns.Add(new LineGenerationPattern(5, 6, 3, new byte[5] { 3, 3, 0, 0, 0 }));
            Patterns.Add(new LineGenerationPattern(5, 6, 2, new byte[5] { 4, 2, 0, 0, 0 }));
            Patterns.Add(new LineGenerationPattern(5, 6, 2, new byte[5] { 4, 1, 1, 0, 0 }));
            Patterns.Add(new LineGenerationPattern(5, 6, 1, new byte[5] { 5, 1, 0, 0, 0 }));
            Patterns.Add(new LineGenerationPattern(5, 6, 1, new byte[5] { 6, 0, 0, 0, 0 }));
            Patterns.Add(new LineGenerationPattern(5, 6, 3, new byte[5] { 2, 1, 1, 1, 1 }));
            Patterns.Add(new LineGenerationPattern(6, 6, 10, new byte[6] { 2, 1, 1, 1, 1, 0 }));
            Patterns.Add(new LineGenerationPattern(6, 6, 19, new byte[6] { 2, 2, 2, 0, 0, 0 }));
            Patterns.Add(new LineGenerationPattern(6, 6, 15, new byte[6] { 3, 1, 1, 1, 0, 0 }));
            Patterns.Add(new LineGenerationPattern(6, 6, 30, new byte[6] { 3, 2, 1, 0, 0, 0 }));
            Patterns.Add(new LineGenerationPattern(6, 6, 10, new byte[6] { 3, 3, 0, 0, 0, 0 }));
            Patterns.Add(new LineGenerationPattern(6, 6, 5, new byte[6] { 4, 2, 0, 0, 0, 0 }));
            Patterns.Add(new LineGenerationPattern(6, 6, 5, new byte[6] { 4, 1, 1, 0, 0, 0 }));
            Patterns.Add(new LineGenerationPattern(6, 6, 2, new byte[6] { 5, 1, 0, 0, 0, 0 }));
            Patterns.Add(new LineGenerationPattern(6, 6, 2, new byte[6] { 6, 0, 0, 0, 0, 0 }));
            Patterns.Add(new LineGenerationPattern(6, 6, 2, new byte[6] { 1, 1, 1, 1, 1, 1 }));
        }

        /// <summary>
        /// A key's cached list is built from whatever Patterns holds at its first request, so
        /// entries added or removed later do not reach keys already cached.
        /// </summary>
        public static List<LineGenerationPattern> Patterns;

        public static LineGenerationPattern SelectRandomPatternsByFieldWidthAndVariation(byte variation, byte width)
        {
            // Widths above 6 use the width-6 patterns; a width below every MinLines in the table
            // gives an empty list.
            int mwidth = (width > 6 ? 6 : width);
            List<LineGenerationPattern> result;
            // Example: width 8 with variation 2 is clamped to 6, giving key 602; keys stay
            // distinct only while variation is below 100.
            int cachekey = mwidth * 100 + variation;
            if (!patternsCache.TryGetValue(cachekey, out result))
            {
                // OrderBy is a stable sort, so entries with equal Chance keep their table order in
                // the cumulative walk.
                result =
                    Patterns.Where(pattern => (pattern.MinLines == mwidth && pattern.TypeVariation == variation))
                        .OrderBy(c => c.Chance)
                        .ToList();
                patternsCache[cachekey] = result;
            }

            // Random.Next excludes its upper bound, so num is an integer from 1 to 99.
            double num = rnd.Next(1, 100);

            short sum = 0;
            // Cumulative walk example: chances 10, 45, 45 give running sums 10, 55, 100, so num 30
            // returns the second pattern and num 99 the third.
            for (int i = 0; i < result.Count; i++)
            {
                sum += result[i].Chance;
                if (num <= sum)
                    return result[i];
            }

            // Reached only when the chances sum below num, as in a group totalling 95 with num 96
            // to 99; an empty list makes this index -1 and throws ArgumentOutOfRangeException.
            return result[result.Count - 1];
        }

        private static Dictionary<int, List<LineGenerationPattern>> patternsCache;
        private static readonly Random rnd = new Random();
    }
}
