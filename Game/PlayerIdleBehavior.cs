using GameCore;
using UnityEngine;

/// <summary>
/// Enables the player's left mode on entering idle when "MoveLeft1" is set, and disables it on
/// leaving when the parameter is cleared.
/// </summary>
public class PlayerIdleBehavior : StateMachineBehaviour
{
    bool moveLeftModeEnabled;
    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        bool moveLeftModeEnabled = animator.GetBool("MoveLeft1");
        if (moveLeftModeEnabled)
        {
            GlobalSettings.Player.EnableLeftMode();
        }
    }

    // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Read again on exit because the parameter can change while in this state.
        moveLeftModeEnabled = animator.GetBool("MoveLeft1");
        if (!moveLeftModeEnabled)
        {
            GlobalSettings.Player.DisableLeftMode();
        }
    }
}
