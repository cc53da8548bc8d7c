using UnityEngine;

/// <summary>
/// The developers' tools that the Play scene held with a way in from the start: the trailer camera panel
/// (gamepad buttons 3/0/1, triggers and sticks), the friend hugger ('.' key) and DebugTeleport (`debugteleport`, `teleport`). The Solver is on "Game"
/// already; the `solve` and `tilepatterns` commands do what the engine's inspector did.
/// </summary>
static class SceneDevTools
{
    public static void Build(GameObject game)
    {
        GameObject trailer = Wire.Child(game, "TrailerCameraControls");
        trailer.AddComponent<TrailerCameraControlsLoader>();
        TrailerCameraControls controls = trailer.AddComponent<TrailerCameraControls>();
        controls.container = Wire.Child(trailer, "container");
        controls.toggleTransitionEase = Wire.Child(controls.container, "trailer_toggleTransitionEase").AddComponent<UnityEngine.UI.Dropdown>();
        controls.toggleTransitionTime = Wire.Child(controls.container, "trailer_toggleTransitionTime").AddComponent<UnityEngine.UI.InputField>();
        controls.analogueStickPanSmoothing = Wire.Child(controls.container, "trailer_analogueStickPanSmoothing").AddComponent<UnityEngine.UI.Slider>();
        controls.analogueStickPanSpeed = Wire.Child(controls.container, "trailer_analogueStickPanSpeed").AddComponent<UnityEngine.UI.Slider>();
        controls.triggerZoomSpeed = Wire.Child(controls.container, "trailer_triggerZoomSpeed").AddComponent<UnityEngine.UI.Slider>();
        controls.triggerZoomSmoothing = Wire.Child(controls.container, "trailer_triggerZoomSmoothing").AddComponent<UnityEngine.UI.Slider>();
        foreach (string ease in System.Enum.GetNames(typeof(TrailerCameraControls.TransitionEase)))
            controls.toggleTransitionEase.options.Add(new UnityEngine.UI.Dropdown.OptionData(ease));
        // The scene's ranges for the sliders' 0..1 (squared) values.
        controls.minimumAnalogueStickPanSmoothing = 0.02f;
        controls.maximumAnalogueStickPanSmoothing = 0.5f;
        controls.minimumAnalogueStickPanSpeed = 1f;
        controls.maximumAnalogueStickPanSpeed = 20f;
        controls.minimumTriggerZoomSmoothing = 0.02f;
        controls.maximumTriggerZoomSmoothing = 0.5f;
        controls.minimumTriggerZoomSpeed = 0.1f;
        controls.maximumTriggerZoomSpeed = 2f;
        Wire.Child(game, "AutoHugger", typeof(AutoHugger));
        Wire.Child(game, "DebugTeleport", typeof(DebugTeleport));
        // The solver's overlay quad is a prefab of the scene's: made again for each load of the scene.
        LevelEditorReferences references = Assets.LevelEditorReferences;
        if (references.quad == null)
        {
            references.quad = Engine.CreatePrefab("overlay quad");
            references.quad.AddComponent<MeshFilter>();
            references.quad.AddComponent<MeshRenderer>();
        }
    }

    /// <summary>`tilepatterns`: adds the TilePatternGenerator to a new object, as the inspector did; its OnEnable logs the patterns and builds a demo island for each.</summary>
    public static string TilePatterns()
    {
        GameObject generator = new GameObject("TilePatternGenerator");
        generator.SetActive(false);
        generator.AddComponent<TilePatternGenerator.TilePatternGenerator>().prefabs = (PiecePrefabs)Wire.GetAsset(typeof(PiecePrefabs));
        generator.SetActive(true);
        Program.Frames(1);
        return "";
    }
}
