using System.Linq;
using UnityEngine;

/// <summary>
/// The game's DebugTeleport, as the editor used it. `debugteleport` enters the GameState.DebugTeleport state
/// (or leaves it for play): there the mouse (`mouse`, a `drag`) pans the camera, `scroll` zooms it and a double
/// click puts the player on the island under the pointer. `teleport UID` does that for an island named by uid:
/// the camera over the island (the levels in view stream in), a double click on its land nearest the middle,
/// then back to play.
/// </summary>
static class TeleportCommand
{
    public static string Toggle()
    {
        if (Globals.simulator == null)
            return "? no game running\n";
        GameState.Set(GameState.Is(GameState.DebugTeleport) ? GameState.Gameplay : GameState.DebugTeleport);
        Program.Frames(1);
        return "";
    }

    public static string Run(string[] words)
    {
        int uid = int.Parse(words[1]);
        Simulator simulator = Globals.simulator;
        SerializedIsland serialized = simulator == null ? null : simulator.levelLoader.serializedWorld.GetSerializedIsland(uid);
        if (serialized == null)
            return simulator == null ? "? no game running\n" : "? no island " + uid + "\n";
        GameState.Set(GameState.DebugTeleport);
        OffsetCamera offsetCamera = GameplayCamera.OffsetCamera;
        Boundsi bounds = serialized.worldBounds;
        Vector3 middle = (bounds.min.ToVector3() + bounds.max.ToVector3()) * 0.5f;
        offsetCamera.position = new Vector3(middle.x, 0f, middle.z);
        Program.Frames(1);
        Island island = simulator.world.GetIsland(uid);
        Land land = island == null ? null : island.board.Pieces.OfType<Land>().OrderBy(l => (l.position.ToVector3() - middle).sqrMagnitude).FirstOrDefault();
        if (land != null)
        {
            Input.SetMousePosition(offsetCamera.camera.WorldToScreenPoint(new Vector3(land.position.x, 0f, land.position.z)));
            for (int click = 0; click < 2; click++)
            {
                Input.SetMouseButton(0, true);
                Program.Frames(1);
                Input.SetMouseButton(0, false);
                Program.Frames(1);
            }
        }
        GameState.Set(GameState.Gameplay);
        Program.Frames(1);
        return land == null ? "? island " + uid + " did not load\n" : "";
    }
}
