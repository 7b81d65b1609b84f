/*
 * A tutorial step whose only effect is to mark itself done WaitAfter seconds after its first call,
 * through GlobalSettings.InitiateDelay.
 */
using GameCore;
using UnityEngine;

public class PlayerActionWait : PlayerAction
{
    public PlayerActionWait(float waitAfter)
    {
        WaitAfter = waitAfter;
    }

    public override void InitiateAction()
    {
        if (Working) return;
        Working = true;
        GlobalSettings.InitiateDelay(WaitAfter, () =>
        {
            Done = true;
        });
    }
}
