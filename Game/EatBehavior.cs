/*
 * Animates the tongue during a plain eat state by setting the tongue transform's scale directly,
 * where the other tongue behaviours publish EatBehaviorParams.TonguelocalScaleY instead. The first
 * half of normalized time stretches the tongue from scale 1 to TongueMaxScaleLocalPoints and the
 * second half pulls it back, while LastPosition is set each frame from a screen point converted to
 * world Y. When IsFull is true the tongue stays at scale 1 and the first queued action runs during
 * the retract half; otherwise it runs on exit. IsItemBusy stays set for the whole state.
 */
using GameCore;
using System;
using UnityEngine;

public class EatBehavior : StateMachineBehaviour
{
    Transform tongue;
    Transform player;
    Vector2 tonguePosition;
    Vector2 tongueInitialPosition;
    bool IsFull;
    Action OnEnd;
    object obj = new object();
    private bool DqDone { get; set; }
    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        EatBehaviorParams.SecondPathPart = false;
        EatBehaviorParams.IsItemBusy = true;

        // Throws if no object carries the Player1 tag, because FindGameObjectWithTag then returns
        // null.
        player = GameObject.FindGameObjectWithTag("Player1").transform;
        // GetComponentsInChildren includes the player's own transform at index 0, so index 2
        // depends on the child order in the hierarchy.
        tongue = player.GetComponentsInChildren<Transform>()[2];
        tongueInitialPosition = tongue.localPosition;
        tonguePosition = tongue.localPosition;
        // IsFull is true when the BecomeFull animator bool is false.
        IsFull = !animator.GetBool("BecomeFull");
        if (IsFull)
        {
            EatBehaviorParams.LastPositionCanBeUsed = true;
        }
        EatBehaviorParams.LastPositionOverride = true;
        EatBehaviorParams.TongueTouchItem = false;
        DqDone = false;
    }

    // OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        float newScaleLocal = 1;
        float yPoint = 0;
        if (stateInfo.normalizedTime < 0.5f)
        {
            newScaleLocal = Mathf.Lerp(1, EatBehaviorParams.TongueMaxScaleLocalPoints, stateInfo.normalizedTime * 2);

            if (IsFull)
            {
                // In this case the tongue is held at scale 1 for the whole state.
                newScaleLocal = 1f;
                EatBehaviorParams.LastPositionCanBeUsed = true;
                yPoint = 5.5f;
            }
            else
            {
                EatBehaviorParams.LastPositionCanBeUsed = false;
            }
            // Screen Y is (scale + 500) scaled from a 1920-pixel reference height; at scale 1 on a
            // 1080-pixel screen that is 501 * 0.5625 ≈ 281.8, at depth 30 from the main camera.
            EatBehaviorParams.LastPosition = Camera.main
                .ScreenToWorldPoint(new Vector3(player.position.x, (newScaleLocal + 500) *
                (Screen.height / 1920f), 30)).y;
        }
        else
        {
            newScaleLocal = Mathf.Lerp(EatBehaviorParams.TongueMaxScaleLocalPoints, 1, (stateInfo.normalizedTime - 0.5f) * 2);

            if (IsFull)
            {
                newScaleLocal = 1f;
                EatBehaviorParams.LastPositionCanBeUsed = false;
                EatBehaviorParams.LastPositionOverride = false;
                var isBrokePlayer = false;
                // At most one action is taken from the queue per state visit, since DqDone is set
                // as soon as it runs.
                if (!DqDone && EatBehaviorParams.FieldItemMBQueue.Count > 0)
                {
                    OnEnd = EatBehaviorParams.FieldItemMBQueue.Dequeue();
                    isBrokePlayer = true;
                }
                if (OnEnd != null && !DqDone)
                {
                    DqDone = true;
                    OnEnd.Invoke();
                    OnEnd = null;
                }
            }
            else
            {
                EatBehaviorParams.LastPositionCanBeUsed = true;
                yPoint = -3.5f;
            }
            // Unlike the extend half, no 500 offset is added; at scale 1 on a 1920-pixel screen
            // the screen Y is 1.
            EatBehaviorParams.LastPosition = Camera.main
                .ScreenToWorldPoint(new Vector3(player.position.x, newScaleLocal * (Screen.height / 1920f), 30)).y;
        }
        tongue.localScale = new Vector3(1, newScaleLocal, 1);
    }

    // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        EatBehaviorParams.LastPositionCanBeUsed = false;
        EatBehaviorParams.LastPositionOverride = false;
        // Runs the first queued action only if the retract half did not already run one; a failed
        // Dequeue is swallowed and leaves OnEnd as it was.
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
                    catch
                    {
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
        // Released only here, so IsItemBusy stays true from enter to exit.
        EatBehaviorParams.IsItemBusy = false;
    }
}
