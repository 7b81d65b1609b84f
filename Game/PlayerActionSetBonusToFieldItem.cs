/*
 * A tutorial step that places a random allowed bonus into the grid item at (x, y) through the
 * registered BonusController, which also restarts that controller's lifetime timer.
 */
using GameCore;
using GameField;
using UnityEngine;

public class PlayerActionSetBonusToFieldItem : PlayerAction
{
    private int itemCoordsX;
    private int itemCoordsY;

    public PlayerActionSetBonusToFieldItem()
    {
    }

    public PlayerActionSetBonusToFieldItem(int x, int y, float waitAfter)
    {
        itemCoordsX = x;
        itemCoordsY = y;
        WaitAfter = waitAfter;
    }

    public override void InitiateAction()
    {
        if (Working) return;
        Working = true;

        FieldItem fieldItem = FieldLogicUtils.SaveGetItemFromGrid(itemCoordsX, itemCoordsY);
        // When no item exists at the coordinates, nothing is placed, but the step still marks
        // itself done.
        if (fieldItem != null)
        {
            GlobalSettings.BonusController.PutBonusIntoFieldItem(fieldItem);
        }

        Done = true;
    }
}
