// Stand-in for the post-processing stack (UnityEngine.Rendering.PostProcessing): effect settings with
// their parameters, profiles, volumes and the layer hold what the game sets and reads; effect renderers
// get a render context, but no frame is rendered here, so nothing calls them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering.PostProcessing {
  public enum PostProcessEvent {
    BeforeTransparent = 0,
    BeforeStack = 1,
    AfterStack = 2
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class PostProcessAttribute : Attribute {
    public readonly Type renderer;
    public readonly PostProcessEvent eventType;
    public readonly string menuItem;
    public readonly bool allowInSceneView;

    public PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem, bool allowInSceneView = true) {
      this.renderer = renderer;
      this.eventType = eventType;
      this.menuItem = menuItem;
      this.allowInSceneView = allowInSceneView;
    }
  }

  [Serializable]
  public abstract class ParameterOverride {
    public bool overrideState;

    public abstract T GetValue<T>();
  }

  /// <summary>A setting's value and whether the setting overrides it.</summary>
  [Serializable]
  public class ParameterOverride<T> : ParameterOverride {
    public T value;

    public override TValue GetValue<TValue>() => (TValue)(object)value;

    public virtual void Override(T x) {
      overrideState = true;
      value = x;
    }

    public static implicit operator T(ParameterOverride<T> prop) => prop.value;
  }

  [Serializable]
  public sealed class FloatParameter : ParameterOverride<float> { }

  [Serializable]
  public sealed class IntParameter : ParameterOverride<int> { }

  [Serializable]
  public sealed class BoolParameter : ParameterOverride<bool> { }

  [Serializable]
  public sealed class ColorParameter : ParameterOverride<Color> { }

  [Serializable]
  public sealed class Vector4Parameter : ParameterOverride<Vector4> { }

  public enum TextureParameterDefault {
    None,
    Black,
    White,
    Transparent,
    Lut2D
  }

  [Serializable]
  public sealed class TextureParameter : ParameterOverride<Texture> {
    public TextureParameterDefault defaultState = TextureParameterDefault.Black;
  }

  /// <summary>The settings of one effect, kept in profiles.</summary>
  [Serializable]
  public class PostProcessEffectSettings : ScriptableObject {
    public BoolParameter enabled = new BoolParameter { overrideState = true, value = false };

    public virtual bool IsEnabledAndSupported(PostProcessRenderContext context) => enabled.value;
  }

  public abstract class PostProcessEffectRenderer<T> where T : PostProcessEffectSettings {
    public T settings { get; internal set; }

    public virtual void Init() { }

    public abstract void Render(PostProcessRenderContext context);

    public virtual void Release() { }
  }

  public sealed class PropertySheet {
    public PropertySheet(Material material) {
      this.material = material;
    }

    public Material material { get; }

    public MaterialPropertyBlock properties { get; } = new MaterialPropertyBlock();

    public void EnableKeyword(string keyword) => material.EnableKeyword(keyword);

    public void DisableKeyword(string keyword) => material.DisableKeyword(keyword);
  }

  public sealed class PropertySheetFactory {
    private readonly Dictionary<Shader, PropertySheet> _sheets = new Dictionary<Shader, PropertySheet>();

    /// <summary>One sheet per shader.</summary>
    public PropertySheet Get(Shader shader) {
      if (!_sheets.TryGetValue(shader, out PropertySheet sheet)) {
        sheet = new PropertySheet(new Material(shader));
        _sheets[shader] = sheet;
      }
      return sheet;
    }
  }

  public sealed class PostProcessResources : ScriptableObject {
    [Serializable]
    public sealed class ComputeShaders {
      public ComputeShader gaussianDownsample;
    }

    public Texture2D[] blueNoise256 = new Texture2D[0];
    public ComputeShaders computeShaders = new ComputeShaders();
  }

  public sealed class PostProcessRenderContext {
    public Camera camera { get; set; }
    public CommandBuffer command { get; set; }
    public RenderTargetIdentifier source { get; set; }
    public RenderTargetIdentifier destination { get; set; }
    public RenderTextureFormat sourceFormat { get; set; }
    public PropertySheetFactory propertySheets { get; set; } = new PropertySheetFactory();
    public PostProcessResources resources { get; set; }
    public int width { get; set; }
    public int height { get; set; }
    public int screenWidth { get; set; }
    public int screenHeight { get; set; }

    public void GetScreenSpaceTemporaryRT(CommandBuffer cmd, int nameID, int depthBufferBits = 0, RenderTextureFormat colorFormat = RenderTextureFormat.Default,
      RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, FilterMode filter = FilterMode.Bilinear, int widthOverride = 0, int heightOverride = 0) {
      // readWrite is ignored here, while the package uses it to choose the temporary texture's
      // color space.
      cmd.GetTemporaryRT(nameID, widthOverride > 0 ? widthOverride : width, heightOverride > 0 ? heightOverride : height, depthBufferBits, filter, colorFormat);
    }
  }

  public static class RuntimeUtilities {
    private static Mesh _fullscreenTriangle;
    private static Material _copyMaterial;

    /// <summary>One triangle covering the screen.</summary>
    public static Mesh fullscreenTriangle {
      get {
        if (_fullscreenTriangle == null) {
          _fullscreenTriangle = new Mesh { name = "Fullscreen Triangle" };
          _fullscreenTriangle.SetVertices(new List<Vector3> { new Vector3(-1, -1, 0), new Vector3(-1, 3, 0), new Vector3(3, -1, 0) });
          _fullscreenTriangle.SetIndices(new[] { 0, 1, 2 }, MeshTopology.Triangles, 0);
        }
        return _fullscreenTriangle;
      }
    }

    public static Material copyMaterial => _copyMaterial ?? (_copyMaterial = new Material(Shader.Find("Hidden/PostProcessing/Copy")) { name = "PostProcess - Copy" });

    /// <summary>
    /// Both overloads record nothing, whereas the package queues on cmd a draw of the fullscreen
    /// triangle from source into destination.
    /// </summary>
    public static void BlitFullscreenTriangle(this CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination) { }

    public static void BlitFullscreenTriangle(this CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination, PropertySheet propertySheet, int pass) { }
  }

  /// <summary>Effect settings as a list, one per effect type.</summary>
  public sealed class PostProcessProfile : ScriptableObject {
    public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

    public T GetSetting<T>() where T : PostProcessEffectSettings => settings.OfType<T>().FirstOrDefault();

    public bool HasSettings<T>() where T : PostProcessEffectSettings => settings.OfType<T>().Any();

    public T AddSettings<T>() where T : PostProcessEffectSettings {
      if (HasSettings<T>()) {
        throw new InvalidOperationException("an effect can be added only once");
      }
      var setting = CreateInstance<T>();
      setting.name = typeof(T).Name;
      settings.Add(setting);
      return setting;
    }
  }

  public sealed class PostProcessVolume : MonoBehaviour {
    public PostProcessProfile sharedProfile;
    public float weight = 1;

    private PostProcessProfile _instance;

    /// <summary>The volume's own copy of sharedProfile, made on first use.</summary>
    public PostProcessProfile profile {
      get {
        if (_instance == null && sharedProfile != null) {
          _instance = Instantiate(sharedProfile);
          _instance.settings = sharedProfile.settings.Select(Instantiate).ToList();
        }
        return _instance;
      }
      set => _instance = value;
    }

    /// <summary>The profile the volume gives: its own copy once made, else the shared one.</summary>
    internal PostProcessProfile activeProfile => _instance != null ? _instance : sharedProfile;
  }

  public sealed class PostProcessLayer : MonoBehaviour {
    public enum Antialiasing {
      None,
      FastApproximateAntialiasing,
      SubpixelMorphologicalAntialiasing,
      TemporalAntialiasing
    }

    private readonly Dictionary<Type, PostProcessEffectSettings> _defaults = new Dictionary<Type, PostProcessEffectSettings>();

    public Antialiasing antialiasingMode = Antialiasing.None;

    /// <summary>The settings of the effect as the volumes give them: those of the heaviest enabled
    /// volume that has the effect, else the effect's defaults.</summary>
    public T GetSettings<T>() where T : PostProcessEffectSettings {
      // Only the single volume with the greatest weight counts here, with no priority, layer mask
      // or blending; the package blends the overrides of every volume that reaches the layer, by
      // priority and weight, into one settings object.
      PostProcessVolume volume = FindObjectsOfType<PostProcessVolume>()
        .Where(v => v.isActiveAndEnabled && v.weight > 0 && v.activeProfile != null && v.activeProfile.HasSettings<T>())
        .OrderByDescending(v => v.weight)
        .FirstOrDefault();
      if (volume != null) {
        return volume.activeProfile.GetSetting<T>();
      }
      if (!_defaults.TryGetValue(typeof(T), out PostProcessEffectSettings settings)) {
        settings = ScriptableObject.CreateInstance<T>();
        _defaults[typeof(T)] = settings;
      }
      return (T)settings;
    }
  }

  [Serializable]
  public sealed class Bloom : PostProcessEffectSettings { }

  [Serializable]
  public sealed class Vignette : PostProcessEffectSettings { }

  [Serializable]
  public sealed class DepthOfField : PostProcessEffectSettings {
    public FloatParameter focusDistance = new FloatParameter { value = 10 };
    public FloatParameter aperture = new FloatParameter { value = 5.6f };
  }
}
