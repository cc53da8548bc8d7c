using UnityEngine;

/// <summary>
/// `teleport UID`: what the game's own DebugTeleport does on a double click, for an island named by uid:
/// streams in its level and puts the player on the island's spawn point.
/// </summary>
static class TeleportCommand
{
    public static string Run(string[] words)
    {
        int uid = int.Parse(words[1]);
        Simulator simulator = Globals.simulator;
        simulator.levelLoader.SpawnLevelContainingIsland(uid);
        Island island = simulator.world.GetIsland(uid);
        Piece spawn = island == null ? null : island.GetActiveOrPassiveSpawnPoint(simulator.progress.profile);
        if (spawn == null)
            return "? no loaded island " + uid + " with a spawn point\n";
        simulator.TeleportPlayerTo(spawn.pieceState);
        Program.Frames(1);
        return "";
    }
}
