/*
 * Animates the tongue while grabbing into a full state. It shows the tongue, forces the player
 * sprite unflipped, and stretches TonguelocalScaleY from 1 to TongueMaxScaleLocalPoints over the
 * first half of normalized time and back in the second. During the second half it sets Direction
 * to Grab and publishes a world Y through LastPosition. On exit it runs at most one queued action,
 * resets the scale to 1, hides the tongue, sets Direction to Unspecified and restores the saved
 * flip.
 */
using GameCore;
using System;
using UnityEngine;

public class EatBehaviorBecomeFull : StateMachineBehaviour
{
    bool IsPlayerGoReversed;
    private Action OnEnd = null;
    private readonly object obj = new object();
    private bool DqDone { get; set; }
    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        EatBehaviorParams.IsItemBusy = true;
        EatBehaviorParams.LastPositionOverride = true;
        EatBehaviorParams.TongueRender(true);
        DqDone = false;
        // Saved before flipX is forced off just below, and put back in OnStateExit.
        IsPlayerGoReversed = GlobalSettings.Player.PlayerGOSR.flipX;
        ZDebug.IF(GlobalSettings.Player.PlayerGOSR.flipX, () =>
        {

        });
        GlobalSettings.Player.PlayerGOSR.flipX = false;
    }

    // OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Reset each frame so SecondPathPart is true only while the retract half runs.
        EatBehaviorParams.SecondPathPart = false;
        float newScaleLocal = 1;
        if (stateInfo.normalizedTime < 0.5f)
        {
            // Example: at normalizedTime 0.25 with the default peak 1560 the scale is 1 + 1559 *
            // 0.5 = 780.5.
            newScaleLocal = Mathf.Lerp(1, EatBehaviorParams.TongueMaxScaleLocalPoints, stateInfo.normalizedTime * 2);
            EatBehaviorParams.LastPositionCanBeUsed = false;
        }
        else
        {
            EatBehaviorParams.SecondPathPart = true;
            newScaleLocal = Mathf.Lerp(EatBehaviorParams.TongueMaxScaleLocalPoints, 1, (stateInfo.normalizedTime - 0.5f) * 2);
            EatBehaviorParams.Direction = GameCore.Enums.GrabDirection.Grab;
            EatBehaviorParams.LastPositionCanBeUsed = true;
            EatBehaviorParams.LastPositionOverride = true;
            // Converts the current retract scale to a world Y for code that reads LastPosition
            // while LastPositionCanBeUsed is true.
            EatBehaviorParams.LastPosition = TongueMath.TongueLocalScaleToWorldY(newScaleLocal);
        }
        EatBehaviorParams.TonguelocalScaleY = newScaleLocal;
    }

    // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        EatBehaviorParams.LastPositionCanBeUsed = false;
        EatBehaviorParams.LastPositionOverride = false;
        // Only the first queued action is run; a failed Dequeue is caught and leaves OnEnd null.
        if (!DqDone)
        {
            lock (obj)
            {
                if (EatBehaviorParams.FieldItemMBQueue.Count > 0)
                {
                    try
                    {
                        OnEnd = EatBehaviorParams.FieldItemMBQueue.Dequeue();
                    }
                    catch (InvalidOperationException iOE)
                    {
                        string msg = iOE.Message;
                    }
                }
            }
            DqDone = true;
            if (OnEnd != null)
            {
                OnEnd.Invoke();
            }
            OnEnd = null;
        }
        // The tongue goes back to rest scale before it is hidden.
        EatBehaviorParams.TonguelocalScaleY = 1;
        EatBehaviorParams.TongueRender(false);
        EatBehaviorParams.IsItemBusy = false;
        EatBehaviorParams.Direction = GameCore.Enums.GrabDirection.Unspecified;
        EatBehaviorParams.SecondPathPart = false;
        GlobalSettings.Player.PlayerGOSR.flipX = IsPlayerGoReversed;
    }
}
