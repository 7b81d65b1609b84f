using System.Linq;
using GameCore;
using UnityEngine;

public class PlayerActionToggleArrow : PlayerAction
{
    private string arrowName;

    public PlayerActionToggleArrow()
    {

    }

    public PlayerActionToggleArrow(string arrowId, float waitAfter)
    {
        arrowName = arrowId;
        WaitAfter = waitAfter;
    }

    public override void InitiateAction()
    {
        if (Working) return;
        Working = true;
        DrawMessageBox();
    }

    private void DrawMessageBox()
    {
        if (!PlayerAction.TutorialUI.activeSelf)
        {
            PlayerAction.TutorialUI.SetActive(true);
            foreach (Transform uiChild in PlayerAction.TutorialUI.GetComponentsInChildren<Transform>())
            {
                if (uiChild.parent != PlayerAction.TutorialUI.transform)
                    continue;
                if (uiChild.name == "Adittional")
                    continue;
                uiChild.gameObject.SetActive(false);
            }
        }

        var all = PlayerAction.TutorialUI.GetComponentsInChildren<RectTransform>(true);
        var allList = all.ToList();
        var root = allList.First(c => c.gameObject.name == "Adittional");
        var imagesList = root.GetComponentsInChildren<RectTransform>(true).ToList();
        foreach (var gameObject in imagesList)
        {
            if (gameObject.parent != root)
                continue;
            if (gameObject.name == arrowName)
            {
                gameObject.gameObject.SetActive(true);
            }
            else
            {
                gameObject.gameObject.SetActive(false);
            }
        }

        Done = true;
    }
}
