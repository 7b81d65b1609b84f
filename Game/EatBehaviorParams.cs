/*
 * Static state shared by the tongue state behaviours: the tongue's current and peak scale,
 * LastPosition with its two gate flags, the grab direction, the SecondPathPart phase flag and the
 * queue of actions run when an eat finishes. Reset restores the scale, position, busy and queue
 * fields; Player, TongueCollider, TongueRender, Direction, TongueTouchItem, SecondPathPart,
 * BonusRB and BonusTR keep their values.
 */
using GameCore;
using GameCore.Enums;
using System;
using System.Collections.Generic;
using UnityEngine;

public static class EatBehaviorParams
{
    /// <summary>
    /// Default peak scale; Reset restores this same value.
    /// </summary>
    public static float TongueMaxScaleLocalPoints = 1560;
    public static bool IsItemBusy;
    public static float FieldPositionWS = 0;
    /// <summary>
    /// Each behaviour's exit takes one action from here, except the bonus grab, which drains them
    /// all.
    /// </summary>
    public static Queue<Action> FieldItemMBQueue = new Queue<Action>();
    /// <summary>
    /// Nullable, and Reset sets it to null.
    /// </summary>
    public static float? LastPosition;
    public static bool LastPositionCanBeUsed = false;
    public static bool LastPositionOverride = false;
    public static Transform Player;
    public static BoxCollider2D TongueCollider;
    /// <summary>
    /// Must be assigned before any behaviour that calls it enters, since invoking a null delegate
    /// throws.
    /// </summary>
    public static Action<bool> TongueRender;
    public static GrabDirection Direction;
    public static float TonguelocalScaleY = 0f;
    public static bool TongueTouchItem;
    public static bool SecondPathPart;
    public static int BonusIntersection;
    public static Rigidbody2D BonusRB;
    public static Transform BonusTR;

    public static void Reset()
    {
        TongueMaxScaleLocalPoints = 1560;
        FieldPositionWS = 0;
        IsItemBusy = false;
        LastPosition = null;
        LastPositionCanBeUsed = false;
        LastPositionOverride = false;
        FieldItemMBQueue.Clear();
        TonguelocalScaleY = 0;
        BonusIntersection = 0;
    }
}
