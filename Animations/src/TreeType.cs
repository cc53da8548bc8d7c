/// <summary>
/// The two tree sizes: short trees drop a one-cell log, tall trees a longer one.
/// </summary>
public enum TreeType
{
    Short,
    Tall,
}
