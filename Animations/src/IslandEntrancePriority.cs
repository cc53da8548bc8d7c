/// <summary>
/// How an island's last entrance was recorded. A higher value is not replaced by a lower one, so a
/// spawn point, once used, stays the place the player returns to.
/// </summary>
public enum IslandEntrancePriority
{
    Default,
    PassiveSpawnPoint,
    ActiveSpawnPoint,
}
