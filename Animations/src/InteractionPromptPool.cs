using System;

[Serializable]
public class InteractionPromptPool : GameObjectPool<InteractionPrompt>
{
	/// <summary>
	/// Left empty so the pool never activates or deactivates prompts itself.
	/// </summary>
	protected override void SetActive(InteractionPrompt component, bool active) { } //Disable this, canvas are screwy
}
