/*
 * A tutorial step that makes the player grab once through Player1ActionGrab and finishes
 * immediately.
 */
using GameCore;

public class PlayerActionFire : PlayerAction
{
    public PlayerActionFire(float waitAfter)
    {
        WaitAfter = waitAfter;
    }

    public override void InitiateAction()
    {
        if (Working) return;
        Working = true;
        GlobalSettings.Player.Player1ActionGrab();
        Done = true;
    }
}
