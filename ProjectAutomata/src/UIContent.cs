/*
 * Holds the text, optional icon and optional tooltip for one UI item.
 */
using SVGImporter;

namespace ProjectAutomata
{
  public class UIContent
  {
    public string text;
    public SVGAsset icon;
    public string tooltip;

    public UIContent(string text, SVGAsset icon = null, string tooltip = null)
    {
      this.text = text;
      this.icon = icon;
      this.tooltip = tooltip;
    }
  }
}
