/*
 * A toggle that also colours a separate outer label. The label takes the normal colour when the
 * toggle is enabled or deselected. It takes the highlighted colour on select only under HUD key
 * navigation, so pointer selection leaves it at the normal colour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ToggleWithLabelHighlight : Toggle
{
    public TextMeshProUGUI outerLabel;
    public ColorBlock myColours;

    void Start()
    {
        base.Start();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        outerLabel.color = myColours.normalColor;
    }
    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        if (!HUD.AllowKeyNavigation)
        {
            return;
        }
        outerLabel.color = myColours.highlightedColor;
    }
    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        outerLabel.color = myColours.normalColor;
    }
}
