using System.Linq;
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
    }
}
