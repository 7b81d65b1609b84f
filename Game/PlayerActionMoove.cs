/*
 * A tutorial step that moves the player once by a signed offset through Player1ActionMoove, with
 * no wait afterwards, and finishes immediately.
 */
using GameCore;

public class PlayerActionMoove : PlayerAction
{
    private sbyte offsetValue;

    public PlayerActionMoove(sbyte offset)
    {
        offsetValue = offset;
        WaitAfter = 0f;
    }

    public override void InitiateAction()
    {
        if (Working) return;
        Working = true;

        GlobalSettings.Player.Player1ActionMoove(offsetValue);
        Done = true;
    }
}
