/*
 * A tutorial step that shows the direct child of "Adittional" whose name matches arrowName and
 * hides every other direct child, so a null or unmatched name hides them all. The first activation
 * of TutorialUI hides its other direct children, and the step finishes within the same call.
 */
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
        ShowArrow();
    }

    private void ShowArrow()
    {
        // Same first-activation step as in PlayerActionImages: every direct child except
        // "Adittional" is hidden.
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

        // First throws InvalidOperationException if no object named "Adittional" exists.
        var root = PlayerAction.TutorialUI.GetComponentsInChildren<RectTransform>(true).First(c => c.gameObject.name == "Adittional");
        var imagesList = root.GetComponentsInChildren<RectTransform>(true).ToList();
        foreach (var image in imagesList)
        {
            // Only direct children of the root are toggled; images nested deeper keep their
            // current state.
            if (image.parent != root)
                continue;
            if (image.name == arrowName)
            {
                image.gameObject.SetActive(true);
            }
            else
            {
                image.gameObject.SetActive(false);
            }
        }

        Done = true;
    }
}
