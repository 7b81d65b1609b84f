/*
 * Empty MonoBehaviour with no members; attaching it adds nothing.
 */
using System;
using GameCore;
using GameCore.Enums;
using GameCore.Tools;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;

public class HoleItemMB : MonoBehaviour {
}
