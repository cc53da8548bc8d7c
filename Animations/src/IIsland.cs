/// <summary>
/// An island as the fog and reachability code see it: either a spawned Island or the SerializedIsland
/// it comes from.
/// </summary>
public interface IIsland
{
    SerializedIsland serializedIsland { get; }
    SerializedLevel serializedLevel { get; }
    bool isHiddenIsland { get; }
    int id { get; }
}
