// Stand-in for the engine's event system (UnityEngine.EventSystems): event data, handlers, ExecuteEvents, raycasters.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

	public abstract class AbstractEventData
	{
		protected bool m_Used;
		public virtual bool used { get { return m_Used; } }
		public virtual void Use() { m_Used = true; }
		public virtual void Reset() { m_Used = false; }
	}

	public class BaseEventData : AbstractEventData
	{
		readonly EventSystem m_EventSystem;
		public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
		public BaseInputModule currentInputModule { get { return m_EventSystem != null ? m_EventSystem.currentInputModule : null; } }
		public GameObject selectedObject
		{
			get { return m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null; }
			set { m_EventSystem?.SetSelectedGameObject(value, this); }
		}
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { eligibleForClick = false; pointerId = -1; }

		public GameObject lastPress;
		public RaycastResult pointerPressRaycast;
		public bool eligibleForClick;
		public int pointerId;
		public Vector2 position;
		public Vector2 delta;
		public Vector2 scrollDelta;
		public bool dragging;
		public InputButton button;
		GameObject m_PointerPress;

		public GameObject pointerPress
		{
			get { return m_PointerPress; }
			set { if (m_PointerPress != value) { lastPress = m_PointerPress; m_PointerPress = value; } }
		}
		public Camera pressEventCamera { get { return pointerPressRaycast.module != null ? pointerPressRaycast.module.eventCamera : null; } }
	}

	public struct RaycastResult
	{
		GameObject m_GameObject;
		public BaseRaycaster module;
		public float distance;
		public float index;
		public int depth;
		public int sortingOrder;
		public Vector3 worldPosition;
		public Vector3 worldNormal;
		public Vector2 screenPosition;
		public GameObject gameObject { get { return m_GameObject; } set { m_GameObject = value; } }
		public bool isValid { get { return module != null && gameObject != null; } }
		public void Clear() { this = default(RaycastResult); }
		public override string ToString() { return gameObject == null ? "" : "Name: " + gameObject.name + " depth: " + depth; }
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static T ValidateEventData<T>(BaseEventData data) where T : class
		{
			if (!(data is T)) throw new ArgumentException("Invalid type: " + data?.GetType() + " passed to event expecting " + typeof(T));
			return data as T;
		}

		public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
		public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
		public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
		public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler { get; } = (h, d) => h.OnUpdateSelected(d);
		public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
		public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);

		static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
		{
			var list = new List<T>();
			if (go == null || !go.activeInHierarchy) return list;
			foreach (Component c in go.GetComponents<Component>())
				if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(h);
			return list;
		}

		// Calls the handler on every active, enabled component of the object that implements it.
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			List<T> handlers = Handlers<T>(target);
			foreach (T h in handlers)
			{
				try { functor(h, eventData); }
				catch (Exception e) { Debug.LogException(e); }
			}
			return handlers.Count > 0;
		}

		public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler { return Handlers<T>(go).Count > 0; }

	}

	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public abstract class BaseRaycaster : UIBehaviour
	{
		internal static readonly List<BaseRaycaster> all = new List<BaseRaycaster>();
		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
		public abstract Camera eventCamera { get; }
		public virtual int sortOrderPriority { get { return int.MinValue; } }
		protected override void OnEnable() { base.OnEnable(); all.Add(this); }
		protected override void OnDisable() { all.Remove(this); base.OnDisable(); }
	}

	public abstract class BaseInputModule : UIBehaviour
	{
		public EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }
		public abstract void Process();
	}

	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> systems = new List<EventSystem>();
		public static EventSystem current
		{
			get { systems.RemoveAll(x => x == null); return systems.Count > 0 ? systems[0] : null; }
			set { systems.Remove(value); systems.Insert(0, value); }
		}

		[SerializeField] GameObject m_FirstSelected;
		[NonSerialized] GameObject m_CurrentSelected;
		[NonSerialized] bool m_SelectionGuard;
		[NonSerialized] BaseEventData m_DummyData;

		public GameObject firstSelectedGameObject { get { return m_FirstSelected; } set { m_FirstSelected = value; } }
		public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }
		public bool alreadySelecting { get { return m_SelectionGuard; } }
		public BaseInputModule currentInputModule { get { return GetComponent<BaseInputModule>(); } }
		BaseEventData baseEventDataCache { get { return m_DummyData ?? (m_DummyData = new BaseEventData(this)); } }

		public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, baseEventDataCache); }
		// The old selection gets OnDeselect and the new one OnSelect, as in the engine.
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (m_SelectionGuard) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
			m_SelectionGuard = true;
			try
			{
				if (selected == m_CurrentSelected) return;
				ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
				m_CurrentSelected = selected;
				ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
			}
			finally { m_SelectionGuard = false; }
		}

		// Every enabled raycaster's hits, the front-most first.
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			foreach (BaseRaycaster r in BaseRaycaster.all.ToArray())
				if (r != null && r.IsActive()) r.Raycast(eventData, raycastResults);
			// Hits are ordered only by sortingOrder, then depth, then distance; unlike the
			// engine's comparer, each raycaster's sortOrderPriority, camera depth and sorting
			// layer play no part, so hits from two canvases may come out in another order.
			var sorted = raycastResults.OrderByDescending(r => r.sortingOrder).ThenByDescending(r => r.depth).ThenBy(r => r.distance).ToList();
			raycastResults.Clear();
			raycastResults.AddRange(sorted);
		}

		protected override void OnEnable() { base.OnEnable(); systems.Add(this); }
		protected override void OnDisable() { systems.Remove(this); base.OnDisable(); }
		protected override void Start()
		{
			base.Start();
			if (m_CurrentSelected == null && m_FirstSelected != null) SetSelectedGameObject(m_FirstSelected);
		}

		protected virtual void Update()
		{
			if (current != this) return;
			// The event system itself sends OnUpdateSelected here each frame, even when there is
			// no input module; in the engine this is sent by the input module during its own
			// Process.
			if (m_CurrentSelected != null) ExecuteEvents.Execute(m_CurrentSelected, baseEventDataCache, ExecuteEvents.updateSelectedHandler);
			BaseInputModule m = currentInputModule;
			if (m != null && m.IsActive()) m.Process();
		}

	}
}
