// Stand-in for the engine's Slider, Scrollbar, ScrollRect, Dropdown and InputField (UnityEngine.UI).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		[SerializeField] RectTransform m_FillRect, m_HandleRect;
		[SerializeField] Direction m_Direction = Direction.LeftToRight;
		[SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
		[SerializeField] bool m_WholeNumbers;
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

		public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; UpdateVisuals(); } }
		public Direction direction { get { return m_Direction; } set { m_Direction = value; UpdateVisuals(); } }
		public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value, true); } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value, true); } }
		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public virtual float value { get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value, true); } }
		public float normalizedValue
		{
			get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value); }
			set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
		}
		public virtual void SetValueWithoutNotify(float input) { Set(input, false); }

		float Clamp(float input)
		{
			float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
			return m_WholeNumbers ? Mathf.Round(v) : v;
		}
		protected virtual void Set(float input, bool sendCallback)
		{
			float v = Clamp(input);
			if (m_Value == v) return;
			m_Value = v;
			UpdateVisuals();
			if (sendCallback) m_OnValueChanged.Invoke(v);
		}

		int axis { get { return m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1; } }
		bool reverse { get { return m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom; } }

		// The fill and handle rects follow the value through their anchors, as the engine lays them out.
		void UpdateVisuals()
		{
			float n = reverse ? 1f - normalizedValue : normalizedValue;
			if (m_FillRect != null)
			{
				Vector2 min = Vector2.zero, max = Vector2.one;
				if (reverse) min[axis] = n; else max[axis] = n;
				m_FillRect.anchorMin = min;
				m_FillRect.anchorMax = max;
			}
			if (m_HandleRect != null)
			{
				Vector2 min = Vector2.zero, max = Vector2.one;
				min[axis] = max[axis] = n;
				m_HandleRect.anchorMin = min;
				m_HandleRect.anchorMax = max;
			}
		}
		protected override void OnEnable() { base.OnEnable(); Set(m_Value, false); UpdateVisuals(); }

		void UpdateDrag(PointerEventData eventData)
		{
			RectTransform area = (m_HandleRect != null ? m_HandleRect.parent : m_FillRect != null ? m_FillRect.parent : transform) as RectTransform;
			Vector2 local;
			if (area == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(area, eventData.position, eventData.pressEventCamera, out local)) return;
			Rect r = area.rect;
			float n = Mathf.Clamp01((local[axis] - r.min[axis]) / r.size[axis]);
			normalizedValue = reverse ? 1f - n : n;
		}
		/// <summary>
		/// Only the press sets the value. Because this Slider has no OnDrag, moving the pointer
		/// while the button is held changes nothing, unlike the engine's Slider. A press on the
		/// handle also jumps the value to the pointer, whereas the engine keeps the grab offset.
		/// </summary>
		public override void OnPointerDown(PointerEventData eventData)
		{
			base.OnPointerDown(eventData);
			if (eventData != null && eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) UpdateDrag(eventData);
		}
	}

	/// <summary>
	/// Only code can set this value. Unlike the engine's Scrollbar, there are no drag or click
	/// handlers, so pointer input on the bar or its handle moves nothing.
	/// </summary>
	public class Scrollbar : Selectable
	{
		public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
		[Serializable] public class ScrollEvent : UnityEvent<float> { }

		[SerializeField] RectTransform m_HandleRect;
		[SerializeField] Direction m_Direction = Direction.LeftToRight;
		[SerializeField] float m_Value, m_Size = 0.2f;
		[SerializeField] int m_NumberOfSteps;
		[SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();

		public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; UpdateVisuals(); } }
		public Direction direction { get { return m_Direction; } set { m_Direction = value; UpdateVisuals(); } }
		public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); UpdateVisuals(); } }
		public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public float value
		{
			get
			{
				float v = m_Value;
				if (m_NumberOfSteps > 1) v = Mathf.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
				return v;
			}
			set { Set(value, true); }
		}
		public virtual void SetValueWithoutNotify(float input) { Set(input, false); }

		void Set(float input, bool sendCallback)
		{
			float old = m_Value;
			m_Value = Mathf.Clamp01(input);
			if (old == value) return;
			UpdateVisuals();
			if (sendCallback) m_OnValueChanged.Invoke(value);
		}

		int axis { get { return m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1; } }
		bool reverse { get { return m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom; } }

		void UpdateVisuals()
		{
			if (m_HandleRect == null) return;
			Vector2 min = Vector2.zero, max = Vector2.one;
			float start = value * (1f - m_Size);
			if (reverse) { min[axis] = 1f - start - m_Size; max[axis] = 1f - start; }
			else { min[axis] = start; max[axis] = start + m_Size; }
			m_HandleRect.anchorMin = min;
			m_HandleRect.anchorMax = max;
		}
		protected override void OnEnable() { base.OnEnable(); UpdateVisuals(); }

	}

	/// <summary>
	/// Content moves only through the scrollbars or code. Unlike the engine's ScrollRect, there are
	/// no drag or scroll-wheel handlers, no inertia and no elastic or clamped bounds.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		[Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] RectTransform m_Content, m_Viewport;
		[SerializeField] Scrollbar m_HorizontalScrollbar, m_VerticalScrollbar;
		public bool horizontal = true;
		public bool vertical = true;
		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
		[NonSerialized] Vector2 prevPosition = new Vector2(float.NaN, float.NaN);

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public Scrollbar horizontalScrollbar
		{
			get { return m_HorizontalScrollbar; }
			set { Hook(m_HorizontalScrollbar, false, SetHorizontalNormalizedPosition); m_HorizontalScrollbar = value; Hook(value, IsActive(), SetHorizontalNormalizedPosition); }
		}
		public Scrollbar verticalScrollbar
		{
			get { return m_VerticalScrollbar; }
			set { Hook(m_VerticalScrollbar, false, SetVerticalNormalizedPosition); m_VerticalScrollbar = value; Hook(value, IsActive(), SetVerticalNormalizedPosition); }
		}
		static void Hook(Scrollbar bar, bool on, UnityAction<float> call)
		{
			if (bar == null) return;
			bar.onValueChanged.RemoveListener(call);
			if (on) bar.onValueChanged.AddListener(call);
		}

		RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : transform as RectTransform; } }

		// The content's rect in the viewport's space.
		void Bounds(out Rect view, out Rect contentRect)
		{
			view = viewRect.rect;
			var corners = new Vector3[4];
			m_Content.GetWorldCorners(corners);
			Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
			foreach (Vector3 c in corners)
			{
				Vector2 p = viewRect.InverseTransformPoint(c);
				min = Vector2.Min(min, p);
				max = Vector2.Max(max, p);
			}
			contentRect = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
		}

		float GetNormalized(int axis)
		{
			if (m_Content == null) return 0f;
			Rect view, c;
			Bounds(out view, out c);
			float hidden = c.size[axis] - view.size[axis];
			if (hidden <= 0f) return view.min[axis] > c.min[axis] ? 1f : 0f;
			return (view.min[axis] - c.min[axis]) / hidden;
		}
		public virtual void SetNormalizedPosition(float value, int axis)
		{
			if (m_Content == null) return;
			Rect view, c;
			Bounds(out view, out c);
			float hidden = c.size[axis] - view.size[axis];
			float offset = view.min[axis] - value * hidden - c.min[axis];
			if (Mathf.Abs(offset) <= 0.01f) return;
			Vector2 move = Vector2.zero;
			move[axis] = offset;
			m_Content.anchoredPosition += (Vector2)m_Content.parent.InverseTransformVector(viewRect.TransformVector(move));
		}
		public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalizedPosition(value, 0); } }
		public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalizedPosition(value, 1); } }
		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
		}
		void SetHorizontalNormalizedPosition(float value) { SetNormalizedPosition(value, 0); }
		void SetVerticalNormalizedPosition(float value) { SetNormalizedPosition(value, 1); }

		protected override void OnEnable()
		{
			base.OnEnable();
			Hook(m_HorizontalScrollbar, true, SetHorizontalNormalizedPosition);
			Hook(m_VerticalScrollbar, true, SetVerticalNormalizedPosition);
		}
		protected override void OnDisable()
		{
			Hook(m_HorizontalScrollbar, false, SetHorizontalNormalizedPosition);
			Hook(m_VerticalScrollbar, false, SetVerticalNormalizedPosition);
			base.OnDisable();
		}

		// Keeps the scrollbars on the content's position and reports moves, once a frame.
		protected virtual void LateUpdate()
		{
			if (m_Content == null) return;
			Rect view, c;
			Bounds(out view, out c);
			Vector2 pos = normalizedPosition;
			if (m_HorizontalScrollbar != null)
			{
				m_HorizontalScrollbar.size = c.width > 0f ? Mathf.Clamp01(view.width / c.width) : 1f;
				m_HorizontalScrollbar.value = pos.x;
			}
			if (m_VerticalScrollbar != null)
			{
				m_VerticalScrollbar.size = c.height > 0f ? Mathf.Clamp01(view.height / c.height) : 1f;
				m_VerticalScrollbar.value = pos.y;
			}
			if (pos != prevPosition && !(float.IsNaN(prevPosition.x)))
				m_OnValueChanged.Invoke(pos);
			prevPosition = pos;
		}

	}

	[Serializable]
	public class DropdownOption
	{
		[SerializeField] string m_Text;
		[SerializeField] Sprite m_Image;
		public DropdownOption() { }
		public DropdownOption(string text) { m_Text = text; }
		public DropdownOption(Sprite image) { m_Image = image; }
		public DropdownOption(string text, Sprite image) { m_Text = text; m_Image = image; }
		public string text { get { return m_Text; } set { m_Text = value; } }
		public Sprite image { get { return m_Image; } set { m_Image = value; } }
	}

	// The shared part of the engine's two dropdowns: options, value and an item list the host can click.
	// While open, a child "Dropdown List" holds one Toggle per option, named "Item <i>: <text>".
	public abstract class DropdownCore<TOption, TLabel> : Selectable, IPointerClickHandler
		where TOption : DropdownOption, new() where TLabel : Component
	{
		[Serializable] public class DropdownEvent : UnityEvent<int> { }

		[SerializeField] List<TOption> m_Options = new List<TOption>();
		[SerializeField] int m_Value;
		[SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();
		[SerializeField] protected TLabel m_CaptionText;
		[SerializeField] protected Image m_CaptionImage;
		public RectTransform template;
		[NonSerialized] GameObject m_List;

		public List<TOption> options { get { return m_Options; } set { m_Options = value; RefreshShownValue(); } }
		public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public TLabel captionText { get { return m_CaptionText; } set { m_CaptionText = value; RefreshShownValue(); } }
		public int value { get { return m_Value; } set { Set(value, true); } }
		public void SetValueWithoutNotify(int input) { Set(input, false); }

		protected abstract void SetLabel(TLabel label, string text);
		protected abstract void AddItemLabel(GameObject item, string text);

		void Set(int input, bool sendCallback)
		{
			if (m_Options.Count == 0) return;
			input = Mathf.Clamp(input, 0, m_Options.Count - 1);
			if (input == m_Value) return;
			m_Value = input;
			RefreshShownValue();
			if (sendCallback) m_OnValueChanged.Invoke(m_Value);
		}

		public void RefreshShownValue()
		{
			TOption data = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)] : new TOption();
			if (m_CaptionText != null) SetLabel(m_CaptionText, data.text ?? "");
			if (m_CaptionImage != null) { m_CaptionImage.sprite = data.image; m_CaptionImage.enabled = data.image != null; }
		}

		public void AddOptions(List<TOption> options) { m_Options.AddRange(options); RefreshShownValue(); }
		public void AddOptions(List<string> options) { foreach (string s in options) m_Options.Add(new TOption { text = s }); RefreshShownValue(); }
		public void AddOptions(List<Sprite> options) { foreach (Sprite s in options) m_Options.Add(new TOption { image = s }); RefreshShownValue(); }
		public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }

		protected override void Start() { base.Start(); RefreshShownValue(); }
		protected override void OnDisable() { ImmediateDestroyDropdownList(); base.OnDisable(); }

		public virtual void Show()
		{
			if (!IsActive() || !IsInteractable() || m_List != null) return;
			// The base CreateDropdownList ignores the template and returns an empty object,
			// whereas the engine instantiates a copy of the template. The items here get no layout
			// from it, and no blocker is made, so a click outside the list does not close it.
			m_List = CreateDropdownList(template != null ? template.gameObject : null);
			m_List.name = "Dropdown List";
			m_List.transform.SetParent(transform, false);
			Toggle selected = null;
			for (int i = 0; i < m_Options.Count; i++)
			{
				int index = i;
				var item = new GameObject("Item " + i + ": " + (m_Options[i].text ?? ""), typeof(RectTransform));
				item.transform.SetParent(m_List.transform, false);
				Toggle t = item.AddComponent<Toggle>();
				t.SetIsOnWithoutNotify(i == m_Value);
				t.onValueChanged.AddListener(on => OnSelectItem(index));
				AddItemLabel(item, m_Options[i].text ?? "");
				if (i == m_Value) selected = t;
			}
			if (selected != null && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(selected.gameObject);
		}
		public virtual void Hide()
		{
			if (m_List == null) return;
			// The list is destroyed at once, without the short fade and delayed destroy that the
			// engine's Dropdown uses.
			DestroyDropdownList(m_List);
			m_List = null;
			if (IsActive() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
		}
		void ImmediateDestroyDropdownList()
		{
			if (m_List == null) return;
			DestroyDropdownList(m_List);
			m_List = null;
		}
		protected virtual GameObject CreateDropdownList(GameObject template) { return new GameObject("Dropdown List", typeof(RectTransform)); }
		protected virtual void DestroyDropdownList(GameObject dropdownList) { Destroy(dropdownList); }

		void OnSelectItem(int index)
		{
			value = index;
			Hide();
		}

		public virtual void OnPointerClick(PointerEventData eventData) { Show(); }
	}

	public class Dropdown : DropdownCore<Dropdown.OptionData, Text>
	{
		[Serializable]
		public class OptionData : DropdownOption
		{
			public OptionData() { }
			public OptionData(string text) : base(text) { }
			public OptionData(Sprite image) : base(image) { }
			public OptionData(string text, Sprite image) : base(text, image) { }
		}
		protected override void SetLabel(Text label, string text) { label.text = text; }
		protected override void AddItemLabel(GameObject item, string text)
		{
			var label = new GameObject("Item Label", typeof(RectTransform));
			label.transform.SetParent(item.transform, false);
			label.AddComponent<Text>().text = text;
		}
	}

	// The shared part of the engine's two input fields.
	public abstract class InputFieldCore<TLabel> : Selectable, IPointerClickHandler, IUpdateSelectedHandler where TLabel : Component
	{
		public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[Serializable] public class SubmitEvent : UnityEvent<string> { }

		[SerializeField] protected TLabel m_TextComponent;
		[SerializeField] protected Graphic m_Placeholder;
		[SerializeField] protected string m_Text = string.Empty;
		public int characterLimit;
		public bool readOnly;
		public LineType lineType = LineType.SingleLine;
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
		[NonSerialized] bool m_Focused;
		[NonSerialized] bool m_AllSelected;
		public bool onFocusSelectAll = true;

		public TLabel textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
		public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public bool isFocused { get { return m_Focused; } }
		public string text { get { return m_Text; } set { SetText(value, true); } }
		public void SetTextWithoutNotify(string input) { SetText(input, false); }

		protected abstract void SetLabel(TLabel label, string text);
		protected virtual void OnSubmitted() { }

		void SetText(string value, bool sendCallback)
		{
			value = value ?? "";
			if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
			if (m_Text == value) return;
			m_Text = value;
			UpdateLabel();
			if (sendCallback) m_OnValueChanged.Invoke(m_Text);
		}
		void UpdateLabel()
		{
			if (m_TextComponent != null) SetLabel(m_TextComponent, m_Text);
			if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
		}

		// Focusing selects all the text (onFocusSelectAll), so what is typed next replaces it.
		public void ActivateInputField() { if (IsActive() && IsInteractable() && !m_Focused) { m_Focused = true; m_AllSelected = onFocusSelectAll; } }
		public void DeactivateInputField()
		{
			if (!m_Focused) return;
			m_Focused = false;
			m_OnEndEdit.Invoke(m_Text);
		}
		protected override void OnEnable() { base.OnEnable(); UpdateLabel(); }
		/// <summary>
		/// Disabling drops focus without invoking onEndEdit, whereas the engine's OnDisable goes
		/// through DeactivateInputField and so does invoke it.
		/// </summary>
		protected override void OnDisable() { m_Focused = false; base.OnDisable(); }
		public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
		public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
			ActivateInputField();
		}
		// Typing while focused: Input.inputString is applied each frame; '\b' deletes, '\n' or '\r' submits a single line.
		public virtual void OnUpdateSelected(BaseEventData eventData)
		{
			// Text is edited only at its end. There is no caret or partial selection, so arrow
			// keys and mouse placement do nothing, unlike the engine's field. Characters typed
			// past characterLimit are only cut when the text is set.
			string typed = Input.inputString;
			if (!m_Focused || readOnly || string.IsNullOrEmpty(typed)) return;
			var sb = new System.Text.StringBuilder(m_Text);
			bool submit = false;
			foreach (char ch in typed)
			{
				if ((ch == '\n' || ch == '\r') && lineType != LineType.MultiLineNewline) { submit = true; break; }
				if (m_AllSelected) { sb.Clear(); m_AllSelected = false; if (ch == '\b') continue; }
				if (ch == '\b') { if (sb.Length > 0) sb.Length--; }
				else sb.Append(ch == '\r' ? '\n' : ch);
			}
			text = sb.ToString();
			if (submit) { OnSubmitted(); DeactivateInputField(); }
		}
	}

	public class InputField : InputFieldCore<Text>
	{
		protected override void SetLabel(Text label, string text) { label.text = text; }
	}
}
