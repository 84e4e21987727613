// Stand-in for the engine's UI graphics (UnityEngine.UI Graphic, MaskableGraphic, Image, RawImage,
// Text, VertexHelper) and the canvas components: they hold what the game sets; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
  public class VertexHelper {
    private readonly List<Vector3> _positions = new List<Vector3>();
    private readonly List<Color32> _colors = new List<Color32>();
    private readonly List<Vector2> _uvs = new List<Vector2>();
    private readonly List<int> _indices = new List<int>();

    public int currentVertCount => _positions.Count;

    public void Clear() {
      _positions.Clear();
      _colors.Clear();
      _uvs.Clear();
      _indices.Clear();
    }

    public void AddVert(Vector3 position, Color32 color, Vector2 uv0) {
      _positions.Add(position);
      _colors.Add(color);
      _uvs.Add(uv0);
    }

    public void AddTriangle(int idx0, int idx1, int idx2) {
      _indices.Add(idx0);
      _indices.Add(idx1);
      _indices.Add(idx2);
    }
  }

  public abstract class Graphic : UIBehaviour {
    [SerializeField]
    private Color m_Color = Color.white;

    public virtual Color color {
      get => m_Color;
      set => m_Color = value;
    }

    public RectTransform rectTransform => transform as RectTransform;

    /// <summary>Nothing is redrawn here.</summary>
    public virtual void SetAllDirty() { }

    /// <summary>Fills the mesh the graphic draws; the engine would call it on a rebuild.</summary>
    protected virtual void OnPopulateMesh(VertexHelper vh) {
      // Only clears the helper, unlike the engine's Graphic, which then adds a four-vertex quad
      // over the rect in the graphic's color; an override that calls the base method gets an empty
      // mesh here.
      vh.Clear();
    }
  }

  public abstract class MaskableGraphic : Graphic { }

  public class Image : MaskableGraphic {
    private Sprite _overrideSprite;

    [SerializeField]
    private Sprite m_Sprite;

    public Sprite sprite {
      get => m_Sprite;
      set => m_Sprite = value;
    }

    /// <summary>Shown instead of sprite while set.</summary>
    public Sprite overrideSprite {
      get => _overrideSprite != null ? _overrideSprite : sprite;
      set => _overrideSprite = value;
    }

    [SerializeField]
    private float m_FillAmount = 1;

    public float fillAmount {
      get => m_FillAmount;
      // Any value is stored as given, unlike the engine's Image, which clamps fillAmount to 0–1;
      // setting 1.5 reads back 1.5 here.
      set => m_FillAmount = value;
    }

  }

  public class RawImage : MaskableGraphic {
    [SerializeField]
    private Texture m_Texture;

    public Texture texture {
      get => m_Texture;
      set => m_Texture = value;
    }
  }

  public class Text : MaskableGraphic {
    [SerializeField]
    private string m_Text = "";

    public virtual string text {
      get => m_Text;
      set => m_Text = value;
    }

    [SerializeField]
    private int m_FontSize = 14;

    public int fontSize {
      get => m_FontSize;
      set => m_FontSize = value;
    }

    [SerializeField]
    private Font m_Font;

    public Font font {
      get => m_Font;
      set => m_Font = value;
    }
  }
}

namespace UnityEngine {
  public sealed class Font : Object { }

  [RequireComponent(typeof(RectTransform))]
  public sealed class Canvas : Behaviour { }

  public sealed class CanvasGroup : Behaviour {
    [SerializeField]
    private float m_Alpha = 1;

    public float alpha {
      get => m_Alpha;
      set => m_Alpha = value;
    }

    [SerializeField]
    private bool m_Interactable = true;

    public bool interactable {
      get => m_Interactable;
      set => m_Interactable = value;
    }

    [SerializeField]
    private bool m_BlocksRaycasts = true;

    public bool blocksRaycasts {
      get => m_BlocksRaycasts;
      set => m_BlocksRaycasts = value;
    }

  }

  public static class RectTransformUtility {
    /// <summary>A null camera means a screen-space overlay: the point is already in screen space.</summary>
    public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) {
      return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
    }

    public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint) {
      Ray ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100), Vector3.forward) : cam.ScreenPointToRay(screenPoint);
      var plane = new Plane(rect.rotation * Vector3.back, rect.position);
      if (!plane.Raycast(ray, out float distance)) {
        worldPoint = Vector3.zero;
        return false;
      }
      worldPoint = ray.GetPoint(distance);
      return true;
    }

    public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint) {
      if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) {
        localPoint = Vector2.zero;
        return false;
      }
      localPoint = rect.InverseTransformPoint(world);
      return true;
    }
  }
}
