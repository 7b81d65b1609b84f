/*
 * Tutorial steps: PlayerAction holds the shared state flags and the static tutorial UI root, and
 * PlayerActionMessageBox shows a message panel, pauses the game and marks itself Done when its OK
 * button is pressed.
 */
using GameCore;
using GameCore.Tools;
using UnityEngine;
using UnityEngine.UI;


public class PlayerAction : IPlayerAction
{
    public static GameObject TutorialUI;
    public float WaitAfter { get; protected set; }
    public bool Done { get; protected set; }
    public bool NeedExitFromTutorialMode { get; protected set; }
    protected bool Working { get; set; }
    public bool DoNotSkipFrame { get; set; }
    public virtual void InitiateAction() { }
}

public class PlayerActionMessageBox : PlayerAction
{
    private string message;

    public PlayerActionMessageBox() { }

    public PlayerActionMessageBox(string msg, float waitAfter)
    {
        message = msg;
        WaitAfter = waitAfter;
    }

    public override void InitiateAction()
    {
        // Working turns repeat calls into no-ops, so the box is drawn once.
        if (Working) return;

        Working = true;

        DrawMessageBox();

    }


    private void DrawMessageBox()
    {
        PlayerAction.TutorialUI.SetActive(true);

        // Includes inactive children so hidden panels can be switched on.
        var tempRects = PlayerAction.TutorialUI.GetComponentsInChildren<RectTransform>(true);
        foreach (var r in tempRects)
        {
            if (r.name == "BG" || r.name == "TextPanel") r.gameObject.SetActive(true);
        }

        GlobalSettings.IsGameOnPause = true;

        var text = PlayerAction.TutorialUI.GetComponentsInChildren<Text>(true)[0];
        text.text = message;

        // Russian text gets a smaller font past 170 characters (36), and 40 otherwise; other
        // languages keep the existing size.
        if (Utils.NotIsNullOrEmpty(message) && Localisation.GetCurrentLanguage() == Supportedlanguages.Ru)
        {
            if (message.Length > 170)
            {
                text.fontSize = 36;
            }
            else
            {
                text.fontSize = 40;
            }
        }

        var btOk = PlayerAction.TutorialUI.GetComponentsInChildren<Button>(true)[0];
        // The OK button is reused across boxes, so earlier handlers are removed first; the new one
        // hides the UI, marks Done and unpauses.
        btOk.onClick.RemoveAllListeners();
        btOk.onClick.AddListener(() =>
        {
            PlayerAction.TutorialUI.SetActive(false);
            Done = true;
            GlobalSettings.IsGameOnPause = false;
        });
    }
}
