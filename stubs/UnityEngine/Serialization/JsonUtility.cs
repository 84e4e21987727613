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
    /// <summary>
    /// Newtonsoft.Json does the work: FieldResolver lists a type's serialized fields down to, but
    /// not including, the engine Object base and makes them all read-write,
    /// ObjectReferenceConverter handles engine objects, and ToJson and FromJson call the receiver's
    /// callbacks before writing and after reading.
    /// </summary>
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
}
