/*
 * Static debug helpers: a flag persisted in PlayerPrefs, a check for a two-button Rewired combo,
 * and Debug.DrawLine wrappers that outline boxes in the editor. The static constructor and the
 * RuntimeInitializeOnLoadMethod hook both call PollForDebugKeys. The flat variants draw a
 * rectangle on the y = 0 plane, the full variants draw all twelve edges of a box, and the Boundsi
 * overloads route into the same helpers.
 */
using Rewired;
using UnityEngine;

public struct DebugExtras
{
    public static bool ShowDebugInfo
    {
        get
        {
            return false;
        }
        // Persists the flag as 1 or 0 under the showDebugGizmos key.
        set
        {
            PlayerPrefs.SetInt("showDebugGizmos", value ? 1 : 0);
        }
    }

    static DebugExtras()
    {
        PollForDebugKeys();
    }

    [RuntimeInitializeOnLoadMethod]
    static void Bootstrap()
    {
        PollForDebugKeys();
    }

    static bool wasHoldingKeyboardDebugKey = false;
    static bool wasHoldingControllerDebugCombo = false;
    static bool isPolling = false;

    static async void PollForDebugKeys()
    {
    }

    private static bool IsControllerDebugActionHeld()
    {
        // Returns false until Rewired reports ready, and true only while both DebugMode buttons
        // are held together.
        if (!Rewired.ReInput.isReady)
        {
            return false;
        }

        var player = Globals.rewired;
        if (player.GetButton((int)Action.DebugMode_1)
        && player.GetButton((int)Action.DebugMode_2))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A null colour defaults to white; a duration of 0 makes Debug.DrawLine draw for a single
    /// frame.
    /// </summary>
    public static void DrawSquare(Vector3 position, Vector3 size, Color? color = null, float duration = 0.0f)
    {
        if (color == null)
        {
            color = Color.white;
        }

        // Just draw boxes on the ground.
        position.y = 0;

        // Halving size gives the corner offsets from the centre: position (2, 5, 3) with size (4,
        // 1, 2) gives corners from (0, 0, 2) to (4, 0, 4), and size.y is ignored.
        size *= 0.5f;
        var a = position + new Vector3(-size.x, 0, -size.z);
        var b = position + new Vector3(-size.x, 0, +size.z);
        var c = position + new Vector3(+size.x, 0, +size.z);
        var d = position + new Vector3(+size.x, 0, -size.z);

        Debug.DrawLine(a, b, (Color)color, duration);
        Debug.DrawLine(b, c, (Color)color, duration);
        Debug.DrawLine(c, d, (Color)color, duration);
        Debug.DrawLine(d, a, (Color)color, duration);
    }

    public static void DrawBoundsFlat(Bounds bounds, Color? color = null, float duration = 0)
    {
        var p = bounds.center;
        var s = bounds.size;

        DrawSquare(p, s, color, duration);
    }

    public static void DrawBoundsFlat(Boundsi bounds, Color? color = null, float duration = 0)
    {
        // Uses the midpoint of min and max as the centre, so integer bounds follow the same
        // DrawSquare path.
        Vector3 p = (bounds.max + bounds.min) * 0.5f;
        Vector3 s = bounds.size;

        DrawSquare(p, s, color, duration);
    }

    public static void DrawBounds(Bounds bounds, Color? color = null, float duration = 0)
    {
        if (color == null)
        {
            color = Color.white;
        }

        var c = bounds.center;
        var s = bounds.size;
        s *= 0.5f;

        // Build a cuboid from the two points.
        var a = c + new Vector3(-s.x, -s.y, -s.z);
        var b = c + new Vector3(-s.x, -s.y, +s.z);
        var d = c + new Vector3(-s.x, +s.y, +s.z);
        var e = c + new Vector3(-s.x, +s.y, -s.z);

        var f = c + new Vector3(+s.x, -s.y, -s.z);
        var g = c + new Vector3(+s.x, -s.y, +s.z);
        var h = c + new Vector3(+s.x, +s.y, +s.z);
        var i = c + new Vector3(+s.x, +s.y, -s.z);

        // Four edges on the -x face, four on the +x face, then four joining matching corners
        // across x.
        Debug.DrawLine(a, b, (Color)color, duration);
        Debug.DrawLine(b, d, (Color)color, duration);
        Debug.DrawLine(d, e, (Color)color, duration);
        Debug.DrawLine(e, a, (Color)color, duration);

        Debug.DrawLine(f, g, (Color)color, duration);
        Debug.DrawLine(g, h, (Color)color, duration);
        Debug.DrawLine(h, i, (Color)color, duration);
        Debug.DrawLine(i, f, (Color)color, duration);

        Debug.DrawLine(a, f, (Color)color, duration);
        Debug.DrawLine(b, g, (Color)color, duration);
        Debug.DrawLine(d, h, (Color)color, duration);
        Debug.DrawLine(e, i, (Color)color, duration);
    }

    public static void DrawBounds(Boundsi bounds, Color? color = null, float duration = 0)
    {
        DrawBounds((Bounds)bounds, color, duration);
    }
}
