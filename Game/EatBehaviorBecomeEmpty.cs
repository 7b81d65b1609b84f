/*
 * Tracks an ungrab: while the state plays, LastPosition moves in a straight line from the player's
 * Y at entry to FieldPositionWS, with the tongue hidden and Direction held at UnGrab. On exit it
 * runs at most one queued action from FieldItemMBQueue and releases IsItemBusy.
 */
using GameCore;
using System;
using UnityEngine;

class EatBehaviorBecomeEmpty : StateMachineBehaviour
{
    private bool DqDone { get; set; }
    float playerPosY;
    Action OnEnd;
    private readonly object obj = new object();
    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        EatBehaviorParams.SecondPathPart = false;
        EatBehaviorParams.IsItemBusy = true;
        EatBehaviorParams.LastPositionOverride = true;
        EatBehaviorParams.LastPositionCanBeUsed = true;
        DqDone = false;
        EatBehaviorParams.TongueRender(false);
        EatBehaviorParams.Direction = GameCore.Enums.GrabDirection.UnGrab;
        // Start point of the Lerp, read once so later player movement does not shift the path.
        playerPosY = EatBehaviorParams.Player.transform.position.y;
    }

    // OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        EatBehaviorParams.LastPositionCanBeUsed = true;
        // Lerp clamps t to 0..1, so once normalizedTime passes 1 LastPosition stays at
        // FieldPositionWS. Example: playerPosY -4, FieldPositionWS 2 and time 0.5 give -1.
        EatBehaviorParams.LastPosition = Mathf.Lerp(playerPosY,
            EatBehaviorParams.FieldPositionWS,
            stateInfo.normalizedTime);
        EatBehaviorParams.Direction = GameCore.Enums.GrabDirection.UnGrab;
    }

    // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {

        EatBehaviorParams.LastPositionCanBeUsed = false;
        EatBehaviorParams.LastPositionOverride = false;
        // Only the first queued action runs; any others stay in the queue for a later state exit.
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
        EatBehaviorParams.IsItemBusy = false;
        // Direction is left at UnGrab, while EatBehaviorBecomeFull returns it to Unspecified.
        EatBehaviorParams.Direction = GameCore.Enums.GrabDirection.UnGrab;
        EatBehaviorParams.SecondPathPart = false;
    }
}
