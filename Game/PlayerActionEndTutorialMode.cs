/*
 * A tutorial step that, WaitAfter seconds after its first call, turns off tutorial mode in the
 * current level's settings and raises NeedExitFromTutorialMode and Done; Working ignores repeat
 * calls.
 */
using GameCore;
using UnityEngine;

public class PlayerActionEndTutorialMode : PlayerAction
{
    public PlayerActionEndTutorialMode(float waitAfter)
    {
        WaitAfter = waitAfter;
    }

    public override void InitiateAction()
    {
        if (Working) return;
        Working = true;

        GlobalSettings.InitiateDelay(WaitAfter, () =>
        {
            GlobalSettings.LevelManager.CurrentLevel.Settings.DisableTutorialMode();
            NeedExitFromTutorialMode = true;
            Done = true;
        });
    }
}
