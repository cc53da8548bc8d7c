using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// The part of `show` about the world around the player: where the camera is and what it sees, the
/// fog state of each island the fog generator took in view (as the game computed it), and the biome.
/// </summary>
static class ShowWorld
{
    public static void Append(StringBuilder s)
    {
        OffsetCamera offset = Object.FindObjectOfType<OffsetCamera>();
        if (offset == null || offset.camera == null)
            return;
        Vector3 p = offset.position;
        Boundsi view = offset.camera.GetBounds();
        s.AppendLine($"camera at ({p.x:0.0}, {p.y:0.0}, {p.z:0.0}) distance {offset.distance:0.0}  view x {view.min.x}..{view.max.x}, z {view.min.z}..{view.max.z}{Tilt()}");
        s.AppendLine("levels: " + string.Join(", ", Object.FindObjectsOfType<Level>().Select(l => l.serializedLevel.name).OrderBy(n => n)));
        FogMeshGenerator fog = Object.FindObjectOfType<FogMeshGenerator>();
        if (fog != null)
        {
            IDictionary states = (IDictionary)Field(fog, "islState");
            IDictionary islands = (IDictionary)Field(fog, "islRef");
            string list = string.Join(", ", states.Keys.Cast<int>().OrderBy(id => id).Select(id => $"{((IIsland)islands[id]).serializedIsland.name} ({id}) {Word(states[id].ToString())}"));
            s.AppendLine("fog: " + (list.Length > 0 ? list : "no islands in view"));
        }
        if (Globals.simulator != null && Biomes.Current != null)
            s.AppendLine($"biome {Biomes.Current.name} {Biomes.Properties}");
        ToggleGrid grid = Object.FindObjectOfType<ToggleGrid>();
        HUD hud = Object.FindObjectOfType<HUD>();
        if (grid != null && hud != null)
            s.AppendLine($"grid {(grid.GetComponent<Renderer>().enabled ? "shown" : "hidden")}, island names {(((Animator)Field(hud, "animator")).GetBool("Island Names Allowed") ? "shown" : "hidden")}");
    }

    /// <summary>The tilt container's pitch and yaw, as GameplayCamera turns it with the player.</summary>
    static string Tilt()
    {
        GameplayCamera camera = Object.FindObjectOfType<GameplayCamera>();
        Vector3 e = camera == null ? Vector3.zero : camera.tiltContainer.localEulerAngles;
        return $"  tilt {Mathf.DeltaAngle(0f, e.x):0.0}, {Mathf.DeltaAngle(0f, e.y):0.0}";
    }

    static object Field(object target, string name) => target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

    static string Word(string state) => state == "Visited" ? "clear" : state == "UnvisitedReachable" ? "half" : "fogged";
}
