/*
 * Serializable set of audio clips sharing one volume, default 1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore
{
    [Serializable]
    public class AudioItem
    {
        public List<AudioClip> Audio;
        public float Volume = 1;
    }
}
