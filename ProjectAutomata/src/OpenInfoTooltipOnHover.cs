/*
 * A hover tooltip that fills a fresh copy of the InfoText content prefab with a headline and body
 * text set in the inspector; the base class decides when the content is built.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata;

public class OpenInfoTooltipOnHover : OpenTooltipBase
{
    [Header("Static info")]
    public string headline;

    [Multiline]
    public string text;
    protected override GameObject PrepareContent()
    {
        GameObject gameObject = Object.Instantiate<GameObject>(Tooltip.LoadContentPrefab("InfoText"));
        // Only direct children are visited, matched by GameObject name, so renaming Headline or
        // Text in the prefab leaves that field unfilled.
        foreach (object item in gameObject.transform)
        {
            Text component = ((Transform)item).GetComponent<Text>();
            if (component != null)
            {

                if (component.gameObject.name.Equals("Headline"))
                {
                    component.text = headline.ToUpper();
                } else if (component.gameObject.name.Equals("Text"))
                {
                    component.text = text;
                }
            }
        }
        return gameObject;
    }

}
