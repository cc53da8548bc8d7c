/*
 * Outside the editor, checks every frame and hides the cursor only in fullscreen, and only when no
 * VisibleCursor capability, enabled path-finding input or recent mouse movement calls for it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AutoHideCursor : MonoBehaviour {

    public static bool mouseMoved = false;

    void OnEnable ()
    {
        if (!Application.isEditor) StartCoroutine(AutoHideCursorWhenFullscreen());
    }

    IEnumerator AutoHideCursorWhenFullscreen ()
    {
        bool wasVisible = true;
        // Looked up once when the coroutine starts; an instance created later is not seen.
        PathFinding.PathFindingInput pathFinding = FindObjectOfType <PathFinding.PathFindingInput> ();
        while (enabled) {
            bool visible = !Screen.fullScreen || GameState.Has (GameState.Capabilities.VisibleCursor)|| pathFinding.enabled || mouseMoved;
            // mouseMoved is public static; any Rewired button press, positive or negative, clears
            // it, so the cursor can hide again.
            if (mouseMoved) {
                if (Globals.rewired.GetAnyButtonDown() || Globals.rewired.GetAnyNegativeButtonDown()) {
                    mouseMoved = false;
                }
            }

            // Cursor.visible is written only when the result changes.
            if (wasVisible != visible) {
                Cursor.visible = visible;
                wasVisible = visible;
            }
            yield return null;
        }
    }
}
