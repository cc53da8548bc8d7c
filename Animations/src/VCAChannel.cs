/// <summary>
/// The mixer groups that the player sets a volume for.
/// </summary>
public enum VCAChannel
{
    Music,
    Ambience,
    Sounds,
}
