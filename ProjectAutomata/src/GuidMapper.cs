/*
 * Maps objects to Guids in both directions so that references can be written to and read from
 * binary streams as 16-byte ids. Writing assigns a new random id the first time an object is seen.
 * Loading registers objects under their stored ids before references are read back. Both
 * dictionaries must be kept in step, so every add goes to both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectAutomata
{
    public class GuidMapper
    {
        private static GuidMapper _instance;
        /// <summary>
        /// Created lazily on first access and shared afterwards.
        /// </summary>
        public static GuidMapper instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GuidMapper();
                }
                return _instance;
            }
        }

        /// <summary>
        /// These are the forward and reverse maps. Object keys use the object's own Equals and
        /// GetHashCode, so two objects that are equal by Equals share one id.
        /// </summary>
        private Dictionary<Guid, object> guidMappings = new Dictionary<Guid, object>();
        private Dictionary<object, Guid> objMappings = new Dictionary<object, Guid>();

        public GuidMapper()
        {
            Initialize();
        }

        /// <summary>
        /// Replaces both maps with empty ones, which drops every registration at once.
        /// </summary>
        public void Initialize()
        {
            guidMappings = new Dictionary<Guid, System.Object>();
            objMappings = new Dictionary<System.Object, Guid>();
        }

        public Guid GetGUIDForObject(System.Object obj)
        {
            Guid guid;
            if (!objMappings.TryGetValue(obj, out guid))
            {
                guid = Guid.NewGuid();
                guidMappings.Add(guid, obj);
                objMappings.Add(obj, guid);
            }
            return guid;
        }

        /// <summary>
        /// A null reference is written as Guid.Empty, which Read and TryRead turn back into
        /// default(T).
        /// </summary>
        public void Write(BinaryWriter writer, object obj)
        {
            var guid = obj == null ? Guid.Empty : GetGUIDForObject(obj);
            writer.Write(guid.ToByteArray());
        }

        public void RegisterObjectByGUID(Guid guid, object obj)
        {
            // A null object is only logged here. Execution goes on to the checks below.
            if (Utils.IsNull(obj))
            {
                Debug.LogError("Registered null object to guid " + guid);
            }

            // Duplicates are rejected, whether the id or the object is the repeat. The first
            // registration is kept, and neither map is touched.
            if (guidMappings.ContainsKey(guid))
            {
                Debug.LogError("Duplicate key registering detected! " + obj + " " + guid + " - hash: " + (obj == null ? "null" : obj.GetHashCode() + ""));
                return;
            }
            if (objMappings.ContainsKey(obj))
            {
                Debug.LogError("Duplicate object registering detected! " + obj + " " + guid + " - hash: " + (obj == null ? "null" : obj.GetHashCode() + "") + " - registered guid: " + objMappings[obj]);
                return;
            }

            guidMappings.Add(guid, obj);
            objMappings.Add(obj, guid);
        }

        public bool TryGetObjectByGUID<T>(Guid guid, out T o)
        {
            object go = null;
            if (!guidMappings.TryGetValue(guid, out go))
            {
                o = default(T);
                return false;
            }
            else
            {
                // Throws InvalidCastException if the stored object is not a T.
                o = (T)go;
                return true;
            }
        }

        public bool TryGetObjectByGUID(Guid guid, out object o)
        {
            object go = null;
            if (!guidMappings.TryGetValue(guid, out go))
            {
                o = null;
                return false;
            }
            else
            {
                o = go;
                return true;
            }
        }

        public T GetObjectByGuid<T>(Guid guid)
        {
            T value;
            value = default(T);

            TryGetObjectByGUID<T>(guid, out value);
            return value;
        }

        public T Read<T>(BinaryReader reader)
        {
            // Reads exactly the 16 bytes a Guid occupies. An unknown id yields default(T), just as
            // Empty does.
            Guid guid = new Guid(reader.ReadBytes(Guid.Empty.ToByteArray().Length));
            return guid == Guid.Empty ? default(T) : GetObjectByGuid<T>(guid);
        }

        public bool TryRead<T>(BinaryReader reader, out T value)
        {
            Guid guid = new Guid(reader.ReadBytes(Guid.Empty.ToByteArray().Length));
            // Returns false for Empty as well as for an unregistered id.
            if (guid == Guid.Empty)
            {
                value = default(T);
                return false;
            }
            else
            {
                return TryGetObjectByGUID<T>(guid, out value);
            }
        }
    }
}
