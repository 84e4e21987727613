using System;
using System.IO;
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

	}
}
