/*
 * Serializes objects, and arrays of them, as JSON objects that carry their runtime type's full
 * name in a "type" property. When reading, it builds each object from that name, so a member
 * declared with a base type comes back as its concrete subclass. WriteJson and ReadJson mirror
 * each other: arrays map element by element, and JSON nulls stay null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace ProjectAutomata
{
	public class PolymorphicJsonConverter : JsonConverter
	{
		public override bool CanWrite => true;
		public override bool CanRead => true;

		public override bool CanConvert(Type objectType)
		{
			return true;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			JToken t = null;
			if(value.GetType().IsArray)
			{
				JArray jarray = new JArray();
				foreach(var v in (Array)value)
				{
					// Null elements are written as JSON null so that positions still line up when
					// ReadJson rebuilds the array.
					jarray.Add(v == null ? (JToken)JValue.CreateNull() : GetJObject(v));
				}
				t = jarray;
			}
			else
				t = GetJObject(value);
			
			t.WriteTo(writer);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			object o = null;
			if(objectType.IsArray)
			{
				if(reader.TokenType == JsonToken.Null)
					return null;
				
				JArray array = JArray.Load(reader);

				// The array uses the declared element type, so each element built from its "type"
				// name must be assignable to it, or SetValue throws.
				var arr = Array.CreateInstance(objectType.GetElementType(), array.Count);

				for(int i = 0; i < array.Count; i++)
				{
					var jToken = array[i];
					var obj = ReadObject(jToken, serializer);
					arr.SetValue(obj, i);
				}
				o = arr;
			}
			else
			{
				o = ReadObject(JToken.Load(reader), serializer);
			}
			return o;
		}

		private JObject GetJObject(object obj)
		{
			// JObject.FromObject is called without the passed serializer, so that serializer's
			// settings and converters don't shape the object's own members.
			var jo = JObject.FromObject(obj);
			jo["type"] = obj.GetType().FullName;
			return jo;
		}

		private object ReadObject(JToken jToken, JsonSerializer serializer)
		{
			if(jToken.Type == JTokenType.Null)
				return null;
			var t = ReflectionHelper.GetTypeFast(jToken["type"].ToString());
			// The named type needs a public parameterless constructor; Populate then fills its
			// members from the same token.
			var o = Activator.CreateInstance(t);
			serializer.Populate(jToken.CreateReader(), o);
			return o;
		}

	}
}
