using GameCore.Enums;
using GameCore.Tools;
using JetBrains.Annotations;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// Pattern for use in <see cref="LineGenerationController"/> to generate specific item lines.
    /// </summary>
    public class LineGenerationPattern
    {

        /// <summary>
        /// Creates an instance of <see cref="LineGenerationPattern"/>.
        /// </summary>
        /// <param name="chance">Chance to generate pattern</param>
        /// <param name="pattern">Sequence of items in line.</param>
        public LineGenerationPattern(byte variation, byte minLines, byte chance, [NotNull] byte[] pattern)
        {
            this.TypeVariation = variation;
            this.MinLines = minLines;
            // The array is kept by reference, not copied, so the caller's later edits to it change
            // this pattern.
            this.Pattern = pattern;
            this.Chance = chance;
        }

        /// <summary>
        /// Setters are private, so these values are fixed once constructed and limited to 0–255 by
        /// the byte type.
        /// </summary>
        public byte TypeVariation { get; private set; }
        public byte MinLines { get; private set; }
        public byte Chance { get; private set; }

        public byte[] Pattern { get; private set; }
    }
}
