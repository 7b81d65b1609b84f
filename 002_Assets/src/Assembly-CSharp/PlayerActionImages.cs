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
        DrawMessageBox();
    }

    private void DrawMessageBox()
    {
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

        var all = PlayerAction.TutorialUI.GetComponentsInChildren<RectTransform>(true);
        var allList = all.ToList();
        var root = allList.First(c => c.gameObject.name == "Adittional");
        var imagesList = root.GetComponentsInChildren<RectTransform>(true).ToList();
        // если имя не задано, то скрываем все картинки TutorialUI.Additional
        if (arrowName.IsNullOrEmpty())
        {
            foreach (var gameObject in imagesList)
            {
                if (gameObject.parent != root)
                    continue;
                gameObject.gameObject.SetActive(false);
            }
        }
        // если имя задано, то показываем его (TutorialUI.Additional.ArrowName), задаём позицию и размер, остальные картинки не трогаем
        else
        {
            foreach (var gameObject in imagesList)
            {
                if (gameObject.parent != root)
                    continue;
                if (gameObject.name == arrowName)
                {
                    gameObject.gameObject.SetActive(true);
                    RectTransform arrowImg = gameObject.gameObject.transform as RectTransform;
                    arrowImg.anchoredPosition = new Vector2(positionX, positionY);
                    arrowImg.sizeDelta = new Vector2(imageWidth, imageHeigh);
                    break;
                }
            }
        }
        Done = true;
    }
}
