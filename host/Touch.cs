using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// The engine's part of touch: a finger put down on the screen point where the game camera shows a
/// grid cell's top, moved over frames and lifted; the mouse follows the first touch (its position and
/// button 0), as the engine does with simulateMouseWithTouches. ScreenInput turns it into the cursor events.
/// Commands: `tap X Z`, `drag X1 Z1 X2 Z2 [hold]` (also `swipe`; `hold` keeps the finger down until `lift`), `mouse X Y` (a click at a screen point).
/// </summary>
static class TouchInput
{
    const int MoveFrames = 12;

    public static string Run(string[] words)
    {
        int[] n = words.Skip(1).Where(w => w != "hold").Select(w => int.Parse(w, CultureInfo.InvariantCulture)).ToArray();
        switch (words[0])
        {
            case "lift":
                Finger(Input.mousePosition, TouchPhase.Ended);
                break;
            case "tap":
                Finger(Cell(n[0], n[1]), TouchPhase.Began);
                Program.Frames(2);
                Finger(Cell(n[0], n[1]), TouchPhase.Ended);
                break;
            case "mouse":
                Input.SetMousePosition(new Vector3(n[0], n[1], 0f));
                Input.SetMouseButton(0, true);
                Program.Frames(2);
                Input.SetMouseButton(0, false);
                break;
            default:
            {
                Vector3 from = Cell(n[0], n[1]), to = Cell(n[2], n[3]);
                Finger(from, TouchPhase.Began);
                Program.Frames(1);
                for (int i = 1; i <= MoveFrames; i++)
                {
                    Finger(Vector3.Lerp(from, to, i / (float)MoveFrames), TouchPhase.Moved);
                    Program.Frames(1);
                }
                if (words[^1] != "hold")
                    Finger(to, TouchPhase.Ended);
                break;
            }
        }
        Program.Frames(1);
        return "";
    }

    /// <summary>
    /// The screen point of the cell's top (its highest platform, else the water): land at its surface, where a tap
    /// walks to; a piece on it at the top of its column, on the line the game's finger test measures from (a tree at its foot).
    /// </summary>
    static Vector3 Cell(int x, int z)
    {
        Vector3i cell = new Vector3i(x, 0, z);
        Piece top = Globals.simulator.board.GetHighestPlatformAt(cell);
        if (top != null)
            cell.y = top.type == PieceType.Tree ? top.position.y : top.type == PieceType.Land ? top.position.y + top.height : top.bounds.max.y;
        Vector3 point = Camera.main.WorldToScreenPoint(cell.ToVector3());
        point.z = 0f;
        return point;
    }

    static void Finger(Vector3 point, TouchPhase phase)
    {
        Input.SetMousePosition(point);
        Input.SetMouseButton(0, phase != TouchPhase.Ended);
        Input.SetTouches(phase == TouchPhase.Ended ? new UnityEngine.Touch[0] : new[] { new UnityEngine.Touch { fingerId = 0, position = point, rawPosition = point, phase = phase, tapCount = 1 } });
    }

    /// <summary>The route the touch controls are walking, for `show`.</summary>
    public static void Append(StringBuilder s)
    {
        PathFinding.PathFindingInput input = Object.FindObjectOfType<PathFinding.PathFindingInput>();
        if (input == null || !input.isActiveAndEnabled)
            return;
        List<Vector3i> path = (List<Vector3i>)Field(input, "path");
        if (path != null && path.Count > 1)
            s.AppendLine("route: " + string.Join(" ", path.Select(p => $"({p.x},{p.y},{p.z})")));
        Vector3i axis = (Vector3i)Field(input, "interactionAxis");
        int steps = (int)Field(input, "acceptedInteractionsAlongAxis");
        if (Field(input, "interactionTarget") is Piece target && target != null && steps > 0)
            s.AppendLine($"swipe: {target.name} {steps} step(s) along ({axis.x},{axis.z})");
        Previews(input, s);
    }

    /// <summary>What the drag previews show: the ghost piece and its arrow, the path line, the highlight ring, leaning trees.</summary>
    static void Previews(PathFinding.PathFindingInput input, StringBuilder s)
    {
        GameObject ghost = new[] { input.ghostLog.bigLog, input.ghostLog.smallLog, input.ghostLog.bigRaft1, input.ghostLog.smallRaft1 }.FirstOrDefault(g => g.activeInHierarchy);
        LineRenderer arrow = (LineRenderer)Field(input.ghostLog.interactionPreview, "capRenderer");
        if (input.ghostLog.visible && ghost != null)
            s.AppendLine($"ghost: {ghost.name} at {Cell(ghost.transform.parent.position)}" + (arrow.positionCount > 1 ? $", arrow to {Cell(arrow.GetPosition(1))}" : ""));
        LineRenderer line = (LineRenderer)Field(input.pathPreview, "lineRenderer");
        if (input.pathPreview.visible && line.positionCount > 0)
            s.AppendLine($"path preview: {line.positionCount} points, {Cell(line.GetPosition(0))} to {Cell(line.GetPosition(line.positionCount - 1))}");
        GameObject ring = input.interactionHighlight.highlight;
        if (ring.activeInHierarchy && ring.transform.localScale.x > 0.5f)
            s.AppendLine($"highlight at {Cell(input.interactionHighlight.transform.position)}");
        foreach (LeanTreeOnSelect lean in Object.FindObjectsOfType<LeanTreeOnSelect>())
            if (lean.tree.trunk.instance != null && Quaternion.Angle(lean.tree.trunk.instance.transform.localRotation, lean.tree.trunk.GetSpawnRotation()) > 0.5f)
                s.AppendLine($"tree at {Cell(lean.transform.position)} leans {Quaternion.Angle(lean.tree.trunk.instance.transform.localRotation, lean.tree.trunk.GetSpawnRotation()):0.0} degrees");
    }

    static string Cell(Vector3 world)
    {
        Vector3i c = world.ToVector3i();
        return $"({c.x},{c.y},{c.z})";
    }

    static object Field(object o, string name) => o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);
}
