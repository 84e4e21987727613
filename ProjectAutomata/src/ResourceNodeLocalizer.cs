namespace ProjectAutomata
{

/// <summary>
/// Registered with a very low priority value, presumably to order it against other localizers.
/// </summary>
[Localizer(-32767)]
public class ResourceNodeLocalizer : UnityObjectLocalizer
{
    public override bool CanLocalize(object obj)
    {
        return obj is ResourceNode;
    }

    public override void Localize(object target, string key)
    {
        // Base localization runs first; the tooltip is cleared afterwards so it is not
        // overwritten.
        base.Localize(target, key);

        //clear the tooltip text so it doesn't show the resource name, but keep the tooltip component
        var tooltip = ((ResourceNode)target).GetComponent<OpenSimpleTextTooltip>();
        // Only the text is cleared; the tooltip component stays in place.
        if (tooltip) tooltip.text = "";
    }
}
}
