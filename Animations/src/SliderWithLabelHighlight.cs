/*
 * A Slider that also tints a separate label. The label gets the normal colour on enable and on
 * deselect, and the highlighted colour on select.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class SliderWithLabelHighlight : Slider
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
        // The base selection still runs, but the label stays in its normal colour while HUD key
        // navigation is off.
        if (!HUD.AllowKeyNavigation) { return; }

        outerLabel.color = myColours.highlightedColor;
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        outerLabel.color = myColours.normalColor;
    }
}
