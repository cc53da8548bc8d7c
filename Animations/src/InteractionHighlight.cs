/*
 * Shows a pulsing marker at a position. MoveTo places and activates the highlight and sets its
 * target radius to 1, Hide sets the target to 0, and Update eases the scale toward the target
 * while pulsing the material alpha.
 */
using UnityEngine;

public class InteractionHighlight : MonoBehaviour
{
    public GameObject highlight;

    private Material material;
    private float targetRadius;
    private float currentRadius;
    private Color materialColor;
    
    void Start()
    {
        material = highlight.GetComponent<Renderer>().material;
        materialColor = material.color;
    }

    void Update()
    {
        // Each frame closes a third of the gap; going from 0 toward 1, the radius reads 0.33,
        // 0.56, 0.70.
        currentRadius += (targetRadius - currentRadius) / 3f;
        highlight.transform.localScale = new Vector3(currentRadius, 0.1f, currentRadius);
        materialColor.a = Mathf.Sqrt(0.5f + 0.5f * Mathf.Sin(Time.time / 1.5f * 2 * Mathf.PI));
        material.color = materialColor;
    }

    public void MoveTo(Vector3i position)
    {
        MoveTo(position.ToVector3());
    }
    
    public void MoveTo(Vector3 position)
    {
        targetRadius = 1;
        position.y += 0.1f;
        transform.position = position;
        highlight.SetActive(true);
    }

    public void Hide()
    {
        targetRadius = 0;
    }
}
