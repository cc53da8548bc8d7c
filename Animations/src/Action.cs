/// <summary>
/// Rewired action ids under the names that the player input reads them by. Each one is the id of
/// the same action in RewiredConsts.Action.
/// </summary>
public static class Action
{
    public const int HorizontalMove = RewiredConsts.Action.Move_Horizontal;
    public const int ForwardBackMove = RewiredConsts.Action.Move_Vertical;
    public const int Undo = RewiredConsts.Action.Undo;
    public const int Redo = RewiredConsts.Action.Redo;
    public const int Reset = RewiredConsts.Action.Reset;
    public const int DisableDirectionalMove = RewiredConsts.Action.DisableDirectionalMove;
    public const int DebugMode_1 = RewiredConsts.Action.DebugMode_1;
    public const int DebugMode_2 = RewiredConsts.Action.DebugMode_2;
}
