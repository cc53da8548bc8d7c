/// <summary>
/// Rewired action ids that warp mode reads: the move axes pan the map, Cancel leaves and Submit
/// travels to the selected postbox.
/// </summary>
public enum CustomActions
{
    Horizontal = RewiredConsts.Action.Move_Horizontal,
    Vertical = RewiredConsts.Action.Move_Vertical,
    Confirm = RewiredConsts.Action.Submit,
    Quit = RewiredConsts.Action.Cancel,
    ZoomIn = RewiredConsts.Action.Zoom_In,
    ZoomOut = RewiredConsts.Action.Zoom_Out,
}
