/*
 * Draws one triangle filling its RectTransform in the graphic's colour: apex at the bottom centre
 * and base along the top edge. Each vertex's UV matches its relative position in the rect.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConversationBubblePointer : MaskableGraphic
{
    protected override void OnPopulateMesh(VertexHelper vh)
    {
    	vh.Clear();

    	UIVertex vert = new UIVertex();
		vert.color = color;

		vert.position = new Vector2(rectTransform.rect.center.x, rectTransform.rect.min.y);
		vert.uv0     = new Vector2(0.5f, 0.0f);
		vh.AddVert(vert);

		vert.position = new Vector2(rectTransform.rect.max.x, rectTransform.rect.max.y);
		vert.uv0     = new Vector2(1.0f, 1.0f);
		vh.AddVert(vert);

		vert.position = new Vector2(rectTransform.rect.min.x, rectTransform.rect.max.y);
		vert.uv0      = new Vector2(0.0f, 1.0f);
		vh.AddVert(vert);

	    vh.AddTriangle(0, 1, 2);
    }
}
