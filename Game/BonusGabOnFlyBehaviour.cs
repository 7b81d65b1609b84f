/*
 * Drives the tongue while it grabs a falling bonus, as an Animator state behaviour that reads and
 * writes the shared static EatBehaviorParams. On enter it clears the shared flags, saves the
 * player sprite's flip and picks a lookahead count from the state's speed. In the first half of
 * normalized time it aims the tongue's peak scale at where the bonus body is predicted to be and
 * stretches toward it. In the second half it pulls back and publishes the tongue tip's world Y as
 * LastPosition. A full-length exit runs every queued action in FieldItemMBQueue, hides the tongue,
 * ends the bonus eat and restores the flip.
 */
using GameCore;
using GameCore.Enums;
using System;
using UnityEngine;

public class BonusGabOnFlyBehaviour : StateMachineBehaviour
{
    private bool reentred = false;
    /// <summary>
    /// Lock held around each check-and-dequeue of the shared queue in OnStateExit; the dequeued
    /// action is invoked after the lock is released.
    /// </summary>
    private readonly object obj = new object();
    /// <summary>
    /// Set once the exit drain has run; cleared on each state enter.
    /// </summary>
    private bool DqDone { get; set; }
    /// <summary>
    /// Hash of the MissingBonus animator bool, shared by all instances and computed on the first
    /// enter; -1 marks it as not yet computed.
    /// </summary>
    static int missbonusHash = -1;
    /// <summary>
    /// Limits the mid-retract MissingBonus write to one per state visit.
    /// </summary>
    bool once = false;
    /// <summary>
    /// Lookahead frame count used by CheckPosition; replaced on every enter by GetMovesCount.
    /// </summary>
    int moves = 9;
    /// <summary>
    /// Counts CheckPosition calls since enter, so the factor moves - currentMove drops by one each
    /// extending frame.
    /// </summary>
    int currentMove;
    Action OnEnd;
    /// <summary>
    /// Sprite flip at enter; OnStateUpdate forces flipX off every frame and OnStateExit puts this
    /// value back.
    /// </summary>
    bool IsPlayerGoReversed;

    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (missbonusHash < 0)
        {
            missbonusHash = Animator.StringToHash("MissingBonus");
        }
        // Clear shared tongue flags left by earlier eats before this grab starts.
        EatBehaviorParams.SecondPathPart = false;
        reentred = true;
        EatBehaviorParams.LastPositionOverride = true;
        EatBehaviorParams.BonusIntersection = 0;
        EatBehaviorParams.TongueRender(true);
        DqDone = false;
        GlobalSettings.Player.BeginEatBonus();
        // Clear MissingBonus so a miss from an earlier grab does not carry into this one.
        animator.SetBool(missbonusHash, false);
        once = false;
        IsPlayerGoReversed = GlobalSettings.Player.PlayerGOSR.flipX;
        ZDebug.IF(GlobalSettings.Player.PlayerGOSR.flipX, () =>
        {

        });
        moves = GetMovesCount(stateInfo);
        currentMove = 0;
    }

    /// <summary>
    /// The speed is truncated to int, so 1.5 gives 15 moves, 0.5 becomes 0 and falls to the default
    /// 9, and any value from 5 up also gives 9.
    /// </summary>
    private int GetMovesCount(AnimatorStateInfo stateInfo)
    {
        switch ((int)stateInfo.speed)
        {
            case 1:
                return 15;
            case 2:
                return 7;
            case 3:
                return 5;
            case 4:
                return 3;
            default:
                return 9;
        }
    }

    // OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        GlobalSettings.Player.PlayerGOSR.flipX = false;
        ZDebug.IF(stateInfo.normalizedTime > 0.4f, () =>
        {
        });

        float newScaleLocal = 1f;

        // Extend phase: normalizedTime * 2 maps 0..0.5 onto 0..1, so at 0.25 the scale is halfway
        // from 1 to the peak.
        if (stateInfo.normalizedTime <= 0.5f)
        {
            // Runs before the Lerp so the peak scale already points at the bonus's predicted
            // height this frame.
            CheckPosition(stateInfo.normalizedTime * 2);
            newScaleLocal = Mathf.Lerp(1f, EatBehaviorParams.TongueMaxScaleLocalPoints, stateInfo.normalizedTime * 2);
            EatBehaviorParams.LastPositionCanBeUsed = false;
        }
        else
        {
            EatBehaviorParams.SecondPathPart = true;
            // Retract phase: (normalizedTime - 0.5) * 2 maps 0.5..1 onto 0..1, so at 0.75 the
            // scale is halfway back to 1.
            newScaleLocal = Mathf.Lerp(EatBehaviorParams.TongueMaxScaleLocalPoints, 1, (stateInfo.normalizedTime - 0.5f) * 2);
            EatBehaviorParams.LastPositionCanBeUsed = true;
            EatBehaviorParams.LastPositionOverride = true;
            EatBehaviorParams.LastPosition = TongueMath.TongueLocalScaleToWorldY(newScaleLocal);
            // Past 0.8, MissingBonus is set true if nothing has been touched yet; OnStateExit
            // writes it again from the final touch flag.
            if (!once && stateInfo.normalizedTime > .8f)
            {
                once = true;
                animator.SetBool(missbonusHash, !EatBehaviorParams.TongueTouchItem);
            }
        }
        ZDebug.IF(stateInfo.normalizedTime > 0.4f, () =>
        {
        });
        EatBehaviorParams.TonguelocalScaleY = newScaleLocal;
    }

    /// <summary>
    /// Predicts the bonus's Y after the remaining lookahead frames and turns it into a tongue peak
    /// scale. Example: moves 9, currentMove 0, velocity.y -2 and deltaTime 0.02 give an offset of
    /// -0.36; the next frame uses a factor of 8. Only Y is converted, so X is set to 0.
    /// </summary>
    private void CheckPosition(float t)
    {
        // With no bonus body the previous peak scale is kept.
        if (EatBehaviorParams.BonusRB == null)
            return;
        var offset = EatBehaviorParams.BonusRB.velocity * Time.deltaTime * (moves - currentMove);
        var targetPosition = new Vector2(0, EatBehaviorParams.BonusTR.position.y) + offset;
        EatBehaviorParams.TongueMaxScaleLocalPoints = TongueMath.WorldYToTongueLocalScale(targetPosition.y);
        currentMove++;
    }

    // OnStateExit is called when a transition ends and the state machine finishes evaluating this state 
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // An exit before the animation reaches its end skips all of the cleanup below.
        if (stateInfo.normalizedTime < 1)
            return;
        EatBehaviorParams.LastPositionCanBeUsed = false;
        EatBehaviorParams.LastPositionOverride = false;
        if (!DqDone)
        {
            // Dequeues one action per pass under the lock, runs it outside the lock and loops
            // until the queue is empty, so all queued actions run here.
            while (true)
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
                    else
                    {
                        break;
                    }
                }
                DqDone = true;
                if (OnEnd != null)
                {
                    OnEnd.Invoke();
                }
                // Cleared so that a failed Dequeue on the next pass cannot run the same action
                // again.
                OnEnd = null;
            }
        }
        EatBehaviorParams.TonguelocalScaleY = 1;
        EatBehaviorParams.TongueRender(false);
        GlobalSettings.Player.EndEatBonus();
        EatBehaviorParams.SecondPathPart = false;
        // Sets MissingBonus from the final touch flag, then clears that flag for the next grab.
        animator.SetBool(missbonusHash, !EatBehaviorParams.TongueTouchItem);
        EatBehaviorParams.TongueTouchItem = false;
        GlobalSettings.Player.PlayerGOSR.flipX = IsPlayerGoReversed;
    }
}
