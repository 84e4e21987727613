/*
 * Wraps an object of type T in Unity-serialized fields by keeping it as binary-formatter bytes and
 * rebuilding it from them on demand. Reads of obj go through DeserializeInstance and writes go
 * through Serialize. The nested binder must accept every type named in the bytes before that type
 * is created.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{

	[Serializable]
	public class ReflectedClassProperty<T> where T : IReflectableClass
	{
		[SerializeField]
		public string	className 				= null;
		[SerializeField]
		public byte[]	serializedClassData;
		
		/// <summary>
		/// This is only a cache: a private field without SerializeField is not saved by Unity, so
		/// after a load the value returns solely through serializedClassData.
		/// </summary>
		private T	_obj;
		public T	obj			
		{
			get
			{
				// Deserializes lazily on first read; a null result is tried again on the next
				// read.
				if (_obj == null)
				{
					_obj		= DeserializeInstance();
				}
				return _obj;
			}
			set
			{
				_obj				= value;
				// Setting the value also refreshes the stored bytes, so both always match.
				serializedClassData	= Serialize(_obj);
			}
		}

		public T    DeserializeInstance()
		{
			// Null or empty data gives default(T) rather than an exception.
			if (serializedClassData == null || serializedClassData.Length == 0)
			{return default(T);}
			var formatter = new BinaryFormatter();
			// Every type named in the stream passes through BindToType, so a type outside the
			// rules below, or one that cannot be resolved, stops deserialization with a
			// SerializationException.
			formatter.Binder = new RestrictedBinder();
			using (MemoryStream stream = new MemoryStream (serializedClassData))
			{
			    return (T) formatter.Deserialize(stream);
			}    
		}

		static byte[]      Serialize(object obj)
		{
			if (obj == null)
			{return null;}
		    var formatter = new BinaryFormatter();
		    using (MemoryStream stream = new MemoryStream ())
		    {
		        formatter.Serialize(stream, obj);
			    return stream.ToArray();
			}
		}

		private sealed class RestrictedBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				Type type = Type.GetType(typeName + ", " + assemblyName);
				if (type == null || !IsAllowed(type))
				{throw new SerializationException("Type not allowed: " + typeName);}
				return type;
			}

			private static bool IsAllowed(Type type)
			{
				// Arrays are judged by their element type, so int[][] passes after two recursive
				// steps.
				if (type.IsArray)
				{return IsAllowed(type.GetElementType());}
				if (typeof(Delegate).IsAssignableFrom(type))
				{return false;}
				if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
					|| type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid))
				{return true;}
				// A generic type needs every type argument allowed. It then passes at once only if
				// it is from System.Collections.Generic or is Nullable, so Dictionary<string, int>
				// passes here, while any other generic type falls through to the assembly test.
				if (type.IsGenericType)
				{
					foreach (Type arg in type.GetGenericArguments())
					{
						if (!IsAllowed(arg))
						{return false;}
					}
					if (type.Namespace == "System.Collections.Generic" || type.GetGenericTypeDefinition() == typeof(Nullable<>))
					{return true;}
				}
				// Everything else passes only if it is declared in the assembly holding
				// IReflectableClass or in the assembly holding T.
				return type.Assembly == typeof(IReflectableClass).Assembly || type.Assembly == typeof(T).Assembly;
			}
		}

	}
}
