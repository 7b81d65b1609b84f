/*
 * Animator state behaviour that clears animator flags when its state is entered and again when it
 * is left; the public booleans, set per state, choose which flags. The parameter hashes are static
 * and computed on the first OnStateEnter.
 */
using UnityEngine;

public class ResetAfterMoveBH : StateMachineBehaviour
{
    private static int paramMoveLeft;
    private static int paramMoveRight;
    private static int paramGrabBonus;
    private static int paramMooving;
    private static int paramMissing;

    public bool IsRight;
    public bool IsLeft;
    public bool IsEating;
    public bool IsMooving;
    public bool IsMissing;

    private static bool InitDone;

    /// <summary>
    /// The hashes are shared by all instances, so InitDone skips recomputing them.
    /// </summary>
    public void Init()
    {
        if (InitDone) return;
        paramMoveLeft = Animator.StringToHash("MoveLeft");
        paramMoveRight = Animator.StringToHash("MoveRight");
        paramGrabBonus = Animator.StringToHash("GrabBonus");
        paramMooving = Animator.StringToHash("Mooving");
        paramMissing = Animator.StringToHash("MissingBonus");
        InitDone = true;
    }

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    { 
        Init();

        if (IsLeft) animator.SetBool(paramMoveLeft, false);
        if (IsRight) animator.SetBool(paramMoveRight, false);
        if (IsEating) animator.SetBool(paramGrabBonus, false);
        if (IsMissing) animator.SetBool(paramMissing, false);
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (IsLeft)  animator.SetBool(paramMoveLeft, false);
        if (IsRight) animator.SetBool(paramMoveRight, false);
        // Mooving is cleared only on exit, after any left, right or general move state.
        if (IsRight || IsLeft || IsMooving) animator.SetBool(paramMooving, false);
        if (IsEating) animator.SetBool(paramGrabBonus, false);
        if(IsMissing) animator.SetBool(paramMissing, false);
    }
}
