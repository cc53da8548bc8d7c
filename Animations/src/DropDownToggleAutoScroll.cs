/*
 * A Toggle that, when selected, scrolls its parent ScrollRect just enough to bring itself into
 * view, and does so at start if it is already on.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DropDownToggleAutoScroll : Toggle
{
	private void Start()
	{
		if (base.isOn)
		{
			OnSelect(new BaseEventData(EventSystem.current));
		}
		base.Start();
	}

	public override void OnSelect(BaseEventData eventData)
	{
		base.OnSelect(eventData);
		ScrollRect scrollRect = GetComponentInParent<ScrollRect>();
		if (scrollRect == null)
		{
			return;
		}
		Vector2 targetPosition = -(transform as RectTransform).localPosition;
		float height = (transform as RectTransform).rect.height;
		targetPosition.y -= height * 0.5f;
		float offset = targetPosition.y - scrollRect.content.anchoredPosition.y;
		float visibleHeight = (scrollRect.transform.parent as RectTransform).sizeDelta.y + (scrollRect.transform as RectTransform).sizeDelta.y;
		// Above the view, the item's top is aligned to the top; below it, its bottom is aligned to
		// the bottom. For example, target 330, content 200, height 40 and visible 150 give 170 >
		// 150, so the content moves to 220.
		if (offset < -1f)
		{
			scrollRect.content.anchoredPosition = targetPosition;
		}
		else if (offset + height > visibleHeight)
		{
			targetPosition.y -= visibleHeight - height;
			scrollRect.content.anchoredPosition = targetPosition;
		}
	}
}
