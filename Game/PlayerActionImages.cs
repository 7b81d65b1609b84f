/*
 * A tutorial step that shows one named image under TutorialUI's "Adittional" child at a given
 * position and size, or hides all of them when the name is empty. When TutorialUI is first
 * activated, its other direct children are hidden. The step finishes within the same call.
 */
using System.Linq;
using UnityEngine;
using GameCore.Tools;

public class PlayerActionImages : PlayerAction
{
    private string arrowName;
    private float positionX;
    private float positionY;
    private float imageWidth;
    private float imageHeigh;

    public PlayerActionImages()
    {
        
    }

    /// <summary>
    /// By default the image is placed at anchored position (0, 0) with a size of 157.5 by 157.5.
    /// </summary>
    public PlayerActionImages(string arrowId, float waitAfter = 0f, float posX = 0, float posY = 0, float width = 157.5f, float height = 157.5f)
    {
        DoNotSkipFrame = true;
        arrowName = arrowId;
        WaitAfter = waitAfter;
        positionX = posX;
        positionY = posY;
        imageWidth = width;
        imageHeigh = height;
    }

    public override void InitiateAction()
    {
        if (Working) return;
        Working = true;
        ShowImage();
    }

    private void ShowImage()
    {
        // The first activation hides every direct child except "Adittional"; children are found
        // after SetActive(true), so they are searched while active.
        if (!PlayerAction.TutorialUI.activeSelf)
        {
            PlayerAction.TutorialUI.SetActive(true);


            foreach (var uiChild in PlayerAction.TutorialUI.GetComponentsInChildren<Transform>())
            {
                if (uiChild.parent != PlayerAction.TutorialUI.transform)
                    continue;
                if (uiChild.name == "Adittional")
                    continue;
                uiChild.gameObject.SetActive(false);
            }
        }

        // First throws InvalidOperationException if no object named "Adittional" exists; passing
        // true also searches inactive objects.
        var root = PlayerAction.TutorialUI.GetComponentsInChildren<RectTransform>(true).First(c => c.gameObject.name == "Adittional");
        // The list holds the root itself and deeper descendants, which is why each loop keeps only
        // direct children.
        var imagesList = root.GetComponentsInChildren<RectTransform>(true).ToList();
        // если имя не задано, то скрываем все картинки TutorialUI.Additional
        if (arrowName.IsNullOrEmpty())
        {
            foreach (var image in imagesList)
            {
                if (image.parent != root)
                    continue;
                image.gameObject.SetActive(false);
            }
        }
        // если имя задано, то показываем его (TutorialUI.Additional.ArrowName), задаём позицию и размер, остальные картинки не трогаем
        else
        {
            // Only the first direct child with a matching name is shown and resized; the other
            // images keep their current state.
            foreach (var image in imagesList)
            {
                if (image.parent != root)
                    continue;
                if (image.name == arrowName)
                {
                    image.gameObject.SetActive(true);
                    RectTransform arrowImg = image;
                    arrowImg.anchoredPosition = new Vector2(positionX, positionY);
                    arrowImg.sizeDelta = new Vector2(imageWidth, imageHeigh);
                    break;
                }
            }
        }
        Done = true;
    }
}
