// Stand-in for the engine's UI graphics (UnityEngine.UI): Graphic, Image, Text, VertexHelper, GraphicRaycaster, scalers, fitters and layout groups. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public struct UIVertex
	{
		public Vector3 position;
		public Vector3 normal;
		public Vector4 tangent;
		public Color32 color;
		public Vector4 uv0, uv1, uv2, uv3;
	}

	[Serializable]
	public class RectOffset
	{
		[SerializeField] int m_Left, m_Right, m_Top, m_Bottom;
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { m_Left = left; m_Right = right; m_Top = top; m_Bottom = bottom; }
		public int left { get { return m_Left; } set { m_Left = value; } }
		public int right { get { return m_Right; } set { m_Right = value; } }
		public int top { get { return m_Top; } set { m_Top = value; } }
		public int bottom { get { return m_Bottom; } set { m_Bottom = value; } }
		public int horizontal { get { return m_Left + m_Right; } }
		public int vertical { get { return m_Top + m_Bottom; } }
	}
}

namespace UnityEngine.UI
{
	public class VertexHelper : IDisposable
	{
		readonly List<UIVertex> verts = new List<UIVertex>();
		readonly List<int> indices = new List<int>();
		public void Clear() { verts.Clear(); indices.Clear(); }
		public void AddVert(UIVertex v) { verts.Add(v); }
		/// <summary>
		/// Tangent is left at zero here, where Unity sets a default tangent of (1, 0, 0, -1).
		/// </summary>
		public void AddVert(Vector3 position, Color32 color, Vector4 uv0) { verts.Add(new UIVertex { position = position, color = color, uv0 = uv0, normal = Vector3.back }); }
		public void AddTriangle(int idx0, int idx1, int idx2) { indices.Add(idx0); indices.Add(idx1); indices.Add(idx2); }
		public void Dispose() { Clear(); }
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] protected Material m_Material;
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
		/// <summary>
		/// Gives null when unset, where Unity falls back to a default UI material.
		/// </summary>
		public virtual Material material { get { return m_Material; } set { m_Material = value; } }
		/// <summary>
		/// Null here, where Unity's Graphic gives a white texture.
		/// </summary>
		public virtual Texture mainTexture { get { return null; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

		public virtual void SetNativeSize() { }

		// The mesh a graphic would draw: a quad over its rect unless a subclass builds its own.
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			Rect r = rectTransform.rect;
			vh.Clear();
			vh.AddVert(new Vector3(r.xMin, r.yMin), color, new Vector4(0, 0));
			vh.AddVert(new Vector3(r.xMin, r.yMax), color, new Vector4(0, 1));
			vh.AddVert(new Vector3(r.xMax, r.yMax), color, new Vector4(1, 1));
			vh.AddVert(new Vector3(r.xMax, r.yMin), color, new Vector4(1, 0));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}

		/// <summary>
		/// The point and camera are ignored, so unlike Unity no mask or raycast filter above the
		/// graphic can reject the hit; only CanvasGroup blocksRaycasts counts.
		/// </summary>
		public virtual bool Raycast(Vector2 sp, Camera eventCamera)
		{
			return isActiveAndEnabled && CanvasGroup.Allows(transform, false);
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

		[SerializeField] Sprite m_Sprite;
		[NonSerialized] Sprite m_OverrideSprite;
		[SerializeField] float m_FillAmount = 1f;
		public Type type = Type.Simple;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; } set { m_OverrideSprite = value; } }
		public override Texture mainTexture { get { return overrideSprite != null ? overrideSprite.texture : null; } }

		public float pixelsPerUnit
		{
			get
			{
				float spritePpu = overrideSprite != null ? overrideSprite.pixelsPerUnit : 100f;
				Canvas c = canvas;
				return spritePpu / (c != null ? c.referencePixelsPerUnit : 100f);
			}
		}
		/// <summary>
		/// The image type is ignored; for Sliced and Tiled images Unity uses the sprite's minimum
		/// border size instead of its full rect.
		/// </summary>
		public virtual float preferredWidth { get { return overrideSprite == null ? 0f : overrideSprite.rect.width / pixelsPerUnit; } }
		public virtual float preferredHeight { get { return overrideSprite == null ? 0f : overrideSprite.rect.height / pixelsPerUnit; } }

