/*
 * Keeps this RectTransform within optional maximum width and height by adjusting its sizeDelta.
 * Start records the starting sizeDelta and applies the limit once, and LateUpdate runs the limit
 * again only when the rect's size changes. A limit of zero or less means that axis is not limited.
 */
using UnityEngine;

public class PanelSizeManager : MonoBehaviour
{
    public float maxHeight = -1;
    public float maxWidth = -1;

    private Vector2 previousSize;
    private Vector2 currentSize;
    private Vector2 startSizeDelta;
    private Vector2 newSizeDelta;

    void Start()
    {
        startSizeDelta = (transform as RectTransform).sizeDelta;
        currentSize = (transform as RectTransform).rect.size;
        previousSize = currentSize;

        UpdatePanelSize();
    }

    void LateUpdate()
    {
        // previousSize holds the size after the last adjustment, so only outside changes, such as
        // a parent resize, trigger another pass.
        currentSize = (transform as RectTransform).rect.size;

        if (currentSize != previousSize)
        {
            previousSize = currentSize;
            UpdatePanelSize();
        }
    }

    void UpdatePanelSize()
    {
        // The current sizeDelta is replaced by the starting one, giving the size the rect would
        // have without any clamp, so an earlier shrink is not counted twice.
        currentSize -= (transform as RectTransform).sizeDelta;
        currentSize += startSizeDelta;

        newSizeDelta = startSizeDelta;

        if (maxHeight > 0 && currentSize.y > maxHeight)
        {
            // For example, with a starting sizeDelta.y of 0, a natural height of 500 and maxHeight
            // 400, sizeDelta.y becomes -100 and the height becomes 400.
            newSizeDelta.y -= (currentSize.y - maxHeight);
        }

        if (maxWidth > 0 && currentSize.x > maxWidth)
        {
            newSizeDelta.x -= (currentSize.x - maxWidth);
        }

        (transform as RectTransform).sizeDelta = newSizeDelta;
        // This stores the clamped size, so the next LateUpdate does not treat this change as a new
        // resize.
        previousSize = (transform as RectTransform).rect.size;
    }
}
