/// <summary>
/// Contract for a player action: start it with InitiateAction, then poll Done.
/// </summary>
public interface IPlayerAction
{
    float WaitAfter { get; }
    bool Done { get; }
    bool NeedExitFromTutorialMode { get; }
    bool DoNotSkipFrame { get; set; }
    void InitiateAction();
}