		public override void SetNativeSize()
		{
			if (overrideSprite == null) return;
			RectTransform rt = rectTransform;
			rt.anchorMax = rt.anchorMin;
			rt.sizeDelta = new Vector2(preferredWidth, preferredHeight);
		}
	}

	// Text size without a font: each visible character is half the font size wide and a line is 1.2
	// font sizes high. Rich-text tags are not counted; a sprite tag counts as one character.
	internal static class TextMetrics
	{
		internal static string[] Lines(string text, bool rich)
		{
			if (string.IsNullOrEmpty(text)) return new string[0];
			var sb = new System.Text.StringBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				int close = rich && text[i] == '<' ? text.IndexOf('>', i) : -1;
				if (close > i)
				{
					string tag = text.Substring(i + 1, close - i - 1);
					if (tag.StartsWith("sprite", StringComparison.OrdinalIgnoreCase)) sb.Append('#');
					else if (tag == "br") sb.Append('\n');
					i = close;
				}
				else sb.Append(text[i]);
			}
			return sb.ToString().Replace("\r", "").Split('\n');
		}
		internal static float Width(string text, bool rich, float size)
		{
			int longest = 0;
			foreach (string l in Lines(text, rich)) longest = Math.Max(longest, l.Length);
			return longest * size * 0.5f;
		}
		internal static float Height(string text, bool rich, float size) { return Lines(text, rich).Length * size * 1.2f; }
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] protected string m_Text = string.Empty;
		public int fontSize = 14;
		public bool supportRichText = true;
		public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
		public virtual float preferredWidth { get { return TextMetrics.Width(m_Text, supportRichText, fontSize); } }
		public virtual float preferredHeight { get { return TextMetrics.Height(m_Text, supportRichText, fontSize); } }
	}

	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster
	{
		Canvas canvas { get { return GetComponent<Canvas>(); } }
		public override Camera eventCamera
		{
			get
			{
				Canvas c = canvas;
				if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay) return null;
				return c.worldCamera != null ? c.worldCamera : Camera.main;
			}
		}
		public override int sortOrderPriority { get { return canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.sortingOrder : base.sortOrderPriority; } }

		// Hits the raycast targets of this canvas under the point; depth is the drawing order.
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			Canvas c = canvas;
			if (c == null || !c.isActiveAndEnabled) return;
			Camera cam = eventCamera;
			Canvas root = c.overrideSorting ? c : c.rootCanvas;
			Graphic[] graphics = c.GetComponentsInChildren<Graphic>();
			for (int i = 0; i < graphics.Length; i++)
			{
				Graphic g = graphics[i];
				if (!g.raycastTarget || !g.isActiveAndEnabled || g.canvas != c) continue;
				if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, cam)) continue;
				if (!g.Raycast(eventData.position, cam)) continue;
				Vector3 world;
				RectTransformUtility.ScreenPointToWorldPointInRectangle(g.rectTransform, eventData.position, cam, out world);
				// Unlike Unity, results stay in hierarchy order instead of being sorted topmost
				// first, and reversed graphics and blocking objects are not filtered out.
				resultAppendList.Add(new RaycastResult
				{
					gameObject = g.gameObject,
					module = this,
					distance = cam == null ? 0f : Vector3.Distance(cam.transform.position, world),
					screenPosition = eventData.position,
					worldPosition = world,
					worldNormal = -g.transform.forward,
					index = resultAppendList.Count,
					depth = i,
					sortingOrder = root.sortingOrder,
				});
			}
		}
	}

	/// <summary>
	/// Empty here; Unity's scaler sets the canvas scaleFactor from its scale mode, so in this stub
	/// scaleFactor changes only when set directly.
	/// </summary>
	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour
	{
	}

	[RequireComponent(typeof(RectTransform))]
	public class AspectRatioFitter : UIBehaviour
	{
		public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
		[SerializeField] AspectMode m_AspectMode = AspectMode.None;
		[SerializeField] float m_AspectRatio = 1f;
		public float aspectRatio { get { return m_AspectRatio; } set { m_AspectRatio = value; Apply(); } }

		/// <summary>
		/// Apply runs only here and when aspectRatio is set; Unity also re-applies when the rect or
		/// its parent resizes.
		/// </summary>
		protected override void OnEnable() { base.OnEnable(); Apply(); }

		void Apply()
		{
			var rt = transform as RectTransform;
			if (rt == null || !IsActive()) return;
			RectTransform parent = rt.parent as RectTransform;
			Vector2 ps = parent != null ? parent.rect.size : Vector2.zero;
			switch (m_AspectMode)
			{
				case AspectMode.WidthControlsHeight: rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rt.rect.width / m_AspectRatio); break;
				case AspectMode.HeightControlsWidth: rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rt.rect.height * m_AspectRatio); break;
				case AspectMode.FitInParent:
				case AspectMode.EnvelopeParent:
					Vector2 size = new Vector2(ps.x, ps.x / m_AspectRatio);
					if ((size.y > ps.y) == (m_AspectMode == AspectMode.FitInParent)) size = new Vector2(ps.y * m_AspectRatio, ps.y);
					rt.anchorMin = Vector2.zero;
					rt.anchorMax = Vector2.one;
					rt.anchoredPosition = Vector2.zero;
					rt.sizeDelta = size - ps;
					break;
			}
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();
		public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing;
	}

	/// <summary>
	/// Arranges no children here; Unity lays them out in a row using padding and spacing.
	/// </summary>
	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}
