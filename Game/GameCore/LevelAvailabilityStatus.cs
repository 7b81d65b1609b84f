/*
 * Records a level's number together with its availability and the stars earned on it.
 */
using UnityEngine;
using GameCore.Enums;

namespace GameCore
{
    public class LevelAvailabilityStatus
    {
        /// <summary>
        /// Stars falls back to PuzzleStar.None when omitted; only Stars can be changed from outside
        /// after construction.
        /// </summary>
        public LevelAvailabilityStatus(int number, LevelAvailability availability, PuzzleStar stars = PuzzleStar.None)
        {
            this.Number = number;
            this.Availability = availability;
            this.Stars = stars;
        }

        public int Number { get; private set; }
        public LevelAvailability Availability { get; private set; }
        public PuzzleStar Stars { get; set; }
    }
}
