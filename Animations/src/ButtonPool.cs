using UnityEngine.UI;

/// <summary>
/// A pool specifically for buttons, which removes all event listeners before recycling the game object.
/// </summary>
[System.Serializable]
public class ButtonPool : GameObjectPool<Button>
{
    /// <summary>
    /// Listeners are cleared on release, so a reused button never fires callbacks added by an
    /// earlier owner.
    /// </summary>
    protected override void OnRelease(Button component)
    {
        component.onClick.RemoveAllListeners();
    }
}
