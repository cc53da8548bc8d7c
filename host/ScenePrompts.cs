using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;

/// <summary>
/// The tutorial prompts as the scene held them: each a panel whose animator (Animators/TutorialPrompt)
/// shows its label while "Visible" is set, the label a localized word; the list that HideAllPrompts walks.
/// </summary>
static class ScenePrompts
{
    static readonly (string field, string id)[] prompts =
    {
        ("movementPrompt", "prompt_move"), ("movementChopPrompt", "prompt_chop"), ("movementRaftPrompt", "prompt_raft"),
        ("undoPrompt", "prompt_undo"), ("resetIslandPrompt", "prompt_reset"), ("undoTouchPrompt", "prompt_undo"),
        ("resetIslandTouchPrompt", "prompt_reset"), ("exhibitPrompt", "prompt_exhibit"),
    };

    public static void Build(TutorialPrompts tutorialPrompts)
    {
        TutorialPrompt[] all = prompts.Select(p =>
        {
            var prompt = (TutorialPrompt)typeof(TutorialPrompts).GetField(p.field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(tutorialPrompts);
            GameObject label = Wire.Child(prompt.gameObject, "label");
            var localize = label.AddComponent<Localization.LocalizeLabel>();
            localize.label = label.AddComponent<TextMeshProUGUI>();
            localize.id = p.id;
            label.SetActive(false);
            prompt.GetComponent<Animator>().runtimeAnimatorController = RuntimeAnimatorController.Load("TutorialPrompt");
            return prompt;
        }).ToArray();
        Wire.Set(tutorialPrompts, "tutorialPrompts", all);
        // The raft tutorial is island 102 "Raft Cove" (World.prompts2.json).
        Wire.Set(tutorialPrompts, "movementRaftIslandId", 102);
        // Once the player has reached island 140 (141), undo (reset) is taken as known (World.prompts4.json).
        Wire.Set(tutorialPrompts, "hideUndoPromptIslandId", 140);
        Wire.Set(tutorialPrompts, "hideResetIslandPromptIslandId", 141);
        Swipes(tutorialPrompts);
        Hint(UnityEngine.Object.FindObjectOfType<InteractionPrompts>(true));
    }

    /// <summary>The swipe hint (the pool's prefab): a mark its animator slides from start to finish while fading it;
    /// one guide: on island 1 "Landing", the log at its grid's (3, 2) (level-local (3, -10)) lying north, swiped east once the player is idle.</summary>
    static void Swipes(TutorialPrompts tutorialPrompts)
    {
        GameObject prefab = Engine.MakePrefab(new GameObject("SwipePrompt"));
        SwipePrompt swipe = prefab.AddComponent<SwipePrompt>();
        Animator animator = prefab.AddComponent<Animator>();
        animator.runtimeAnimatorController = RuntimeAnimatorController.Load("SwipePrompt");
        GameObject mark = Wire.Child(prefab, "mark");
        Wire.Set(swipe, "animator", animator);
        Wire.Set(swipe, "promptTransform", mark.transform);
        Wire.Set(swipe, "promptRenderer", mark.AddComponent<MeshRenderer>());
        swipe.color = Color.white;
        Wire.Set(tutorialPrompts, "swipePromptPool", new SwipePromptPool { prefab = prefab });
        Wire.Set(tutorialPrompts, "swipePromptGuides", new[] { new TutorialPrompts.SwipePromptGuide
        {
            islandId = 1, pieceType = PieceType.Log, pieceState = new Piece.PieceState { position = new Vector3i(3, 2, -10), direction = Vector3i.north },
            swipeOffset = Vector3i.east, waitForIdle = true,
        } });
    }

    /// <summary>The interaction prompt's input hint: the Interact key on a keyboard, its button on a gamepad, "Read" on touch.</summary>
    static void Hint(InteractionPrompts prompts)
    {
        GameObject prompt = ((InteractionPromptPool)typeof(InteractionPrompts).GetField("promptPool", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(prompts)).prefab;
        GameObject hint = Wire.Child(prompt, "hint");
        ShowInputMethodHint show = hint.AddComponent<ShowInputMethodHint>();
        show.keyboard = Icon(hint, "keyboard", Rewired.ControllerType.Keyboard);
        show.gamepad = Icon(hint, "gamepad", Rewired.ControllerType.Joystick);
        show.touch = Wire.Child(hint, "touch");
        var label = show.touch.AddComponent<Localization.LocalizeLabel>();
        label.label = show.touch.AddComponent<TextMeshProUGUI>();
        label.id = "prompt_exhibit";
    }

    static GameObject Icon(GameObject hint, string name, Rewired.ControllerType type)
    {
        GameObject go = Wire.Child(hint, name);
        ControlActionImage icon = go.AddComponent<ControlActionImage>();
        icon.action = RewiredConsts.Action.Actions.Interact;
        icon.promptSO = Assets.KeyboardAndControllerPromptsSO;
        icon.forceDisplayOfControlType = true;
        icon.forcedControllerType = type;
        icon.mainImage = Wire.Child(go, "image", typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>();
        icon.overlayText = Wire.Child(go, "key", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        return go;
    }

    /// <summary>For `show`: the swipe hints as the game draws them (colour faded above zero) and the input hints the prompts show.</summary>
    public static string Line()
    {
        StringBuilder s = new StringBuilder();
        foreach (SwipePrompt swipe in UnityEngine.Object.FindObjectsOfType<SwipePrompt>())
            if (swipe.color.a > 0f)
                s.AppendLine($"swipe hint: {swipe.start.ToVector3i()} -> {swipe.finish.ToVector3i()}");
        foreach (ShowInputMethodHint hint in UnityEngine.Object.FindObjectsOfType<ShowInputMethodHint>())
            if (hint.GetComponentInParent<CanvasGroup>().alpha > 0f)
                s.AppendLine("input hint: " + string.Join(", ", new[] { hint.gamepad, hint.keyboard, hint.touch }.Where(g => g.activeSelf).Select(g => g.name)));
        return s.ToString();
    }
}
