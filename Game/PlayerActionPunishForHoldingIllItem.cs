/*
 * A tutorial step that adds one bad score to the current level and finishes immediately; the
 * parameterless constructor leaves WaitAfter at its default.
 */
using GameCore;

public class PlayerActionPunishForHoldingIllItem : PlayerAction
{
    public PlayerActionPunishForHoldingIllItem()
    {
    }

    public PlayerActionPunishForHoldingIllItem(float waitAfter)
    {
        WaitAfter = waitAfter;
    }

    public override void InitiateAction()
    {
        if (Working) return;
        Working = true;

        GlobalSettings.LevelManager.CurrentLevel.Score.AddBadScore();
        
        Done = true;
    }
}
