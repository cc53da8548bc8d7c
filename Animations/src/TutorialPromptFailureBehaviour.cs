/// <summary>
/// What the tutorial prompts suggest when the player gets stuck on an island.
/// </summary>
public enum TutorialPromptFailureBehaviour
{
    None,
    PromptToUndo,
    PromptToResetIsland,
}
