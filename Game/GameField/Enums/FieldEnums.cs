/*
 * Field enumerations: why an item moves, who started a consume, and eight directions, four
 * straight and four diagonal.
 */
namespace GameField.Enums
{
    public enum MoveReason
    {
        Unknown,
        FillEmpty,
        MoveLines,
        MoveDone,
        Consume,
        ConsumeToUpper,
        PutItemToStack,
        GetItemFromStack,
        EndGameAnimation
    }

    public enum ConsumeInitiator
    {
        System,
        User
    }

    public enum Direction
    {
        Up,
        Right,
        Down,
        Left,
        UpLeft,
        UpRight,
        DownLeft,
        DownRight
    }
}
