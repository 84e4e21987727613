// Stand-in for the engine's JsonUtility and serialization callbacks: JSON of the fields the engine
// serializes (public or [SerializeField], not [NonSerialized]), through Newtonsoft.Json; engine objects
// are written as their instance id and read back as the live object with that id.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine {
  /// <summary>Called by the engine around serializing the object.</summary>
  public interface ISerializationCallbackReceiver {
    void OnBeforeSerialize();
    void OnAfterDeserialize();
  }

  public static class JsonUtility {
    private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings {
      ContractResolver = new FieldResolver(),
      Converters = { new ObjectReferenceConverter() }
    };

    public static string ToJson(object obj) {
      (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
      return obj == null ? "" : JsonConvert.SerializeObject(obj, Settings);
    }

    public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

    public static object FromJson(string json, Type type) {
      object result = JsonConvert.DeserializeObject(json, type, Settings);
      (result as ISerializationCallbackReceiver)?.OnAfterDeserialize();
      return result;
    }

    private sealed class FieldResolver : DefaultContractResolver {
      protected override List<MemberInfo> GetSerializableMembers(Type objectType) {
        var fields = new List<MemberInfo>();
        for (Type t = objectType; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType) {
          fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
            .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly));
        }
        return fields;
      }

      protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
        JsonProperty property = base.CreateProperty(member, memberSerialization);
        property.Readable = true;
        property.Writable = true;
        return property;
      }
    }

    private sealed class ObjectReferenceConverter : JsonConverter {
      public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

      public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
        writer.WriteStartObject();
        writer.WritePropertyName("instanceID");
        writer.WriteValue(((Object)value).GetInstanceID());
        writer.WriteEndObject();
      }

      public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
        if (reader.TokenType == JsonToken.Null) {
          return null;
        }
        int id = JObject.Load(reader).Value<int>("instanceID");
        return Object.LiveObjects().FirstOrDefault(o => o.GetInstanceID() == id && objectType.IsInstanceOfType(o));
      }
    }
  }

  /// <summary>An asset bundle of the engine's own binary format, which can't be read here.</summary>
  public sealed class AssetBundle : Object {
    /// <summary>No bundle can be read: logs it and returns null, as the engine does for a file it can't read.</summary>
    public static AssetBundle LoadFromFile(string path) {
      Debug.LogError("Unable to read header from archive file: " + path);
      return null;
    }

    public Object[] LoadAllAssets() => new Object[0];
  }

  public sealed class TerrainData : Object {
    public Vector3 size { get; set; }
    public int heightmapWidth { get; set; }
    public int heightmapHeight { get; set; }
  }

  public sealed class WindZone : Component {
    [SerializeField]
    private float m_WindMain = 1;
    [SerializeField]
    private float m_WindTurbulence = 1;

    public float windMain { get => m_WindMain; set => m_WindMain = value; }
    public float windTurbulence { get => m_WindTurbulence; set => m_WindTurbulence = value; }
  }
}

namespace UnityEngine.PostProcessing {
  /// <summary>Helper of the first post-processing stack.</summary>
  public static class GraphicsUtils {
    public static void Destroy(Object obj) {
      Object.Destroy(obj);
    }
  }
}
