/*
 * A tutorial step that does not act at once but installs a GUI callback on the current level; when
 * that callback runs, it sets the points bar fill to percent / 100, for example 45 becomes 0.45,
 * and only then marks the step done.
 */
using GameCore;
using UnityEngine;

public class PlayerActionSetScore : PlayerAction
{
    private int scorePercent;

    public PlayerActionSetScore()
    {
    }
    public PlayerActionSetScore(int percent, float waitAfter)
    {
        scorePercent = percent;
        WaitAfter = waitAfter;
    }

    public override void InitiateAction()
    {
        if (Working) return;
        Working = true;
        // Plain assignment, so this replaces any handler installed earlier.
        GlobalSettings.LevelManager.CurrentLevel.AdditionalGUIHandler = SetScoreBarFill;
    }

    private void SetScoreBarFill()
    {
        var pointsBarFill = GameObject.Find("CanvasNew/PointsBar/pbFill");
        pointsBarFill.GetComponent<UnityEngine.UI.Image>().fillAmount = scorePercent / 100f;
        Done = true;
    }
}
