// Stand-in for the engine's StandaloneInputModule (UnityEngine.EventSystems): the legacy Input's mouse and keys sent as UI events.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	// Arrow keys move the selection, Return/Enter submits, Escape cancels; the left mouse button
	// presses, clicks and drags whatever the raycasters find under Input.mousePosition.
	public class StandaloneInputModule : BaseInputModule
	{
		[System.NonSerialized] PointerEventData m_Pointer;
		[System.NonSerialized] readonly List<RaycastResult> m_Hits = new List<RaycastResult>();

		public override bool IsPointerOverGameObject(int pointerId) { return m_Pointer != null && m_Pointer.pointerEnter != null; }

		public override void Process()
		{
			EventSystem es = eventSystem;
			if (es == null) return;
			if (es.sendNavigationEvents) SendKeys(es);
			if (Input.mousePresent) ProcessMouse(es);
		}

		void SendKeys(EventSystem es)
		{
			GameObject selected = es.currentSelectedGameObject;
			if (selected == null) return;
			MoveDirection dir = MoveDirection.None;
			if (Input.GetKeyDown(KeyCode.LeftArrow)) dir = MoveDirection.Left;
			else if (Input.GetKeyDown(KeyCode.RightArrow)) dir = MoveDirection.Right;
			else if (Input.GetKeyDown(KeyCode.UpArrow)) dir = MoveDirection.Up;
			else if (Input.GetKeyDown(KeyCode.DownArrow)) dir = MoveDirection.Down;
			if (dir != MoveDirection.None)
			{
				var axis = new AxisEventData(es) { moveDir = dir };
				axis.moveVector = dir == MoveDirection.Left ? Vector2.left : dir == MoveDirection.Right ? Vector2.right : dir == MoveDirection.Up ? Vector2.up : Vector2.down;
				ExecuteEvents.Execute(selected, axis, ExecuteEvents.moveHandler);
			}
			if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
				ExecuteEvents.Execute(es.currentSelectedGameObject, new BaseEventData(es), ExecuteEvents.submitHandler);
			if (Input.GetKeyDown(KeyCode.Escape))
				ExecuteEvents.Execute(es.currentSelectedGameObject, new BaseEventData(es), ExecuteEvents.cancelHandler);
		}

		void ProcessMouse(EventSystem es)
		{
			Vector2 pos = Input.mousePosition;
			if (m_Pointer == null) m_Pointer = new PointerEventData(es) { position = pos };
			PointerEventData p = m_Pointer;
			p.Reset();
			p.delta = pos - p.position;
			p.position = pos;
			p.scrollDelta = Input.mouseScrollDelta;
			p.button = PointerEventData.InputButton.Left;
			es.RaycastAll(p, m_Hits);
			p.pointerCurrentRaycast = m_Hits.Count > 0 ? m_Hits[0] : new RaycastResult();
			GameObject over = p.pointerCurrentRaycast.gameObject;

			if (Input.GetMouseButtonDown(0))
			{
				p.eligibleForClick = true;
				p.delta = Vector2.zero;
				p.dragging = false;
				p.useDragThreshold = true;
				p.pressPosition = pos;
				p.pointerPressRaycast = p.pointerCurrentRaycast;
				if (ExecuteEvents.GetEventHandler<ISelectHandler>(over) != es.currentSelectedGameObject) es.SetSelectedGameObject(null, p);
				GameObject press = ExecuteEvents.ExecuteHierarchy(over, p, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
				float now = Time.unscaledTime;
				p.clickCount = press == p.lastPress && now - p.clickTime < 0.3f ? p.clickCount + 1 : 1;
				p.clickTime = now;
				p.pointerPress = press;
				p.rawPointerPress = over;
				p.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
				if (p.pointerDrag != null) ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.initializePotentialDrag);
			}
			else if (p.pointerDrag != null && Input.GetMouseButton(0))
			{
				if (!p.dragging && (!p.useDragThreshold || (pos - p.pressPosition).sqrMagnitude >= es.pixelDragThreshold * es.pixelDragThreshold))
				{
					ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.beginDragHandler);
					p.dragging = true;
				}
				if (p.dragging && p.delta != Vector2.zero)
				{
					if (p.pointerPress != p.pointerDrag) { ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerUpHandler); p.eligibleForClick = false; p.pointerPress = null; p.rawPointerPress = null; }
					ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.dragHandler);
				}
			}

			if (Input.GetMouseButtonUp(0))
			{
				ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerUpHandler);
				if (p.pointerPress != null && p.eligibleForClick && p.pointerPress == ExecuteEvents.GetEventHandler<IPointerClickHandler>(over))
					ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerClickHandler);
				if (p.pointerDrag != null && p.dragging) ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.endDragHandler);
				p.eligibleForClick = false;
				p.pointerPress = null;
				p.rawPointerPress = null;
				p.dragging = false;
				p.pointerDrag = null;
			}

			if (p.scrollDelta != Vector2.zero) ExecuteEvents.ExecuteHierarchy(over, p, ExecuteEvents.scrollHandler);
			EnterExit(p, over);
		}

		// Exit goes to the old hovered object and its parents up to the one shared with the new, enter to the new side.
		static void EnterExit(PointerEventData p, GameObject over)
		{
			if (over == p.pointerEnter) return;
			Transform common = null;
			if (p.pointerEnter != null && over != null)
				for (Transform t = over.transform; t != null && common == null; t = t.parent)
					if (p.pointerEnter.transform.IsChildOf(t)) common = t;
			if (p.pointerEnter != null)
				for (Transform t = p.pointerEnter.transform; t != null && t != common; t = t.parent)
				{
					ExecuteEvents.Execute(t.gameObject, p, ExecuteEvents.pointerExitHandler);
					p.hovered.Remove(t.gameObject);
				}
			p.pointerEnter = over;
			if (over != null)
				for (Transform t = over.transform; t != null && t != common; t = t.parent)
				{
					ExecuteEvents.Execute(t.gameObject, p, ExecuteEvents.pointerEnterHandler);
					p.hovered.Add(t.gameObject);
				}
		}
	}
}
