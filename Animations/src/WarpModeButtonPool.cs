using System;

/// <summary>
/// A pool of warp mode buttons that drops their click and hover listeners before reuse.
/// </summary>
[Serializable]
public class WarpModeButtonPool : GameObjectPool<WarpModeButton>
{
    protected override void OnRelease(WarpModeButton component)
    {
        component.button.onClick.RemoveAllListeners();
        component.OnPointerEnter.RemoveAllListeners();
    }
}
