// Stand-in for the engine's materials and shader properties: plain holders of the values the game
// sets and reads (no shading).
using System.Collections.Generic;

namespace UnityEngine {
  /// <summary>Property values by shader property id, shared by Material, MaterialPropertyBlock and
  /// the shader globals.</summary>
  internal sealed class ShaderProperties {
    private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

    public bool isEmpty => _values.Count == 0;

    public void Set(int id, object value) {
      _values[id] = value;
    }

    public T Get<T>(int id) {
      return _values.TryGetValue(id, out object value) && value is T t ? t : default(T);
    }

    public void Clear() {
      _values.Clear();
    }

    public void CopyFrom(ShaderProperties other) {
      foreach (KeyValuePair<int, object> pair in other._values) {
        _values[pair.Key] = pair.Value;
      }
    }
  }

  public class Material : Object {
    private static readonly int MainTex = Shader.PropertyToID("_MainTex");
    private static readonly int ColorId = Shader.PropertyToID("_Color");

    private ShaderProperties _ownProperties = new ShaderProperties();
    private HashSet<string> _ownKeywords = new HashSet<string>();
    private Material _owner;

    public Material(Shader shader) {
      _owner = this;
      this.shader = shader;
    }

    public Material(Material source) {
      _owner = this;
      shader = source.shader;
      name = source.name;
      renderQueue = source.renderQueue;
      enableInstancing = source.enableInstancing;
      mainTextureOffset = source.mainTextureOffset;
      _properties.CopyFrom(source._properties);
      _keywords.UnionWith(source._keywords);
    }

    /// <summary>A copy made by Instantiate shares the original's values until it first uses them.</summary>
    private ShaderProperties _properties {
      get {
        Own();
        return _ownProperties;
      }
    }

    private HashSet<string> _keywords {
      get {
        Own();
        return _ownKeywords;
      }
    }

    private void Own() {
      if (ReferenceEquals(_owner, this)) {
        return;
      }
      var properties = new ShaderProperties();
      properties.CopyFrom(_ownProperties);
      _ownProperties = properties;
      _ownKeywords = new HashSet<string>(_ownKeywords);
      _owner = this;
    }

    public Shader shader { get; set; }

    public int renderQueue { get; set; } = 2000;

    public bool enableInstancing { get; set; }

    public Vector2 mainTextureOffset { get; set; }

    public Color color {
      get => GetColor(ColorId);
      set => SetColor(ColorId, value);
    }

    public Texture mainTexture {
      get => GetTexture(MainTex);
      set => SetTexture(MainTex, value);
    }

    public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
    public void SetFloat(int nameID, float value) => _properties.Set(nameID, value);
    public float GetFloat(string name) => _properties.Get<float>(Shader.PropertyToID(name));
    public void SetInt(string name, int value) => SetInt(Shader.PropertyToID(name), value);
    public void SetInt(int nameID, int value) => _properties.Set(nameID, (float)value);
    public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
    public void SetColor(int nameID, Color value) => _properties.Set(nameID, value);
    public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
    public Color GetColor(int nameID) => _properties.Get<Color>(nameID);
    public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
    public void SetVector(int nameID, Vector4 value) => _properties.Set(nameID, value);
    public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
    public void SetTexture(int nameID, Texture value) => _properties.Set(nameID, value);
    public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
    public Texture GetTexture(int nameID) => _properties.Get<Texture>(nameID);

    public void EnableKeyword(string keyword) => _keywords.Add(keyword);
    public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
    public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);

    /// <summary>Nothing is drawn; the pass is always there.</summary>
    public bool SetPass(int pass) => true;
  }

  public sealed class MaterialPropertyBlock {
    private readonly ShaderProperties _properties = new ShaderProperties();

    public bool isEmpty => _properties.isEmpty;

    public void Clear() => _properties.Clear();
    public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
    public void SetFloat(int nameID, float value) => _properties.Set(nameID, value);
    public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
    public void SetColor(int nameID, Color value) => _properties.Set(nameID, value);
    public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
    public void SetTexture(int nameID, Texture value) => _properties.Set(nameID, value);
    public void SetFloatArray(string name, float[] values) => SetFloatArray(Shader.PropertyToID(name), values);
    public void SetFloatArray(int nameID, float[] values) => _properties.Set(nameID, values.Clone());
    public void SetVectorArray(string name, Vector4[] values) => SetVectorArray(Shader.PropertyToID(name), values);
    public void SetVectorArray(int nameID, Vector4[] values) => _properties.Set(nameID, values.Clone());
  }

  public sealed class Shader : Object {
    private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
    private static readonly Dictionary<string, Shader> Shaders = new Dictionary<string, Shader>();
    private static readonly ShaderProperties Globals = new ShaderProperties();
    private static readonly HashSet<string> GlobalKeywords = new HashSet<string>();

    private Shader() { }

    /// <summary>Every name finds a shader (one per name); shaders only hold their name here.</summary>
    public static Shader Find(string name) {
      // Unity returns null for a name that no shader in the build has; here the lookup cannot
      // fail, so a null check after Find never triggers.
      if (!Shaders.TryGetValue(name, out Shader shader)) {
        shader = new Shader { name = name };
        Shaders[name] = shader;
      }
      return shader;
    }

    public static int PropertyToID(string name) {
      lock (Ids) {
        // Ids are handed out 1, 2, 3 in the order names are first asked for, so they match Unity's
        // own ids only by chance; the same name always gives the same id within a run.
        if (!Ids.TryGetValue(name, out int id)) {
          id = Ids.Count + 1;
          Ids[name] = id;
        }
        return id;
      }
    }

    public static void SetGlobalFloat(string name, float value) => SetGlobalFloat(PropertyToID(name), value);
    public static void SetGlobalFloat(int nameID, float value) => Globals.Set(nameID, value);
    public static void SetGlobalColor(string name, Color value) => SetGlobalColor(PropertyToID(name), value);
    public static void SetGlobalColor(int nameID, Color value) => Globals.Set(nameID, value);
    public static void SetGlobalVector(string name, Vector4 value) => SetGlobalVector(PropertyToID(name), value);
    public static void SetGlobalVector(int nameID, Vector4 value) => Globals.Set(nameID, value);
    public static void SetGlobalMatrix(string name, Matrix4x4 value) => SetGlobalMatrix(PropertyToID(name), value);
    public static void SetGlobalMatrix(int nameID, Matrix4x4 value) => Globals.Set(nameID, value);
    public static void SetGlobalTexture(string name, Texture value) => SetGlobalTexture(PropertyToID(name), value);
    public static void SetGlobalTexture(int nameID, Texture value) => Globals.Set(nameID, value);

    public static void EnableKeyword(string keyword) => GlobalKeywords.Add(keyword);
    public static void DisableKeyword(string keyword) => GlobalKeywords.Remove(keyword);
    public static bool IsKeywordEnabled(string keyword) => GlobalKeywords.Contains(keyword);
  }
}
