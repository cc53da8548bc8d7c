/*
 * Pools swipe prompts, reusing one only once its object is inactive. Release fades a prompt out,
 * and the prompt then deactivates itself.
 */
using UnityEngine;

[System.Serializable]
public class SwipePromptPool : GameObjectPool<SwipePrompt>
{
    protected override bool IsReassignable(SwipePrompt component)
    {
        // A prompt that is still fading stays active, so it cannot be reassigned until FadeOut has
        // turned it off.
        return component.gameObject.activeSelf == false;
    }

    protected override void SetActive(SwipePrompt component, bool active)
    {
        if (active)
        {
            component.gameObject.SetActive(true);
        }
        else
        {
            component.FadeOut();
        }
    }
}
