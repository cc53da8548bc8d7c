using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The warp mode parts that the scene held: its canvas group, its transition curves, the postbox
/// animator (Resources/Animators/Postbox.json), and the button prefabs of its five pools, each a
/// WarpModeButton with its button, rotation child and animator (Resources/Animators/WarpModeButton.json).
/// </summary>
static class SceneWarp
{
    public static void Build()
    {
        WarpMode warpMode = Object.FindObjectOfType<WarpMode>(true);
        ((RectTransform)warpMode.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        Wire.Set(warpMode, "group", warpMode.gameObject.AddComponent<CanvasGroup>());
        Wire.Set(warpMode, "transitionInCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
        Wire.Set(warpMode, "transitionOutCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
        foreach (string pool in new[] { "warpExitButtonPool", "warpExitButtonCriticalPathPool", "infoMarkerCriticalPathPool", "infoMarkerExhibitPool", "infoMarkerFriendPool" })
            Wire.Set(warpMode, pool, new WarpModeButtonPool { prefab = Button(pool.Replace("Pool", ""), pool.StartsWith("warpExit")) });
        Prefabs.Get("postbox").GetComponent<WarpPoint>().animator.runtimeAnimatorController = RuntimeAnimatorController.Load("Postbox");
    }

    static GameObject Button(string name, bool exit)
    {
        GameObject prefab = Engine.MakePrefab(new GameObject(name, typeof(RectTransform)));
        WarpModeButton button = prefab.AddComponent<WarpModeButton>();
        button.animator = prefab.AddComponent<Animator>();
        button.animator.runtimeAnimatorController = RuntimeAnimatorController.Load("WarpModeButton");
        button.button = Wire.Child(prefab, name, typeof(Image), typeof(Button)).GetComponent<Button>();
        button.rotationTransform = (RectTransform)Wire.Child(button.button.gameObject, "rotation", typeof(Image)).transform;
        return prefab;
    }

    /// <summary>Prints, while warp mode runs, each kind of postbox button with their islands in order (`click warpExitButton N`), and the selected one.</summary>
    public static void Append(StringBuilder s)
    {
        WarpMode warpMode = Object.FindObjectOfType<WarpMode>(true);
        if (warpMode == null || !warpMode.enabled)
            return;
        WarpModeButton[] buttons = warpMode.GetComponentsInChildren<WarpModeButton>(false);
        var postboxes = buttons.Where(b => b.button.name.StartsWith("warpExit")).GroupBy(b => b.button.name).Select(g => g.Key + " " + string.Join(", ", g.Select(IslandOf)));
        var selected = buttons.Where(b => b.animator.GetCurrentAnimatorStateInfo(0).IsName("Highlighted")).Select(IslandOf);
        s.AppendLine($"warp mode: {string.Join("; ", postboxes)}; selected {string.Join(", ", selected)}");
    }

    static string IslandOf(WarpModeButton button)
    {
        SerializedIsland island = Globals.simulator.levelLoader.serializedWorld.GetSerializedIslandIntersectingFlat(new Boundsi(button.position, button.position));
        return island != null ? island.name : button.button.name + " " + button.position;
    }
}
