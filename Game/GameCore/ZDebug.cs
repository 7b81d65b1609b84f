/*
 * Keeps static debug settings, a zone-name flag table and a minimum severity, both seeded once by
 * the static constructor, and adds a helper that picks between two callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace GameCore
{
    #region задание уровней debug info и вывод отладки:

    public static class ZDebug
    {
        /// <summary>
        /// Ordered from least to most severe, with Info first.
        /// </summary>
        public enum Sevirity
        {
            Info,
            Log,
            Warning,
            Error,
            Exception
        }

        private static Dictionary<string, bool> DebugZones;
        private static Sevirity minSevirity;

        static ZDebug()
        {
            DebugZones = new Dictionary<string, bool>(10);
            // The "default" zone starts out enabled.
            DebugZones.Add("default", true);
            minSevirity = Sevirity.Info;
        }

        public static void SetMinimalSevirity(Sevirity sevirity)
        {
            minSevirity = sevirity;
        }

        /// <summary>
        /// When the condition is false and actionFalse is null, nothing runs.
        /// </summary>
        public static void IF(bool condition, Action actionTrue, Action actionFalse = null)
        {
            if (condition)
                actionTrue();
            else
            if (actionFalse != null)
                actionFalse();
        }
    }

    #endregion
}
