/*
 * Shows or hides this renderer to match Config.gridView. It syncs once at Start and again on every
 * gridViewChanged event.
 */
using UnityEngine;

public class ToggleGrid : MonoBehaviour
{
    private Renderer renderer;

    private void Start()
    {
        renderer = GetComponent<Renderer>();
        Events.gridViewChanged += OnGridViewSettingChanged;
        OnGridViewSettingChanged();
    }

    private void OnGridViewSettingChanged()
    {
        renderer.enabled = Config.gridView;
    }

    private void OnDestroy()
    {
        Events.gridViewChanged -= OnGridViewSettingChanged;
    }

    private void Update()
    {
        // Releasing Show_Grid flips the setting outside the menu; the renderer updates through the
        // event, not here.
        if (Globals.rewired.GetButtonUp(RewiredConsts.Action.Show_Grid) && GameState.Is(GameState.Menu) == false)
        {
            Config.gridView = !Config.gridView;
        }
    }
}
