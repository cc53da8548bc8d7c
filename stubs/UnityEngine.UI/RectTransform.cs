// Stand-in for the engine's RectTransform, RectTransformUtility, Canvas and CanvasGroup (UnityEngine).
using System;

namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

	// The rect is worked out from the parent's rect, the anchors, sizeDelta and pivot; localPosition is
	// kept by the core Transform and anchoredPosition is read from it relative to the anchor point.
	public class RectTransform : Transform
	{
		public enum Axis { Horizontal = 0, Vertical = 1 }
		public delegate void ReapplyDrivenProperties(RectTransform driven);
		public static event ReapplyDrivenProperties reapplyDrivenProperties;

		[SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		[SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		[SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);
		[SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		internal static void RaiseReapply(RectTransform rt) { reapplyDrivenProperties?.Invoke(rt); }

		// A root screen-space canvas takes its size, scale and position from the screen.
		void Sync()
		{
			if (parentTransform != null || owner == null) return;
			GetComponent<Canvas>()?.DriveRoot(this);
		}
		internal void SetRoot(Vector2 size, float scale, Vector3 centre)
		{
			m_AnchorMin = m_AnchorMax = Vector2.zero;
			m_Pivot = new Vector2(0.5f, 0.5f);
			m_SizeDelta = size;
			if (localScale != new Vector3(scale, scale, scale)) localScale = new Vector3(scale, scale, scale);
			if (localPosition != centre) localPosition = centre;
		}

		Rect ParentRect
		{
			get
			{
				var p = parentTransform as RectTransform;
				return p != null ? p.rect : new Rect(0, 0, 0, 0);
			}
		}

		public Rect rect
		{
			get
			{
				Sync();
				Vector2 size = m_SizeDelta + Vector2.Scale(m_AnchorMax - m_AnchorMin, ParentRect.size);
				return new Rect(-Vector2.Scale(m_Pivot, size), size);
			}
		}
		public Vector2 anchorMin { get { return m_AnchorMin; } set { KeepAnchored(() => m_AnchorMin = value); } }
		public Vector2 anchorMax { get { return m_AnchorMax; } set { KeepAnchored(() => m_AnchorMax = value); } }
		public Vector2 pivot { get { return m_Pivot; } set { KeepAnchored(() => m_Pivot = value); } }
		public Vector2 sizeDelta { get { Sync(); return m_SizeDelta; } set { KeepAnchored(() => m_SizeDelta = value); } }

		Vector2 AnchorPoint
		{
			get
			{
				Rect pr = ParentRect;
				return pr.position + Vector2.Scale(pr.size, m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot));
			}
		}
		public Vector2 anchoredPosition
		{
			get { Sync(); return (Vector2)localPosition - AnchorPoint; }
			set { Vector2 a = AnchorPoint + value; localPosition = new Vector3(a.x, a.y, localPosition.z); }
		}
		public Vector3 anchoredPosition3D
		{
			get { Vector2 a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
			set { anchoredPosition = value; localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
		}
		void KeepAnchored(Action change)
		{
			Vector2 a = anchoredPosition;
			change();
			anchoredPosition = a;
		}

		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
			set
			{
				Vector2 d = value - offsetMin;
				sizeDelta -= d;
				anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
			}
		}
		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
			set
			{
				Vector2 d = value - offsetMax;
				sizeDelta += d;
				anchoredPosition += Vector2.Scale(d, pivot);
			}
		}

		public void GetLocalCorners(Vector3[] corners)
		{
			Rect r = rect;
			corners[0] = new Vector3(r.xMin, r.yMin);
			corners[1] = new Vector3(r.xMin, r.yMax);
			corners[2] = new Vector3(r.xMax, r.yMax);
			corners[3] = new Vector3(r.xMax, r.yMin);
		}
		public void GetWorldCorners(Vector3[] corners)
		{
			GetLocalCorners(corners);
			for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
		}
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis;
			Vector2 s = sizeDelta;
			s[i] = size - ParentRect.size[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
			sizeDelta = s;
		}
	}

	public static class RectTransformUtility
	{
		// Screen point to a point on the rect's plane, in the rect's local space.
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Vector3 world;
			if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world)) return false;
			localPoint = rect.InverseTransformPoint(world);
			return true;
		}
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector3.zero;
			Ray ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward) : cam.ScreenPointToRay(screenPoint);
			var plane = new Plane(rect.rotation * Vector3.back, rect.position);
			float enter;
			if (!plane.Raycast(ray, out enter)) return false;
			worldPoint = ray.GetPoint(enter);
			return true;
		}
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector2 local;
			return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local) && rect.rect.Contains(local);
		}
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint); }
	}

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
		public Camera worldCamera;
		public bool overrideSorting;
		public int sortingOrder;
		public float referencePixelsPerUnit = 100f;
		[SerializeField] float m_ScaleFactor = 1f;
		[NonSerialized] Vector2 drivenScreen;
		[NonSerialized] bool driving;

		public float scaleFactor
		{
			get { return m_ScaleFactor; }
			set
			{
				m_ScaleFactor = Mathf.Max(0.0001f, value);
				var rt = transform as RectTransform;
				if (rt != null && rt.parent == null) DriveRoot(rt);
			}
		}
		public Canvas rootCanvas
		{
			get
			{
				Canvas c = this;
				for (Transform t = transform.parent; t != null; t = t.parent) { Canvas p = t.GetComponent<Canvas>(); if (p != null) c = p; }
				return c;
			}
		}

		/// <summary>
		/// Both screen-space modes get a rect the size of the screen, centred at half its width and
		/// height; Unity places a ScreenSpaceCamera canvas that has a camera at planeDistance in
		/// front of that camera.
		/// </summary>
		internal void DriveRoot(RectTransform rt)
		{
			if (renderMode == RenderMode.WorldSpace || driving) return;
			driving = true;
			var screen = new Vector2(Screen.width, Screen.height);
			rt.SetRoot(screen / m_ScaleFactor, m_ScaleFactor, new Vector3(screen.x * 0.5f, screen.y * 0.5f, 0f));
			bool changed = screen != drivenScreen;
			drivenScreen = screen;
			driving = false;
			if (changed) RectTransform.RaiseReapply(rt);
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		[SerializeField] float m_Alpha = 1f;
		public bool interactable = true;
		public bool blocksRaycasts = true;
		public bool ignoreParentGroups;
		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }

		// Walks the groups from the object up, as the engine combines them for interaction and raycasts.
		internal static bool Allows(Transform t, bool forInteraction)
		{
			for (; t != null; t = t.parent)
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
				{
					if (!g.enabled) continue;
					if (!(forInteraction ? g.interactable : g.blocksRaycasts)) return false;
					if (g.ignoreParentGroups) return true;
				}
			return true;
		}
	}
}
