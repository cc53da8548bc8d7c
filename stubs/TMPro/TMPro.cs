// Stand-in for TextMesh Pro (TMPro): text components, input field and dropdown. Text is measured, not drawn.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] protected string m_text = string.Empty;
		[SerializeField] protected float m_fontSize = 36f;
		[SerializeField] protected float m_fontSizeMin = 18f;
		[SerializeField] protected float m_fontSizeMax = 72f;
		[SerializeField] protected bool m_enableAutoSizing;
		[SerializeField] protected bool m_isRightToLeft;
		[SerializeField] protected int m_maxVisibleCharacters = 99999;
		[SerializeField] protected bool m_isRichText = true;

		public virtual string text { get { return m_text; } set { m_text = value ?? string.Empty; } }
		public void SetText(string sourceText) { text = sourceText; }
		public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }
		public bool enableAutoSizing { get { return m_enableAutoSizing; } set { m_enableAutoSizing = value; } }
		public bool isRightToLeftText { get { return m_isRightToLeft; } set { m_isRightToLeft = value; } }
		public int maxVisibleCharacters { get { return m_maxVisibleCharacters; } set { m_maxVisibleCharacters = value; } }

		// With auto-sizing, the width and height are those of the largest size allowed.
		float MeasureSize { get { return m_enableAutoSizing ? m_fontSizeMax : m_fontSize; } }
		public float preferredWidth { get { return TextMetrics.Width(m_text, m_isRichText, MeasureSize); } }
		public float preferredHeight { get { return TextMetrics.Height(m_text, m_isRichText, MeasureSize); } }

		// Auto-sizing picks the largest size within [min, max] at which the text fits its rect.
		public void ForceMeshUpdate()
		{
			// Without auto-sizing this returns at once, while TextMesh Pro rebuilds the text mesh
			// on every call; with it, the size-1 measures are scaled to the rect instead of laying
			// the text out again at trial sizes.
			if (!m_enableAutoSizing) return;
			Rect r = rectTransform.rect;
			float size = m_fontSizeMax;
			float unitW = TextMetrics.Width(m_text, m_isRichText, 1f), unitH = TextMetrics.Height(m_text, m_isRichText, 1f);
			if (unitW > 0f) size = Mathf.Min(size, r.width / unitW);
			if (unitH > 0f) size = Mathf.Min(size, r.height / unitH);
			m_fontSize = Mathf.Max(m_fontSizeMin, Mathf.Floor(size * 10f) / 10f);
		}
	}

	public class TextMeshProUGUI : TMP_Text { }

	public class TextMeshPro : TMP_Text { }

	public class TMP_InputField : InputFieldCore<TMP_Text>
	{
		[Serializable] public class SelectionEvent : UnityEvent<string> { }

		[SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
		[SerializeField] SelectionEvent m_OnSelect = new SelectionEvent();
		[SerializeField] SelectionEvent m_OnDeselect = new SelectionEvent();

		protected override void SetLabel(TMP_Text label, string text) { label.text = text; }
		protected override void OnSubmitted() { m_OnSubmit.Invoke(text); }
		public override void OnSelect(UnityEngine.EventSystems.BaseEventData eventData) { base.OnSelect(eventData); m_OnSelect.Invoke(text); }
		public override void OnDeselect(UnityEngine.EventSystems.BaseEventData eventData) { base.OnDeselect(eventData); m_OnDeselect.Invoke(text); }
	}

	public class TMP_Dropdown : DropdownCore<TMP_Dropdown.OptionData, TMP_Text>
	{
		[Serializable]
		public class OptionData : DropdownOption
		{
			public OptionData() { }
			public OptionData(string text) : base(text) { }
			public OptionData(Sprite image) : base(image) { }
			public OptionData(string text, Sprite image) : base(text, image) { }
		}
		protected override void SetLabel(TMP_Text label, string text) { label.text = text; }
		protected override void AddItemLabel(GameObject item, string text)
		{
			// A fresh label object is made for each item, whereas TextMesh Pro's dropdown fills
			// the item text of a copy of its template item.
			var label = new GameObject("Item Label", typeof(RectTransform));
			label.transform.SetParent(item.transform, false);
			label.AddComponent<TextMeshProUGUI>().text = text;
		}
	}
}
