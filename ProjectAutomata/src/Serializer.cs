/*
 * Turns save values into a compact binary stream and back. Each value written through Serialize
 * starts with a null flag and its assembly-qualified type name. The reader looks that name up in a
 * table of per-type write and read delegates. Types without an entry go through a BinaryFormatter
 * whose binder limits what it may build. The tables are built lazily on first use: public static
 * methods marked with the paired attributes are found across loaded assemblies and paired by type,
 * then array, List and dictionary variants and a few hand-written entries are added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace ProjectAutomata {
	public static class Serializer {
		/// <summary>
		/// The object-based pair is what the lookup tables hold, so one delegate type fits every
		/// registered type.
		/// </summary>
		public delegate object DeserializeAction(BinaryReader reader);
		public delegate void SerializeAction(BinaryWriter writer, object obj);
		public delegate T DeserializeAction<out T>(BinaryReader reader);
		public delegate void SerializeAction<in T>(BinaryWriter writer, T obj);

		/// <summary>
		/// Runs once, because the initialized flag is set only at the very end, after every table
		/// entry is in place. Serialize, Deserialize and CanSerialize each call it first, so no
		/// caller has to set up the tables beforehand.
		/// </summary>
		private static void Initialize() {
			if (initialized) {
				return;
			}

			serializers = new Dictionary<Type, SerializeAction>();
			deserializers = new Dictionary<Type, DeserializeAction>();
			formatter = new BinaryFormatter();
			// A save may come from another user: the formatter builds only the types that saves hold.
			formatter.Binder = new SavegameBinder();

			// Attribute hits are collected here first, keyed by the attribute's type field, so
			// writers and readers can be paired before anything enters the live tables.
			var _serializers = new Dictionary<Type, Tuple<SerializerMethodAttribute, MethodInfo>>();
			var _deserializers = new Dictionary<Type, Tuple<DeserializerMethodAttribute, MethodInfo>>();

			// Scans every type in every assembly loaded at the first call, so a marked method only
			// needs to be public static to be found.
			foreach (var type in AppDomain.CurrentDomain.GetAssemblies().SelectMany(t => t.GetTypes()).ToArray()) {
				foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Static)) {
					if (ReflectionHelper.HasAttribute(method, typeof(SerializerMethodAttribute), false)) {
						// Only an attribute of exactly this class counts; a subclass of it would
						// not match here.
						var attribute = (SerializerMethodAttribute) method.GetCustomAttributes(false).Where(a => a != null && a.GetType() == typeof(SerializerMethodAttribute)).FirstOrDefault();

						try {
							if (attribute == null) {
								Debug.LogError("SerializerMethodAttribute was null?!");
								continue;
							}

							// A second method naming the same type makes Add throw; the catch logs
							// it and the first registration stays.
							_serializers.Add(attribute.type, new Tuple<SerializerMethodAttribute, MethodInfo>(attribute, method));
						} catch (Exception e) {
							Debug.LogError("Error while registering serializer attribute for " + attribute.type);
							Debug.LogException(e);
						}
					} else if (ReflectionHelper.HasAttribute(method, typeof(DeserializerMethodAttribute), false)) {
						var attribute = (DeserializerMethodAttribute) method.GetCustomAttributes(false).Where(a => a != null && a.GetType() == typeof(DeserializerMethodAttribute)).FirstOrDefault();

						try {
							if (attribute == null) {
								Debug.LogError("DeserializerMethodAttribute was null?!");
								continue;
							}

							_deserializers.Add(attribute.type, new Tuple<DeserializerMethodAttribute, MethodInfo>(attribute, method));
						} catch (Exception e) {
							Debug.LogError("Error while registering serializer attribute for " + attribute.type);
							Debug.LogException(e);
						}
					}
				}
			}

			// Both lists are taken before any removal, so each one reflects the full set found by
			// the scan.
			var serializersWithoutDeserializer = _serializers.Where(kvp => !_deserializers.ContainsKey(kvp.Key)).ToArray();
			var deserializersWithoutSerializer = _deserializers.Where(kvp => !_serializers.ContainsKey(kvp.Key)).ToArray();

			// A type needs both halves. An unpaired one is logged and dropped, and values of that
			// type then go through the formatter.
			if (deserializersWithoutSerializer.Length > 0) {
				Debug.LogError("DeserializerMethodAttribute without serializer counterpart: " + string.Join(",", deserializersWithoutSerializer.Select(e => (e.Key).ToString()).ToArray()));

				foreach (var kvp in deserializersWithoutSerializer) {
					_deserializers.Remove(kvp.Key);
				}
			}

			if (serializersWithoutDeserializer.Length > 0) {
				Debug.LogError("SerializerMethodAttribute without deserializer counterpart: " + string.Join(",", serializersWithoutDeserializer.Select(e => (e.Key).ToString()).ToArray()));

				foreach (var kvp in serializersWithoutDeserializer) {
					_serializers.Remove(kvp.Key);
				}
			}

			foreach (var kvp in _serializers) {
				var type = kvp.Key;
				var serializeAttribute = kvp.Value;
				// This lookup cannot miss, because every serializer type left after the removals
				// above has a reader.
				var deserializeAttribute = _deserializers[type];

				// CreateDelegate binds the static method directly, so its signature must match the
				// delegate: (BinaryWriter, object) returning void here, (BinaryReader) returning
				// object on the next line.
				var serAction = (SerializeAction) Delegate.CreateDelegate(typeof(SerializeAction), serializeAttribute.obj2);
				var deSerAction = (DeserializeAction) Delegate.CreateDelegate(typeof(DeserializeAction), deserializeAttribute.obj2);

				// If either half sets the flag, only the type itself is registered; otherwise T[]
				// and List<T> entries are built from the same pair. byte[] uses this, so it gets
				// no byte[][] or List<byte[]> entries.
				if (serializeAttribute.obj1.forceNoArrayListSerializers || deserializeAttribute.obj1.forceNoArrayListSerializers) {
					SetupSerializerNoGeneric(type, serAction, deSerAction);
				} else {
					SetupSerializersNoGeneric(type, serAction, deSerAction);
				}
			}

			// Both reuse the ObjectSaveData writer, whose cast needs these values to be
			// ObjectSaveData instances, but each reader constructs the exact type so it comes back
			// as written. They need their own entries because lookup uses the exact runtime type.
			SetupSerializers<ManagerSaveData>(SerializeObjectSaveData, reader => { var data = new ManagerSaveData(); data.Deserialize(reader); return data; });
			SetupSerializers<EntitySaveData>(SerializeObjectSaveData, reader => { var data = new EntitySaveData(); data.Deserialize(reader); return data; });

			// Written as four bytes, the enum's value cast to UInt32.
			SetupSerializers<BlockReason>((writer, bl) => { writer.Write((UInt32) bl); }, reader => (BlockReason) reader.ReadUInt32());

			// Written as a single byte.
			SetupSerializers<Biome>((writer, bl) => { writer.Write((byte) bl); }, reader => reader.ReadByte());

			// Registered without array and list variants.
			SetupSerializer<Dictionary<Type, ManagerSaveData>>(SerializeManagerSaveData, DeserializeManagerSaveData);

			// Each entry costs two flag bytes, a date key of three Int32 values and the value
			// itself. For double that is 2 + 12 + 8 = 22 bytes per entry, after the dictionary's
			// own flag and count.
			SetupSerializers<Dictionary<GameDate, double>>((writer, obj) => SerializeDictionary(writer, (Dictionary<GameDate, double>) obj, SerializeGameDate, SerializeFloat64), reader => DeserializeDictionary<GameDate, double>(reader, DeserializeGameDate, DeserializeFloat64));
			SetupSerializers<Dictionary<GameDate, float>>((writer, obj) => SerializeDictionary(writer, (Dictionary<GameDate, float>) obj, SerializeGameDate, SerializeFloat32), reader => DeserializeDictionary<GameDate, float>(reader, DeserializeGameDate, DeserializeFloat32));
			SetupSerializers<Dictionary<GameDate, int>>((writer, obj) => SerializeDictionary(writer, (Dictionary<GameDate, int>) obj, SerializeGameDate, SerializeInt32), reader => DeserializeDictionary<GameDate, int>(reader, DeserializeGameDate, DeserializeInt32));

			SetupSerializers<Dictionary<GameDate, SavegamePrefabIdentifier>>((writer, obj) => SerializeDictionary(writer, (Dictionary<GameDate, SavegamePrefabIdentifier>) obj, SerializeGameDate, SerializeSavegamePrefabIdentifier), reader => DeserializeDictionary<GameDate, SavegamePrefabIdentifier>(reader, DeserializeGameDate, DeserializeSavegamePrefabIdentifier));

			// For nested dictionaries the value delegate calls SerializeDictionary again, so each
			// inner dictionary carries its own null flag and count after the outer entry's flags.
			SetupSerializers<Dictionary<SavegamePrefabIdentifier, Dictionary<GameDate, int>>>((writer, obj) => SerializeDictionary(writer, (Dictionary<SavegamePrefabIdentifier, Dictionary<GameDate, int>>) obj, SerializeSavegamePrefabIdentifier, (w, o) => SerializeDictionary(w, (Dictionary<GameDate, int>) o, SerializeGameDate, SerializeInt32)), reader => DeserializeDictionary<SavegamePrefabIdentifier, Dictionary<GameDate, int>>(reader, DeserializeSavegamePrefabIdentifier, r => DeserializeDictionary<GameDate, int>(r, DeserializeGameDate, DeserializeInt32)));

			initialized = true;
		}

		/// <summary>
		/// Registers T plus T[] and List&lt;T&gt;, all built on the same element pair. For a type
		/// already present, SetupSerializer logs the clash and keeps the old entries.
		/// </summary>
		public static void SetupSerializers<T>(SerializeAction serializeAction, DeserializeAction deserializeAction) {
			SetupSerializer<T>(serializeAction, deserializeAction);

			// Create array serializer
			SetupSerializer<T[]>((writer, obj) => SerializeArray(writer, (T[]) obj, serializeAction), reader => DeserializeArray<T>(reader, deserializeAction));

			// Create list serializer
			SetupSerializer<List<T>>((writer, obj) => SerializeList(writer, (List<T>) obj, serializeAction), reader => DeserializeList<T>(reader, deserializeAction));
		}

		/// <summary>
		/// Cached lookup of the open generic SetupSerializers, filled on first use.
		/// </summary>
		private static MethodInfo setupSerializersGenericMethodInfo;

		/// <summary>
		/// Lets a Type known only at runtime reach SetupSerializers&lt;T&gt; by closing the generic
		/// method with MakeGenericMethod and invoking it. Lookup by name works because only one
		/// public method has that name.
		/// </summary>
		public static void SetupSerializersNoGeneric(Type type, SerializeAction serializeAction, DeserializeAction deserializeAction) {
			if (setupSerializersGenericMethodInfo == null) {
				setupSerializersGenericMethodInfo = typeof(Serializer).GetMethod(nameof(SetupSerializers));
			}

			var generic = setupSerializersGenericMethodInfo.MakeGenericMethod(type);
			generic.Invoke(null, new object[] {
				serializeAction,
				deserializeAction
			});
		}

		/// <summary>
		/// If the type is already present, Add throws, the exception is logged and the earlier
		/// entry is kept.
		/// </summary>
		public static void SetupSerializer<T>(SerializeAction serializeAction, DeserializeAction deserializeAction) {
			try {
				serializers.Add(typeof(T), serializeAction);
				deserializers.Add(typeof(T), deserializeAction);
			} catch (ArgumentException e) {
				Debug.LogError("Argument exception when inserting " + typeof(T) + " into serializer/deserializer dictionaries!");
				Debug.LogError(e);
			}
		}

		private static MethodInfo setupSerializerGenericMethodInfo;

		/// <summary>
		/// Same reflective route as SetupSerializersNoGeneric, but it registers only the type
		/// itself.
		/// </summary>
		public static void SetupSerializerNoGeneric(Type type, SerializeAction serializeAction, DeserializeAction deserializeAction) {
			if (setupSerializerGenericMethodInfo == null) {
				setupSerializerGenericMethodInfo = typeof(Serializer).GetMethod(nameof(SetupSerializer));
			}

			var generic = setupSerializerGenericMethodInfo.MakeGenericMethod(type);
			generic.Invoke(null, new object[] {
				serializeAction,
				deserializeAction
			});
		}

		/// <summary>
		/// Layout: a bool null flag; if not null, the runtime type's assembly-qualified name, then
		/// the registered writer's bytes. With no entry, an Int32 length and the formatter's bytes
		/// follow instead. Example: an int 7 is false, the length-prefixed name of System.Int32,
		/// then four bytes. Null is the single byte true.
		/// </summary>
		public static void Serialize(BinaryWriter writer, object obj) {
			Initialize();

			var isNull = obj == null;

			writer.Write(isNull);

			if (isNull) {
				return;
			}

			SerializeAction action = null;
			// The exact runtime type picks the writer, so a subclass of a registered type has no
			// entry and goes to the formatter.
			var type = obj.GetType();

			writer.Write(type.AssemblyQualifiedName);

			if (serializers.TryGetValue(type, out action)) {
				action.Invoke(writer, obj);
			} else {
				// If the formatter throws, the error is logged and whatever the stream holds is
				// still written, so the length prefix matches the bytes that follow it.
				using (var stream = new MemoryStream()) {
					try {
						formatter.Serialize(stream, obj);
					} catch (Exception e) {
						Debug.LogError("Serialization exception on serializing " + obj);
						Debug.LogException(e);
					}

					var arr = stream.ToArray();

					// The length prefix lets Deserialize take exactly this value's bytes from the
					// shared stream.
					writer.Write(arr.Length);
					writer.Write(arr);
				}
			}
		}

		/// <summary>
		/// Reads the layout written by Serialize: null flag, type name, then either the registered
		/// reader or length-prefixed formatter bytes. Any exception, including the binder rejecting
		/// a type, is logged and yields null.
		/// </summary>
		public static object Deserialize(BinaryReader reader) {
			Initialize();

			var isNull = reader.ReadBoolean();

			if (isNull) {
				return null;
			}

			try {
				var type = ReflectionHelper.GetTypeFast(reader.ReadString());

				DeserializeAction action = null;
				object obj = null;

				if (deserializers.TryGetValue(type, out action)) {
					obj = action.Invoke(reader);
				} else {
					// The formatter gets its own stream holding only this value's bytes, so it
					// cannot read past them.
					using (var stream = new MemoryStream(reader.ReadBytes(reader.ReadInt32()))) {
						obj = formatter.Deserialize(stream);
					}
				}

				return obj;
			} catch (Exception e) {
				Debug.LogError("Exception in Serializer!");
				Debug.LogException(e);
				return null;
			}
		}

		/// <summary>
		/// Returns true when the type carries [Serializable] directly or has an entry in the write
		/// table.
		/// </summary>
		public static bool CanSerialize(Type type) {
			Initialize();

			if ((type.GetCustomAttributes(false).Where(a => a != null && a.GetType() == typeof(SerializableAttribute)).FirstOrDefault() == null) && (!serializers.ContainsKey(type))) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Layout: Int32 count, then per entry the key type's assembly-qualified name followed by
		/// the value's own serialized form. Unlike the generic dictionary format, there are no null
		/// flags here.
		/// </summary>
		private static void SerializeManagerSaveData(BinaryWriter writer, object data) {
			var managerSaveData = (Dictionary<Type, ManagerSaveData>) data;

			writer.Write(managerSaveData.Count);

			foreach (var kvp in managerSaveData) {
				writer.Write(kvp.Key.AssemblyQualifiedName);

				kvp.Value.Serialize(writer);
			}
		}

		/// <summary>
		/// Rebuilds each value as a fresh ManagerSaveData filled by its own Deserialize. A repeated
		/// type name makes Add throw, which Deserialize catches, turning the whole value into null.
		/// </summary>
		private static object DeserializeManagerSaveData(BinaryReader reader) {
			var count = reader.ReadInt32();

			var dict = new Dictionary<Type, ManagerSaveData>();

			for (var i = 0; i < count; i++) {
				var type = ReflectionHelper.GetTypeFast(reader.ReadString());
				var managerSaveData = new ManagerSaveData();

				managerSaveData.Deserialize(reader);

				dict.Add(type, managerSaveData);
			}

			return dict;
		}

		#region Serialization Methods

		/// <summary>
		/// Int32 length, then raw bytes; an empty array is just the four-byte zero length.
		/// </summary>
		[SerializerMethod(type = typeof(byte[]), forceNoArrayListSerializers = true)]
		public static void SerializeByteArray(BinaryWriter writer, object arr) {
			var array = (byte[]) arr;

			writer.Write(array.Length);
			writer.Write(array);
		}

		[DeserializerMethod(type = typeof(byte[]), forceNoArrayListSerializers = true)]
		public static object DeserializeByteArray(BinaryReader reader) {
			return reader.ReadBytes(reader.ReadInt32());
		}

		/// <summary>
		/// Writes Day, Month and Year in that order; the reader takes them back as three Int32
		/// values in the same order.
		/// </summary>
		[SerializerMethod(type = typeof(GameDate))]
		public static void SerializeGameDate(BinaryWriter writer, object obj) {
			var date = (GameDate) obj;

			writer.Write(date.Day);
			writer.Write(date.Month);
			writer.Write(date.Year);
		}

		[DeserializerMethod(type = typeof(GameDate))]
		public static object DeserializeGameDate(BinaryReader reader) {
			var day = reader.ReadInt32();
			var month = reader.ReadInt32();
			var year = reader.ReadInt32();

			// A date never set (a queued auction has no start date yet) is written as zeros and
			// reads back unset, as it was.
			return day == 0 && month == 0 && year == 0 ? default(GameDate) : new GameDate(year, month, day);
		}

		/// <summary>
		/// Writes two length-prefixed strings, name then type. The empty check only logs; the write
		/// goes ahead.
		/// </summary>
		[SerializerMethod(type = typeof(SavegamePrefabIdentifier))]
		public static void SerializeSavegamePrefabIdentifier(BinaryWriter writer, object obj) {
			var type = (SavegamePrefabIdentifier) obj;

			if (String.IsNullOrEmpty(type.name) || String.IsNullOrEmpty(type.type)) {
				Debug.LogError("Tried to serialize an invalid savegame prefab identifier?! " + type.name + " - " + type.type);
			}

			writer.Write(type.name);
			writer.Write(type.type);
		}

		[DeserializerMethod(type = typeof(SavegamePrefabIdentifier))]
		public static object DeserializeSavegamePrefabIdentifier(BinaryReader reader) {
			return new SavegamePrefabIdentifier {
				name = reader.ReadString(),
				type = reader.ReadString()
			};
		}

		/// <summary>
		/// Delegates to the object's own Serialize. DeserializeObjectSaveData pairs it with a new
		/// instance's Deserialize, so both methods of ObjectSaveData must handle the same fields in
		/// the same order.
		/// </summary>
		[SerializerMethod(type = typeof(ObjectSaveData))]
		public static void SerializeObjectSaveData(BinaryWriter writer, object obj) {
			var objectData = (ObjectSaveData) obj;

			objectData.Serialize(writer);
		}

		[DeserializerMethod(type = typeof(ObjectSaveData))]
		public static object DeserializeObjectSaveData(BinaryReader reader) {
			var objectData = new ObjectSaveData();

			objectData.Deserialize(reader);

			return objectData;
		}

		/// <summary>
		/// Fixed-size values use BinaryWriter's little-endian forms: four bytes for int and float,
		/// eight for double, one for bool.
		/// </summary>
		[SerializerMethod(type = typeof(int))]
		public static void SerializeInt32(BinaryWriter writer, object obj) {
			writer.Write((int) obj);
		}

		[DeserializerMethod(type = typeof(int))]
		public static object DeserializeInt32(BinaryReader reader) {
			return reader.ReadInt32();
		}

		/// <summary>
		/// BinaryWriter prefixes the string with its UTF-8 byte length as a 7-bit encoded integer.
		/// </summary>
		[SerializerMethod(type = typeof(string))]
		public static void SerializeString(BinaryWriter writer, object obj) {
			writer.Write((string) obj);
		}

		[DeserializerMethod(type = typeof(string))]
		public static object DeserializeString(BinaryReader reader) {
			return reader.ReadString();
		}

		[SerializerMethod(type = typeof(float))]
		public static void SerializeFloat32(BinaryWriter writer, object obj) {
			writer.Write((float) obj);
		}

		[DeserializerMethod(type = typeof(float))]
		public static object DeserializeFloat32(BinaryReader reader) {
			return reader.ReadSingle();
		}

		[SerializerMethod(type = typeof(double))]
		public static void SerializeFloat64(BinaryWriter writer, object obj) {
			writer.Write((double) obj);
		}

		[DeserializerMethod(type = typeof(double))]
		public static object DeserializeFloat64(BinaryReader reader) {
			return reader.ReadDouble();
		}

		[SerializerMethod(type = typeof(bool))]
		public static void SerializeBool(BinaryWriter writer, object obj) {
			writer.Write((bool) obj);
		}

		[DeserializerMethod(type = typeof(bool))]
		public static object DeserializeBool(BinaryReader reader) {
			return reader.ReadBoolean();
		}

		/// <summary>
		/// ToByteArray always gives 16 bytes, so no length is written and the reader takes exactly
		/// 16.
		/// </summary>
		[SerializerMethod(type = typeof(Guid))]
		public static void SerializeGuid(BinaryWriter writer, object guid) {
			var g = (Guid) guid;

			writer.Write(g.ToByteArray());
		}

		[DeserializerMethod(type = typeof(Guid))]
		public static object DeserializeGuid(BinaryReader reader) {
			return new Guid(reader.ReadBytes(16));
		}

		/// <summary>
		/// Three floats in x, y, z order: 12 bytes.
		/// </summary>
		[SerializerMethod(type = typeof(Vector3))]
		public static void SerializeVector3(BinaryWriter writer, object vector) {
			var v = (Vector3) vector;

			writer.Write(v.x);
			writer.Write(v.y);
			writer.Write(v.z);
		}

		[DeserializerMethod(type = typeof(Vector3))]
		public static object DeserializeVector3(BinaryReader reader) {
			return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
		}

		[SerializerMethod(type = typeof(Vector2))]
		public static void SerializeVector2(BinaryWriter writer, object vector) {
			var v = (Vector2) vector;

			writer.Write(v.x);
			writer.Write(v.y);
		}

		/// <summary>
		/// Four floats in x, y, z, w order, which is the constructor argument order
		/// DeserializeQuaternion uses.
		/// </summary>
		[SerializerMethod(type = typeof(Quaternion))]
		public static void SerializeQuaternion(BinaryWriter writer, object vector) {
			var v = (Quaternion) vector;

			writer.Write(v.x);
			writer.Write(v.y);
			writer.Write(v.z);
			writer.Write(v.w);
		}

		[DeserializerMethod(type = typeof(Vector2))]
		public static object DeserializeVector2(BinaryReader reader) {
			return new Vector2(reader.ReadSingle(), reader.ReadSingle());
		}

		[DeserializerMethod(type = typeof(Quaternion))]
		public static object DeserializeQuaternion(BinaryReader reader) {
			return new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
		}

		#endregion

		#region Array/List methods

		/// <summary>
		/// Layout: Int32 count, then per element a bool null flag and, when that flag is false, the
		/// element's payload. Example: a string array {"a", null} gives 2, false, the string, then
		/// true. Value-type elements are never null, so each one carries a false flag and its
		/// payload.
		/// </summary>
		public static void SerializeArray<T>(BinaryWriter writer, T[] arr, SerializeAction<T> action) {
			writer.Write(arr.Length);

			foreach (var obj in arr) {
				var isNull = obj == null;

				writer.Write(isNull);

				if (!isNull) {
					action.Invoke(writer, obj);
				}
			}
		}

		/// <summary>
		/// Same layout as the typed overload; this one takes the object-based delegate stored in
		/// the tables.
		/// </summary>
		public static void SerializeArray<T>(BinaryWriter writer, T[] arr, SerializeAction action) {
			writer.Write(arr.Length);

			foreach (var obj in arr) {
				var isNull = obj == null;

				writer.Write(isNull);

				if (!isNull) {
					action.Invoke(writer, obj);
				}
			}
		}

		/// <summary>
		/// Slots with a true null flag keep default(T). A count of zero gives an empty array.
		/// </summary>
		public static T[] DeserializeArray<T>(BinaryReader reader, DeserializeAction action) {
			var count = reader.ReadInt32();
			var arr = new T[count];

			for (var i = 0; i < count; i++) {
				if (!reader.ReadBoolean()) {
					arr[i] = (T) action.Invoke(reader);
				}
			}

			return arr;
		}

		/// <summary>
		/// Lists go through ToArray, so a List&lt;T&gt; has the same byte layout as a T[].
		/// </summary>
		public static void SerializeList<T>(BinaryWriter writer, List<T> obj, SerializeAction<T> action) {
			SerializeArray(writer, obj.ToArray(), action);
		}

		public static void SerializeList<T>(BinaryWriter writer, List<T> obj, SerializeAction action) {
			SerializeArray(writer, obj.ToArray(), action);
		}

		public static List<T> DeserializeList<T>(BinaryReader reader, DeserializeAction action) {
			return new List<T>(DeserializeArray<T>(reader, action));
		}

		#endregion

		#region Dictionary methods

		/// <summary>
		/// Unlike arrays, a dictionary writes its own null flag first, then an Int32 count. Each
		/// entry writes both null flags before either payload: key flag, value flag, key, value.
		/// </summary>
		private static void SerializeDictionary<TKey, TValue>(BinaryWriter writer, Dictionary<TKey, TValue> obj, SerializeAction keyAction, SerializeAction valueAction) {
			var isNull = obj == null;
			writer.Write(isNull);

			if (isNull) {
				return;
			}

			writer.Write(obj.Count);

			foreach (var kvp in obj) {
				var keyNull = kvp.Key == null;
				var valueNull = kvp.Value == null;

				writer.Write(keyNull);
				writer.Write(valueNull);

				if (!keyNull) {
					keyAction.Invoke(writer, kvp.Key);
				}

				if (!valueNull) {
					valueAction.Invoke(writer, kvp.Value);
				}
			}
		}

		/// <summary>
		/// Reads the layout of SerializeDictionary and takes both flags before either payload. A
		/// true first flag returns null rather than an empty dictionary. Each pair goes in with
		/// Add, so a repeated key throws.
		/// </summary>
		private static Dictionary<TKey, TValue> DeserializeDictionary<TKey, TValue>(BinaryReader reader, DeserializeAction keyAction, DeserializeAction valueAction) {
			var isNull = reader.ReadBoolean();

			if (isNull) {
				return null;
			}

			var count = reader.ReadInt32();

			var dict = new Dictionary<TKey, TValue>();

			for (var i = 0; i < count; i++) {
				var keyNull = reader.ReadBoolean();
				var valueNull = reader.ReadBoolean();

				object key = null, value = null;

				if (!keyNull) {
					key = keyAction.Invoke(reader);
				}

				if (!valueNull) {
					value = valueAction.Invoke(reader);
				}

				dict.Add((TKey) key, (TValue) value);
			}

			return dict;
		}

		#endregion

		/// <summary>
		/// Keyed by exact Type and filled only during Initialize and through the Setup methods.
		/// When every registration succeeds, the two tables hold the same keys.
		/// </summary>
		private static Dictionary<Type, SerializeAction> serializers;
		private static Dictionary<Type, DeserializeAction> deserializers;
		/// <summary>
		/// Used only for types with no table entry; Initialize sets its Binder.
		/// </summary>
		private static BinaryFormatter formatter;

		private static bool initialized;

		/// <summary>
		/// Admits the types that saves hand to the formatter: the game's own, primitives, strings and Guids, arrays of
		/// them, and the framework's generic collections of them with their default comparers. Any other type throws, and
		/// Deserialize reads that value as null.
		/// </summary>
		private sealed class SavegameBinder : SerializationBinder {
			/// <summary>
			/// Open generic definitions are listed so IsSaved can match closed types by their
			/// definition. The three comparer entries are the generic classes the runtime picks as
			/// default equality comparers for int, object and an enum; a serialized Dictionary or
			/// HashSet carries its comparer with it.
			/// </summary>
			private static readonly Type[] frameworkTypes = {
				typeof(string), typeof(Guid), typeof(List<>), typeof(Dictionary<,>), typeof(KeyValuePair<,>), typeof(HashSet<>), typeof(LinkedList<>),
				EqualityComparer<int>.Default.GetType().GetGenericTypeDefinition(),
				EqualityComparer<object>.Default.GetType().GetGenericTypeDefinition(),
				EqualityComparer<DayOfWeek>.Default.GetType().GetGenericTypeDefinition()
			};

			/// <summary>
			/// A type the runtime cannot resolve, or one IsSaved rejects, throws, and the whole
			/// formatter read fails.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName) {
				var type = Type.GetType(typeName + ", " + assemblyName);

				if (type == null || !IsSaved(type)) {
					throw new SerializationException("Unexpected type in savegame: " + typeName);
				}

				return type;
			}

			/// <summary>
			/// Checks recursively: arrays by their element type, closed generics by their
			/// definition and every argument. Example: List&lt;Dictionary&lt;string, int&gt;&gt;
			/// passes because List&lt;&gt;, Dictionary&lt;,&gt;, string and the primitive int each
			/// pass.
			/// </summary>
			private static bool IsSaved(Type type) {
				if (type.IsArray) {
					return IsSaved(type.GetElementType());
				}

				if (type.IsGenericType && !type.IsGenericTypeDefinition) {
					return IsSaved(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsSaved);
				}

				// Everything from this class's own assembly passes, as do primitives and the
				// listed framework types.
				return type.IsPrimitive || type.Assembly == typeof(Serializer).Assembly || frameworkTypes.Contains(type);
			}
		}
	}

	/// <summary>
	/// Initialize uses the type field to pair a writer with its reader. Setting
	/// forceNoArrayListSerializers on either half suppresses the T[] and List&lt;T&gt; entries.
	/// </summary>
	[Serializable, AttributeUsage(AttributeTargets.Method, Inherited = false)]
	public class SerializerMethodAttribute : Attribute {
		public bool forceNoArrayListSerializers;
		public Type type;
	}

	[Serializable, AttributeUsage(AttributeTargets.Method, Inherited = false)]
	public class DeserializerMethodAttribute : Attribute {
		public bool forceNoArrayListSerializers;
		public Type type;
	}
}
