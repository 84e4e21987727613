// Stand-in for TextMesh Pro's text components (TMP_Text, TextMeshProUGUI) and font asset:
// they hold the text, font and size the game sets; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
  public class TMP_FontAsset : ScriptableObject
  {
  }

  public abstract class TMP_Text : MaskableGraphic
  {
    [SerializeField]
    protected string m_text = "";

    public virtual string text
    {
      get => m_text;
      set => m_text = value;
    }

    public TMP_FontAsset font;
    public float fontSize = 36f;
  }

  public class TextMeshProUGUI : TMP_Text
  {
  }
}
