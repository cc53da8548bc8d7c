// Stand-in for the engine's Selectable, Navigation, ColorBlock, AnimationTriggers, Button and Toggle (UnityEngine.UI).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct Navigation : IEquatable<Navigation>
	{
		[Flags]
		public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

		[SerializeField] Mode m_Mode;
		[SerializeField] bool m_WrapAround;
		[SerializeField] Selectable m_SelectOnUp, m_SelectOnDown, m_SelectOnLeft, m_SelectOnRight;

		public Mode mode { get { return m_Mode; } set { m_Mode = value; } }
		public Selectable selectOnUp { get { return m_SelectOnUp; } set { m_SelectOnUp = value; } }
		public Selectable selectOnDown { get { return m_SelectOnDown; } set { m_SelectOnDown = value; } }
		public Selectable selectOnLeft { get { return m_SelectOnLeft; } set { m_SelectOnLeft = value; } }
		public Selectable selectOnRight { get { return m_SelectOnRight; } set { m_SelectOnRight = value; } }
		public static Navigation defaultNavigation { get { return new Navigation { m_Mode = Mode.Automatic }; } }

		public bool Equals(Navigation o)
		{
			return m_Mode == o.m_Mode && m_SelectOnUp == o.m_SelectOnUp && m_SelectOnDown == o.m_SelectOnDown && m_SelectOnLeft == o.m_SelectOnLeft && m_SelectOnRight == o.m_SelectOnRight;
		}
	}

	[Serializable]
	public struct ColorBlock : IEquatable<ColorBlock>
	{
		[SerializeField] Color m_NormalColor, m_HighlightedColor, m_PressedColor, m_SelectedColor, m_DisabledColor;
		[SerializeField] float m_ColorMultiplier, m_FadeDuration;

		public Color normalColor { get { return m_NormalColor; } set { m_NormalColor = value; } }
		public Color highlightedColor { get { return m_HighlightedColor; } set { m_HighlightedColor = value; } }

		public static ColorBlock defaultColorBlock
		{
			get
			{
				return new ColorBlock
				{
					m_NormalColor = Color.white,
					m_HighlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
					m_PressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
					m_SelectedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
					m_DisabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
					m_ColorMultiplier = 1f,
					m_FadeDuration = 0.1f,
				};
			}
		}
		public bool Equals(ColorBlock o)
		{
			return m_NormalColor == o.m_NormalColor && m_HighlightedColor == o.m_HighlightedColor && m_PressedColor == o.m_PressedColor && m_SelectedColor == o.m_SelectedColor && m_DisabledColor == o.m_DisabledColor && m_ColorMultiplier == o.m_ColorMultiplier && m_FadeDuration == o.m_FadeDuration;
		}
	}

	[Serializable]
	public class AnimationTriggers
	{
		public string normalTrigger = "Normal";
		public string highlightedTrigger = "Highlighted";
		public string pressedTrigger = "Pressed";
		public string selectedTrigger = "Selected";
		public string disabledTrigger = "Disabled";
	}

	/// <summary>
	/// The interface list leaves out IPointerEnterHandler, IPointerExitHandler and IMoveHandler,
	/// which Unity's Selectable implements, so OnPointerEnter and OnPointerExit here are plain
	/// virtual methods.
	/// </summary>
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }
		protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

		static readonly List<Selectable> s_All = new List<Selectable>();
		public static Selectable[] allSelectablesArray { get { s_All.RemoveAll(x => x == null); return s_All.ToArray(); } }

		[SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
		[SerializeField] Transition m_Transition = Transition.ColorTint;
		[SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
		[SerializeField] AnimationTriggers m_AnimationTriggers = new AnimationTriggers();
		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;

		[NonSerialized] bool isPointerInside, isPointerDown, hasSelection;
		[NonSerialized] SelectionState m_State;

		public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }
		public Transition transition { get { return m_Transition; } set { m_Transition = value; } }
		public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }
		public AnimationTriggers animationTriggers { get { return m_AnimationTriggers; } set { m_AnimationTriggers = value; } }
		public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; } }
		public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }
		public Animator animator { get { return GetComponent<Animator>(); } }
		public bool interactable
		{
			get { return m_Interactable; }
			set
			{
				if (m_Interactable == value) return;
				m_Interactable = value;
				if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
					EventSystem.current.SetSelectedGameObject(null);
				Evaluate(false);
			}
		}

		// Interactable unless a CanvasGroup above it says otherwise.
		public virtual bool IsInteractable() { return m_Interactable && CanvasGroup.Allows(transform, true); }

		protected override void Awake()
		{
			base.Awake();
			if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
		}
		protected override void OnEnable()
		{
			base.OnEnable();
			s_All.Add(this);
			if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) hasSelection = true;
			isPointerDown = false;
			Evaluate(true);
		}
		protected override void OnDisable()
		{
			s_All.Remove(this);
			isPointerInside = isPointerDown = hasSelection = false;
			Evaluate(true);
			base.OnDisable();
		}

		protected SelectionState currentSelectionState
		{
			get
			{
				if (!IsInteractable()) return SelectionState.Disabled;
				if (isPointerDown) return SelectionState.Pressed;
				if (hasSelection) return SelectionState.Selected;
				if (isPointerInside) return SelectionState.Highlighted;
				return SelectionState.Normal;
			}
		}

		void Evaluate(bool instant)
		{
			SelectionState s = currentSelectionState;
			if (s == m_State && !instant) return;
			m_State = s;
			DoStateTransition(s, instant);
		}

		// Colours and sprites draw nothing here; the animation transition fires the animator's triggers.
		protected virtual void DoStateTransition(SelectionState state, bool instant)
		{
			if (m_Transition != Transition.Animation || m_AnimationTriggers == null || !isActiveAndEnabled) return;
			Animator a = animator;
			if (a == null || !a.isActiveAndEnabled) return;
			string trigger;
			switch (state)
			{
				case SelectionState.Highlighted: trigger = m_AnimationTriggers.highlightedTrigger; break;
				case SelectionState.Pressed: trigger = m_AnimationTriggers.pressedTrigger; break;
				case SelectionState.Selected: trigger = m_AnimationTriggers.selectedTrigger; break;
				case SelectionState.Disabled: trigger = m_AnimationTriggers.disabledTrigger; break;
				default: trigger = m_AnimationTriggers.normalTrigger; break;
			}
			foreach (string t in new[] { m_AnimationTriggers.normalTrigger, m_AnimationTriggers.highlightedTrigger, m_AnimationTriggers.pressedTrigger, m_AnimationTriggers.selectedTrigger, m_AnimationTriggers.disabledTrigger })
				if (!string.IsNullOrEmpty(t)) a.ResetTrigger(t);
			if (!string.IsNullOrEmpty(trigger)) a.SetTrigger(trigger);
		}

		// The nearest active, navigable selectable whose centre lies in the given world direction.
		public Selectable FindSelectable(Vector3 dir)
		{
			dir = dir.normalized;
			Vector3 localDir = Quaternion.Inverse(transform.rotation) * dir;
			Vector3 pos = transform.TransformPoint(EdgePoint(transform as RectTransform, localDir));
			float best = float.NegativeInfinity;
			Selectable bestPick = null;
			foreach (Selectable sel in allSelectablesArray)
			{
				if (sel == this || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
				var srt = sel.transform as RectTransform;
				Vector3 centre = srt != null ? (Vector3)srt.rect.center : Vector3.zero;
				Vector3 v = sel.transform.TransformPoint(centre) - pos;
				float dot = Vector3.Dot(dir, v);
				if (dot <= 0) continue;
				float score = dot / v.sqrMagnitude;
				if (score > best) { best = score; bestPick = sel; }
			}
			// The navigation's wrapAround is never read; when it is set and no pick is found,
			// Unity wraps to the farthest selectable in the opposite direction.
			return bestPick;
		}
		static Vector3 EdgePoint(RectTransform rt, Vector2 dir)
		{
			if (rt == null) return Vector3.zero;
			Rect r = rt.rect;
			if (dir != Vector2.zero) dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
			return r.center + Vector2.Scale(r.size, dir * 0.5f);
		}

		Selectable FindOn(Selectable explicitTarget, Vector3 localDir, Navigation.Mode axis)
		{
			if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
			if ((m_Navigation.mode & axis) != 0) return FindSelectable(transform.rotation * localDir);
			return null;
		}
		public virtual Selectable FindSelectableOnLeft() { return FindOn(m_Navigation.selectOnLeft, Vector3.left, Navigation.Mode.Horizontal); }
		public virtual Selectable FindSelectableOnRight() { return FindOn(m_Navigation.selectOnRight, Vector3.right, Navigation.Mode.Horizontal); }
		public virtual Selectable FindSelectableOnUp() { return FindOn(m_Navigation.selectOnUp, Vector3.up, Navigation.Mode.Vertical); }
		public virtual Selectable FindSelectableOnDown() { return FindOn(m_Navigation.selectOnDown, Vector3.down, Navigation.Mode.Vertical); }

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			// A null eventData passes as a left-button press here, where Unity reads its button
			// and throws; the same holds for the pointer-up and click handlers.
			if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
			if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
			isPointerDown = true;
			Evaluate(false);
		}
		public virtual void OnPointerUp(PointerEventData eventData)
		{
			if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
			isPointerDown = false;
			Evaluate(false);
		}
		public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; Evaluate(false); }
		public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; Evaluate(false); }
		public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; Evaluate(false); }
		public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; Evaluate(false); }

		public virtual void Select()
		{
			if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
			EventSystem.current.SetSelectedGameObject(gameObject);
		}
	}

	/// <summary>
	/// Unlike Unity's Button, this one does not implement ISubmitHandler, so a submit event does
	/// not click it.
	/// </summary>
	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		void Press()
		{
			if (!IsActive() || !IsInteractable()) return;
			m_OnClick.Invoke();
		}
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
			Press();
		}
	}

	/// <summary>
	/// Likewise no ISubmitHandler here, and the graphic is never shown or hidden as isOn changes,
	/// as Unity does.
	/// </summary>
	public class Toggle : Selectable, IPointerClickHandler
	{
		public enum ToggleTransition { None, Fade }
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		public Graphic graphic;
		[SerializeField] ToggleGroup m_Group;
		[SerializeField] bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public ToggleGroup group
		{
			get { return m_Group; }
			set
			{
				if (m_Group != null) m_Group.UnregisterToggle(this);
				m_Group = value;
				if (m_Group != null && IsActive())
				{
					m_Group.RegisterToggle(this);
					if (m_IsOn) m_Group.NotifyToggleOn(this);
				}
			}
		}
		public bool isOn { get { return m_IsOn; } set { Set(value, true); } }
		public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

		void Set(bool value, bool sendCallback)
		{
			if (m_IsOn == value) return;
			bool before = m_IsOn;
			m_IsOn = value;
			if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
			{
				if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
				{
					m_IsOn = true;
					m_Group.NotifyToggleOn(this, sendCallback);
				}
			}
			// Unity invokes onValueChanged whenever sendCallback is set, even when a group forced
			// the toggle back on; here it fires only on a real change.
			if (sendCallback && m_IsOn != before) onValueChanged.Invoke(m_IsOn);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (m_Group != null) { m_Group.RegisterToggle(this); if (m_IsOn) m_Group.EnsureValidState(); }
		}
		protected override void OnDisable()
		{
			if (m_Group != null) m_Group.UnregisterToggle(this);
			base.OnDisable();
		}

		void InternalToggle()
		{
			if (!IsActive() || !IsInteractable()) return;
			isOn = !isOn;
		}
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
			InternalToggle();
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] bool m_AllowSwitchOff;
		[NonSerialized] readonly List<Toggle> m_Toggles = new List<Toggle>();
		public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

		public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
		public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }
		/// <summary>
		/// No membership check here; Unity throws an ArgumentException when the toggle is not in
		/// this group.
		/// </summary>
		public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
		{
			foreach (Toggle t in m_Toggles.ToArray())
			{
				if (t == toggle) continue;
				if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
			}
		}
		public void EnsureValidState()
		{
			if (!m_AllowSwitchOff && !AnyTogglesOn() && m_Toggles.Count > 0) m_Toggles[0].isOn = true;
			Toggle first = null;
			foreach (Toggle t in m_Toggles)
				if (t.isOn) { if (first == null) first = t; else t.isOn = false; }
		}
		public bool AnyTogglesOn() { return m_Toggles.Exists(t => t.isOn); }
	}
}
