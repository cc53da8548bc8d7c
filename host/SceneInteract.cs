using TMPro;
using UnityEngine;

/// <summary>
/// The landmark prefabs that interactions need beyond the exhibit (a friend to hug), and the
/// friend hug overlay of the HUD, as the scene held them.
/// </summary>
static class SceneInteract
{
    /// <summary>Adds the "LM_Friend" landmark group prefab (one 1x4x1 landmark that hugs) to Prefabs.ByName.</summary>
    public static void Prefabs()
    {
        GameObject group = Engine.CreatePrefab("LM_Friend");
        group.AddComponent<LandmarkGroup>();
        GameObject piece = Wire.Child(group, "friend piece");
        Landmark landmark = piece.AddComponent<Landmark>();
        landmark.dimensions = new Vector3i(1, 4, 1);
        landmark.interactionBehaviour = Landmark.InteractionBehaviour.Hug;
        landmark.animator = piece.AddComponent<Animator>();
        landmark.animator.runtimeAnimatorController = RuntimeAnimatorController.Load("Friend");
        piece.AddComponent<Huggable>().animator = landmark.animator;
        global::Prefabs.ByName["LM_Friend"] = group;
    }

    /// <summary>The overlay that says a friend was made, shown by its animator and hidden on its "HugOverlayDone" event.</summary>
    public static void Build(GameObject hud, Simulator simulator)
    {
        GameObject overlay = Wire.Child(hud, "FriendHugOverlay");
        ShowFriendHugOverlay show = overlay.AddComponent<ShowFriendHugOverlay>();
        show.animator = overlay.AddComponent<Animator>();
        show.animator.runtimeAnimatorController = RuntimeAnimatorController.Load("HugOverlay");
        overlay.AddComponent<InvokeAnimationEvent>();
        show.simulator = simulator;
        show.canvasToActivate = Wire.Child(overlay, "canvas");
        GameObject label = Wire.Child(show.canvasToActivate, "label");
        var localize = label.AddComponent<Localization.LocalizeLabel>();
        localize.label = label.AddComponent<TextMeshProUGUI>();
        localize.id = "friend_hug";
        show.canvasToActivate.SetActive(false);
    }
}
