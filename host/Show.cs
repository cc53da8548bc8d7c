/*
 * Turns the running game into a multi-line text snapshot. Screen writes a header, a character grid
 * of the current island, lines from the other scene helpers, then the visible texts and
 * interactable controls. Visible and Shown decide what counts as on screen: a component must be
 * active and enabled, with no ancestor CanvasGroup at zero alpha and no disabled Canvas. The sound
 * log and SceneSupport.Opened report only what happened since the previous call, so calling Screen
 * twice gives different output.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Prints, as text, what the screen would show: the game state, the current island as a grid with the
/// player, the visible texts and buttons of the interface, and the sounds started since the last show.
/// </summary>
public static class Show
{
    public static string Screen()
    {
        StringBuilder s = new StringBuilder();
        // The state reads "-" until Globals.simulator is set, so GameState.Current isn't read
        // before Play has built the scene.
        s.AppendLine($"frame {Time.frameCount}  time {Time.time:0.00}s  state {(Globals.simulator != null ? GameState.Current.ToString() : "-")}");
        Simulator simulator = Globals.simulator;
        if (simulator != null && simulator.island != null)
            Grid(s, simulator.island, simulator.player);
        ShowWorld.Append(s);
        SceneWarp.Append(s);
        TouchInput.Append(s);
        // TextMeshPro texts come first, then legacy texts, with rich-text tags removed, so
        // "<b>Play</b>" becomes "Play"; blank results are dropped.
        List<string> texts = Visible<TMPro.TMP_Text>().Select(t => t.text).Concat(Visible<Text>().Select(t => t.text)).Select(t => System.Text.RegularExpressions.Regex.Replace(t, "<[^>]*>", "")).Where(t => !string.IsNullOrWhiteSpace(t)).ToList();
        if (texts.Count > 0)
            s.AppendLine("texts: " + string.Join(" | ", texts));
        // Only interactable controls are listed, and toggles gain " [x]" or " [ ]".
        List<string> buttons = Visible<Selectable>().Where(b => b.IsInteractable()).Select(b => b.name + (b is Toggle toggle ? (toggle.isOn ? " [x]" : " [ ]") : "")).ToList();
        if (buttons.Count > 0)
            s.AppendLine("buttons: " + string.Join(", ", buttons));
        s.Append(SceneSound.Log(FMODUnity.RuntimeManager.DrainLog()));
        s.Append(ShowTrophies.Line());
        s.Append(SceneLandmarks.Line());
        s.Append(SceneSound.Volumes());
        s.Append(SceneSupport.Opened());
        s.Append(ScenePlatform.Line());
        s.Append(ScenePrompts.Line());
        return s.ToString();
    }

    /// <summary>
    /// Inactive objects are skipped by GetComponentsInChildren(false) and disabled components by
    /// isActiveAndEnabled. Results are produced lazily as the roots are walked.
    /// </summary>
    static IEnumerable<T> Visible<T>() where T : Behaviour
    {
        foreach (GameObject root in Engine.RootObjects())
            foreach (T t in root.GetComponentsInChildren<T>(false))
                if (t.isActiveAndEnabled && Shown(t.transform))
                    yield return t;
    }

    /// <summary>
    /// Walks from the component up to its root, checking each transform, its own included.
    /// </summary>
    static bool Shown(Transform t)
    {
        for (; t != null; t = t.parent)
        {
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            if (group != null && group.alpha <= 0f)
                return false;
            Canvas canvas = t.GetComponent<Canvas>();
            if (canvas != null && !canvas.enabled)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Unlisted types print the lowercase first letter of their type name; a standing log is 'I'
    /// and a fallen one 'L'.
    /// </summary>
    static char Symbol(Piece piece)
    {
        switch (piece.type)
        {
            case PieceType.Land: return '#';
            case PieceType.Tree: return 'T';
            case PieceType.TreeStump: return 't';
            case PieceType.Log: return ((Log)piece).logState == Log.LogState.Standing ? 'I' : 'L';
            case PieceType.Raft: return 'R';
            case PieceType.Rock: return 'o';
            case PieceType.Obstacle: return 'x';
            default: return char.ToLowerInvariant(piece.type.ToString()[0]);
        }
    }

    /// <summary>North is up; each cell shows its highest piece, '~' water, and the player as an arrow.</summary>
    static void Grid(StringBuilder s, Island island, Player.GridMovement player)
    {
        // Each (x, z) cell keeps the highest top y and its symbol; on equal heights the later
        // piece wins because the test is >=.
        Dictionary<(int, int), (int y, char c)> top = new Dictionary<(int, int), (int, char)>();
        // The island's own bounds, widened only by its pieces in view (not by a raft that drifted away for good).
        Boundsi area = island.originalBounds;
        Boundsi view = GameplayCamera.MainCamera.GetBounds();
        foreach (Piece piece in island.board.Pieces)
        {
            // A piece is skipped only when it lies outside both the camera view and the island's
            // original bounds.
            if (piece == null || !view.IntersectsFlat(piece.bounds) && !island.originalBounds.IntersectsFlat(piece.bounds))
                continue;
            Boundsi b = piece.bounds;
            area = Boundsi.Union(area, b);
            for (int x = b.min.x; x <= b.max.x; x++)
                for (int z = b.min.z; z <= b.max.z; z++)
                    if (!top.TryGetValue((x, z), out var cell) || b.max.y >= cell.y)
                        top[(x, z)] = (b.max.y, Symbol(piece));
        }
        // The z range prints from max to min because rows are written north first.
        s.AppendLine($"island {island.name} ({island.serializedIsland?.id})  x {area.min.x}..{area.max.x}, z {area.max.z}..{area.min.z}");
        Vector3i p = player.position;
        // Any direction other than north, south or east prints as "<".
        string facing = player.direction == Vector3i.north ? "^" : player.direction == Vector3i.south ? "v" : player.direction == Vector3i.east ? ">" : "<";
        for (int z = area.max.z; z >= area.min.z; z--)
        {
            StringBuilder row = new StringBuilder("  ");
            for (int x = area.min.x; x <= area.max.x; x++)
                row.Append(x == p.x && z == p.z ? facing[0] : top.TryGetValue((x, z), out var cell) ? cell.c : '~');
            s.AppendLine(row.ToString());
        }
        // On the way to a cell (a raft ride), where the player is seen.
        Vector3 seen = player.transform.position;
        // The suffix appears when the drawn position is more than half a cell from the grid cell;
        // a grid x of 3 with a transform x of 3.7 adds ", seen at (3.7, …)".
        string moving = Mathf.Abs(seen.x - p.x) > 0.5f || Mathf.Abs(seen.z - p.z) > 0.5f ? $", seen at ({seen.x:0.0}, {seen.z:0.0})" : "";
        s.AppendLine($"player at {p} facing {facing}{(player.sitting ? " sitting" : "")}{moving}");
    }
}
