/// <summary>
/// The kind of controller whose bindings the remapping menu shows.
/// </summary>
public enum ControlType
{
    Joystick,
    Keyboard,
}
