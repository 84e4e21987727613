/*
 * Converts live game objects into a serializable field map and back, and writes a whole game state
 * as one length-prefixed, LZ4-compressed binary blob. On save, ObjectSaveData.ReadFields walks an
 * object's marked fields. It replaces entity and component references with Guids, game data assets
 * with prefab identifiers by name, ISavegameSerializable values with raw byte blobs, and other
 * special-serialized objects with nested ObjectSaveData. Serialize then writes the type name and
 * the field name/value pairs. On load the pairs are read back, WriteFields restores plain values
 * and prefab references, and WriteFieldsGuidRemap then resolves Guids through GuidMapper and
 * rebuilds nested objects, so for each object WriteFields runs first. Savegame fixes the order of
 * the top-level sections, which its write and read methods must keep in step.
 */
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;
using System.Linq;
using System.Reflection;
using System.Collections;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace ProjectAutomata
{
    
    // serialized data for an object instance
    [Serializable]
    public class ObjectSaveData
    {
        // stores the concrete type of the object in order to recreate it
        public Type objectType;
        // stores serialized field info for all serialized fields of an object
        public Dictionary<FieldInfo, object> serializedFields = null;

        // a serialized fixed data struct for structures implementing ISavegameSerializable
        [Serializable]
        public class FixedSerializationData
        {
            /// <summary>
            /// Shape the bytes were written for; WriteFieldsGuidRemap logs and skips the field when
            /// this differs from the shape of the field being restored.
            /// </summary>
            public FieldType fieldType;
            /// <summary>
            /// Output of ISavegameSerializable.Serialize; for a collection every element is written
            /// back to back into this one buffer with no separators, so elements can only be read
            /// back in the same order.
            /// </summary>
            public byte[] data;
            /// <summary>
            /// Number of elements written into data for an array or list field, e.g. 3 for a list
            /// of three entries; stays 0 for a single value and decides how many instances are
            /// rebuilt on load.
            /// </summary>
            public int elementCount;
        }

        /// <summary>
        /// Selects how SingleArrayListHelper builds a value and how a saved value is indexed when
        /// it is unpacked.
        /// </summary>
        public enum FieldType
        {
            Regular = 0,
            Array,
            List,
        }

        /// <summary>
        /// Array is checked first, so a type that is both an array and a list counts as Array; with
        /// neither flag set the field is Regular.
        /// </summary>
        private static FieldType GetFieldTypeFromFlags(bool isArray, bool isList)
        {
            if (isArray)
                return FieldType.Array;
            if (isList)
                return FieldType.List;
            return FieldType.Regular;
        }

        /// <summary>
        /// Count of an array or list, or 0 for anything that is not an ICollection, null included;
        /// callers pass it as the element count, which SingleArrayListHelper ignores for Regular
        /// fields.
        /// </summary>
        private static int GetElementCount(object obj)
        {
            if(obj is ICollection)
                return (obj as ICollection).Count;
            return 0;
        }

        /// <summary>
        /// Writes the object save data to binary writer
        /// </summary>
        /// <param name="writer">Binary stream to write to</param>
        public virtual void Serialize(BinaryWriter writer)
        {
            // first serialize the concrete type information
            writer.Write(objectType.AssemblyQualifiedName);

            // save count as int
            writer.Write(serializedFields.Count);
            // Each pair is the field name followed by the value in Serializer's format, so
            // Deserialize matches fields by name and not by their position in the stream.
            foreach (var kvp in serializedFields)
            {
                // write the field name
                // this can be sped up by using a dictionary lookup to fetch the field info
                // but as of now we take the current version of reading from field info
                writer.Write(kvp.Key.Name);
                // write the value serailized
                Serializer.Serialize(writer, kvp.Value);
            }
        }

        /// <summary>
        /// Reads the object save data from the binary stream
        /// </summary>
        /// <param name="reader">A binary reader instance</param>
        public virtual void Deserialize(BinaryReader reader)
        {
            // first read the concrete type information
            objectType = ReflectionHelper.GetTypeFast(reader.ReadString());
            // A fresh map replaces any earlier content, so calling Deserialize twice does not
            // merge fields.
            serializedFields = new Dictionary<FieldInfo, object>();
            // The count written by Serialize drives the loop; a stream laid out any other way
            // misaligns every read that follows.
            int fieldCount = reader.ReadInt32();
            for (int i = 0; i < fieldCount; ++i)
            {
                string name = reader.ReadString();
                // The lookup is by name on the concrete type read above, so a renamed or removed
                // field yields null here.
                FieldInfo fieldInfo = ReflectionHelper.GetFieldInfoFast(objectType, name);

                // now read value
                object value = Serializer.Deserialize(reader);
                // The value has already been consumed from the stream before this check, so
                // skipping a missing field still leaves the reader on the next field name.
                if (fieldInfo == null)
                {
                    Debug.LogError("Error deserializing object save data, missing field " + name + " on object of type " + objectType.AssemblyQualifiedName);
                    continue;
                }
                serializedFields.Add(fieldInfo, value);
            }
        }

        /// <summary>
        /// Element type used for attribute and reflection lookups: the element type of an array,
        /// the first generic argument of a generic IList, or the field type itself; for example a
        /// Foo[] field and a List&lt;Foo&gt; field both yield Foo.
        /// </summary>
        private Type GetFieldElementType(FieldInfo field)
        {
            Type type = null;

            var fieldType = field.FieldType;

            // isArray can (and should!) be tested this way
            bool isArrayField = fieldType.IsArray;
            if (isArrayField)
            {
                type = fieldType.GetElementType();
            }
            else
            {
                // unfortunately this check is fucked for lists, but after hours thinking/testing
                // I have no idea how to be sure that this is a List<type>, I don't even know exactly what
                // List<type> + its subinterfaces derive from... but its hella deep
                bool isList = fieldType.IsGenericType && typeof(IList).IsAssignableFrom(fieldType);
                // Any generic type that implements the non-generic IList passes this test, and
                // only its first type argument is taken as the element type.
                if (isList)
                {
                    type = fieldType.GetGenericArguments()[0];
                }
                else
                {
                    // A single value uses its declared type, so a nested special-serialized object
                    // is looked up by the field's type and not by the runtime type it holds.
                    type = fieldType; // so we have ObjectSaveData on top of everything
                }
            }
            return type;
        }

        /// <summary>
        /// Writes the saved field information to object instance
        /// </summary>
        /// <param name="obj">Object to write the saved data to</param>
        public void WriteFields(object obj)
        {
            // First load pass: restores plain values and game data prefabs, and leaves entity
            // references, component references and special-serialized values to
            // WriteFieldsGuidRemap, which must run on the same object afterwards.
            foreach (var kvp in serializedFields)
            {
                object val = kvp.Value;
                // The lambda below reads the saved collection through valOriginal because val is
                // reassigned to the helper's result.
                object valOriginal = val; // keep for reference loss protection
                FieldInfo fieldInfo = kvp.Key;
                Type fieldElementType = GetFieldElementType(kvp.Key);
                Type type = GetFieldElementType(kvp.Key);

                var serializedAttribute = (SavegameSerializedAttribute)fieldInfo.GetCustomAttributes(typeof(SavegameSerializedAttribute), true).FirstOrDefault();
                var specialSerialized = (SavegameSpecialSerializedAttribute)fieldElementType.GetCustomAttributes(typeof(SavegameSpecialSerializedAttribute), true).FirstOrDefault();
                bool isSpecialSerialized = specialSerialized != null;

                bool isArrayField = kvp.Key.FieldType.IsArray;
                bool isList = kvp.Key.FieldType.IsGenericType && typeof(IList).IsAssignableFrom(kvp.Key.FieldType);

                FieldType fieldType = GetFieldTypeFromFlags(isArrayField, isList);

                // A field without SavegameSerializedAttribute is logged and left untouched on the
                // target object.
                if (serializedAttribute == null)
                {
                    Debug.LogError("No serialized attribute on field " + fieldInfo + "?!?");
                    continue;
                }
                // Special-serialized values are still byte blobs or nested ObjectSaveData at this
                // point; WriteFieldsGuidRemap unpacks them.
                if (isSpecialSerialized)
                {
                    continue;
                }

                // Fields of an entity type are handled here only when marked isGameDataEntity, and
                // component-typed fields are skipped by the next check; both kinds hold Guids that
                // are resolved in the second pass.
                if (serializedAttribute.isGameDataEntity || SaveSystemReflection.GetEntityReflectionInfo(fieldElementType) == null)
                {
                    // if field is not an entity field, this flag is redundant
                    if (SaveSystemReflection.GetEntityComponentReflectionInfo(fieldElementType) == null)
                    {
                        // we know that guid in saveGuid is not a guid reference
                        SavegameGameDataObjectAttribute gameDataAttribute = SaveSystemReflection.GetGameDataAttribute(fieldElementType);
                        // A game data field holds SavegamePrefabIdentifier values saved by
                        // ReadFields and each is turned back into its prefab; a null saved value,
                        // or a field without the game data attribute, is set on the object as
                        // stored.
                        if (val != null && gameDataAttribute != null)
                        {
                            val = SingleArrayListHelper(
                                fieldType,
                                (index) =>
                                {
                                    SavegamePrefabIdentifier identifier = null;
                                    switch(fieldType)
                                    {
                                        case FieldType.Regular: identifier = (SavegamePrefabIdentifier) valOriginal; break;
                                        // Array fields were saved through the List branch of
                                        // SingleArrayListHelper, so the saved value is a list even
                                        // for an array field; the helper then builds a typed array
                                        // of fieldElementType from it.
                                        case FieldType.Array:   identifier = ((List<SavegamePrefabIdentifier>)valOriginal)[index]; break;
                                        case FieldType.List:    identifier = ((List<SavegamePrefabIdentifier>)valOriginal)[index]; break;
                                    }
                                    // A null identifier in the saved data becomes a null entry in
                                    // the restored field.
                                    if (!Utils.IsNull(identifier))
                                        return identifier.GetPrefab();
                                    else
                                        return null;
                                },
                          fieldElementType,
                          GetElementCount(val)
                          );
                        }
                        // there's nothing else to unpack, unpack
                        kvp.Key.SetValue(obj, val);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the fields from an object instance. This object instance can be null
        /// </summary>
        /// <param name="obj">Object to read the fields from</param>
        /// <param name="fieldInfos">Field information of the fields to read from the instance</param>
        public void ReadFields(object obj, FieldInfo[] fieldInfos)
        {
            // Save direction: starts a new map, takes each field's value from obj and stores a
            // form Serializer can write; the branches below check entity, component, game data and
            // special-serialized in the same order WriteFieldsGuidRemap uses to undo them.
            serializedFields = new Dictionary<FieldInfo, object>();
            foreach (FieldInfo fi in fieldInfos)
            {
                // All attribute and reflection lookups use the element type, so a List<Foo> field
                // is classified by Foo.
                Type type = GetFieldElementType(fi);
                object val = fi.GetValue(obj);
                object valOriginal = val; // keep for reference loss protection

                bool isArrayField = fi.FieldType.IsArray;
                bool isList = fi.FieldType.IsGenericType && typeof(IList).IsAssignableFrom(fi.FieldType);

                FieldType fieldType = GetFieldTypeFromFlags(isArrayField, isList);

                var serializedAttribute = (SavegameSerializedAttribute)fi.GetCustomAttributes(typeof(SavegameSerializedAttribute), true).FirstOrDefault();
                var specialSerialized = (SavegameSpecialSerializedAttribute)type.GetCustomAttributes(typeof(SavegameSpecialSerializedAttribute), true).FirstOrDefault();
                
                // The reflection info for the element type decides which conversion below applies,
                // and the first matching branch wins.
                EntityReflectionInfo entityTypeReflectionInfo = SaveSystemReflection.GetEntityReflectionInfo(type);
                SpecialSerializedReflectionInfo specialSerializedTypeReflectionInfo = SaveSystemReflection.GetSpecialSerializedReflectionInfo(type);
                EntityComponentReflectionInfo entityComponentTypeReflectionInfo = SaveSystemReflection.GetEntityComponentReflectionInfo(type);
                SavegameGameDataObjectAttribute gameDataAttribute = SaveSystemReflection.GetGameDataAttribute(type);

                bool isSpecialSerialized = specialSerialized != null;

                // The field is not stored at all, so after loading it keeps whatever value the
                // fresh instance holds.
                if (serializedAttribute == null)
                {
                    Debug.LogError("No serialized attribute on field " + fi + "?!?");
                    continue;
                }

                // A null field value is stored as null without conversion, and so is any value
                // that matches none of the branches, such as a primitive, which Serializer must
                // then be able to write.
                if (val != null)
                {
                    // isGameDataEntity keeps an entity-typed field out of Guid conversion so it
                    // can be saved as a game data asset or a plain value instead.
                    if (!serializedAttribute.isGameDataEntity && entityTypeReflectionInfo != null)
                    {
                        val = ReadEntityHelper(fieldType, val, entityTypeReflectionInfo);
                    }
                    // a component is a reference to a component attached to an entity that is being saved. 
                    else if (!serializedAttribute.isGameDataEntity && entityComponentTypeReflectionInfo != null)
                    {
                        // this is a "fixed" serialized field that needs to be guid mapped.
                        // replace the value with a guid junk data struct
                        // this is fully compatible with lists as long as we store the element count for each subseqeunt element
                        val = ReadEntityComponentHelper(fieldType, val, entityComponentTypeReflectionInfo);
                    }
                    else if (gameDataAttribute != null)
                    {
                        // Game data assets are saved by name, and arrays are saved as
                        // List<SavegamePrefabIdentifier>, which is why WriteFields reads Array
                        // fields through a list cast.
                        val = SingleArrayListHelper(fieldType == FieldType.Regular ? FieldType.Regular : FieldType.List, 
                            (index) =>
                            {
                                object currentValue = null;
                                switch(fieldType)
                                {
                                    case FieldType.Regular: currentValue = valOriginal; break;
                                    case FieldType.Array:   currentValue = ((Array)valOriginal).GetValue(index); break;
                                    case FieldType.List:    currentValue = ((IList)valOriginal)[index]; break;
                                }


                                // A null element becomes an identifier with an empty name, and an
                                // error is logged unless the field carries
                                // SavegameAllowNullAttribute.
                                if (Utils.IsNull(currentValue))
                                {
                                    if (fi.GetCustomAttribute<SavegameAllowNullAttribute>() == null)
                                    {
                                        Debug.LogError(String.Format("{0} field had a null value in {1}. If field supports nulls it must have {2} attribute", fi.Name, obj, typeof(SavegameAllowNullAttribute)));
                                    }
                                    return SavegamePrefabIdentifier.Create(type, "");
                                }
                                UnityEngine.Object currentValueCast = currentValue as UnityEngine.Object;
                                // The as-cast yields null for anything that is not a
                                // UnityEngine.Object, and Unity's implicit bool conversion is
                                // false for null and destroyed objects, so all of these fall to
                                // the error branch.
                                if (currentValueCast)
                                {
                                    // The asset's name together with the element type is all that
                                    // is stored to find the asset again on load.
                                    return SavegamePrefabIdentifier.Create(type, currentValueCast.name);
                                }
                                else
                                {
                                    Debug.LogError(String.Format("Type {0} is marked as {1} but is not of type {2} in field {3} on {4}",
                                        type, typeof(SavegameGameDataObjectAttribute), typeof(UnityEngine.Object), fi.Name, obj));
                                    return SavegamePrefabIdentifier.Create(type, "");
                                }
                            },
                            typeof(SavegamePrefabIdentifier), GetElementCount(val)
                        );
                    }
                    // we know that this object must be a simple non-nested object we can safely save the fields of
                    else if (isSpecialSerialized)
                    {
                        // this either implemented ISavegameSerializable or was just a POD
                        if (typeof(ISavegameSerializable).IsAssignableFrom(type))
                        {
                            // This path keeps the real fieldType, so an array stays Array in the
                            // blob, unlike the other branches that save arrays as lists.
                            using (MemoryStream ms = new MemoryStream())
                            {
                                if (fieldType == FieldType.Regular)
                                {
                                    BinaryWriter bw = new BinaryWriter(ms);
                                    ((ISavegameSerializable)val).Serialize(bw);
                                    // A single value gets its own buffer and leaves elementCount
                                    // at 0.
                                    val = new FixedSerializationData()
                                    {
                                        fieldType = fieldType,
                                        data = ms.ToArray(),
                                    };
                                }
                                else
                                {
                                    BinaryWriter bw = new BinaryWriter(ms);
                                    ICollection asCollection = (ICollection)val;
                                    // Elements are written one after another into one stream; for
                                    // a list of three items this yields one buffer with
                                    // elementCount 3, which tells the load side how many to read
                                    // back.
                                    foreach (var val2 in asCollection)
                                    {
                                        ((ISavegameSerializable)val2).Serialize(bw);
                                    }
                                    val = new FixedSerializationData()
                                    {
                                        fieldType = fieldType,
                                        data = ms.ToArray(),
                                        elementCount = asCollection.Count,
                                    };
                                }
                            }
                        }
                        else
                        {
                            // handle non-entity complex object
                            val = SingleArrayListHelper(
                                fieldType == FieldType.Regular ? FieldType.Regular : FieldType.List,
                            (index) =>
                            {
                                object currentValue = null;
                                switch(fieldType)
                                {
                                    case FieldType.Regular: currentValue = valOriginal; break;
                                    case FieldType.Array:   currentValue = ((Array)valOriginal).GetValue(index); break;
                                    case FieldType.List:    currentValue = ((IList)valOriginal)[index]; break;
                                }
                                // null roots have null children too
                                if (Utils.IsNull(currentValue))
                                    return null;
                                // objectType is the runtime type, so a subclass stored in a
                                // base-typed field is rebuilt as that subclass on load.
                                ObjectSaveData data = new ObjectSaveData
                                {
                                    objectType = currentValue.GetType()
                                };
                                // special serialized types might define their own extra methods before/after savegame handling
                                // grab the info now and define the handler
                                SpecialSerializedReflectionInfo info = SaveSystemReflection.GetSpecialSerializedReflectionInfo(data.objectType);
                                // Lets the type prepare itself before its fields are captured by
                                // the recursive ReadFields call.
                                info.InvokeOnSavegameSerialize(currentValue);
                                // recurive call
                                data.ReadFields(currentValue, info.serializedFields);
                                // A nested ObjectSaveData becomes the element, so Serializer
                                // writes the object tree as nested field maps.
                                return data;
                            }
                            , typeof(ObjectSaveData), GetElementCount(val)
                            );
                        }
                    }
                }

                // set value
                serializedFields.Add(fi, val);
            }
        }

        /// <summary>
        /// Second load pass, run after WriteFields on the same object: converts saved Guids back
        /// into live objects through GuidMapper, rebuilds special-serialized values from blobs or
        /// nested field maps, and sets each field.
        /// </summary>
        public void WriteFieldsGuidRemap(object obj)
        {
            foreach (var kvp in serializedFields)
            {
                Type type = GetFieldElementType(kvp.Key);

                FieldInfo fieldInfo = kvp.Key;

                bool isArrayField = fieldInfo.FieldType.IsArray;
                bool isList = fieldInfo.FieldType.IsGenericType && typeof(IList).IsAssignableFrom(fieldInfo.FieldType);
                FieldType fieldType = GetFieldTypeFromFlags(isArrayField, isList);

                // The same classification as ReadFields, by element type, so each field is
                // unpacked by the branch that packed it.
                EntityReflectionInfo entityTypeReflectionInfo = SaveSystemReflection.GetEntityReflectionInfo(type);
                EntityComponentReflectionInfo entityComponentTypeReflectionInfo = SaveSystemReflection.GetEntityComponentReflectionInfo(type);
                SpecialSerializedReflectionInfo specialSerializedTypeReflectionInfo = SaveSystemReflection.GetSpecialSerializedReflectionInfo(type);
                
                var serializedAttribute = (SavegameSerializedAttribute)fieldInfo.GetCustomAttributes(typeof(SavegameSerializedAttribute), true).FirstOrDefault();
                var specialSerialized = (SavegameSpecialSerializedAttribute)type.GetCustomAttributes(typeof(SavegameSpecialSerializedAttribute), true).FirstOrDefault();

                bool isSpecialSerialized = specialSerialized != null;

                if (serializedAttribute == null)
                {
                    Debug.LogError("No serialized attribute on field " + fieldInfo + "?!?");
                    continue;
                }

                // isGameDataEntity fields were saved as plain values or prefab identifiers and
                // have already been set by WriteFields.
                if (serializedAttribute.isGameDataEntity)
                {
                    // wasn't serialized, bail
                    continue;
                }

                // Entity references are resolved from Guids; the helper returns null for a null
                // saved value.
                if(entityTypeReflectionInfo != null)
                {
                    // we know that in the binary case, the json data is just a guid string
                    kvp.Key.SetValue(obj, WriteEntityHelper(fieldType, kvp.Value, entityTypeReflectionInfo, fieldInfo));
                }
                // a component is a reference to a component attached to an entity that is being saved. 
                else if(entityComponentTypeReflectionInfo != null) 
                {
                    // Component references are resolved the same way, but only MonoBehaviour
                    // results are kept.
                    kvp.Key.SetValue(obj, WriteEntityComponentHelper(fieldType, kvp.Value, entityComponentTypeReflectionInfo, fieldInfo));
                }
                // we know that this object must be a simple non-nested object we can safely save the fields of
                else if (isSpecialSerialized)
                {
                    object val = kvp.Value;

                    // A saved null leaves val null, and the field is then set to null.
                    if (val != null)
                    {
                        // this either implemented ISavegameSerializable or was just a POD
                        if (typeof(ISavegameSerializable).IsAssignableFrom(type))
                        {
                            // A value in the wrong form is logged and the field keeps whatever
                            // value the instance already had.
                            if(!(val is FixedSerializationData))
                            {
                                UnityEngine.Debug.Log("ERROR! ISavegameSerializable but serialized data is not of type FixedSerializationData!");
                                continue;
                            }
                            FixedSerializationData serializationData = (FixedSerializationData)val;
                            // A blob written for a single value cannot be read as a collection or
                            // the other way round, so a shape change since saving skips the field.
                            if(serializationData.fieldType != fieldType)
                            {
                                UnityEngine.Debug.Log("ERROR! ISavegameSerializable field type mismatch!");
                                continue;
                            }

                            // One reader is shared by every element lambda, and
                            // SingleArrayListHelper calls them with ascending indices, so element
                            // i is read from where element i - 1 stopped.
                            using (MemoryStream ms = new MemoryStream(serializationData.data))
                            {
                                BinaryReader reader = new System.IO.BinaryReader(ms);
                                val = SingleArrayListHelper(
                                            fieldType,
                                            (index) =>
                                            {
                                                // Activator.CreateInstance needs the element type to
                                                // be a value type or to have a public parameterless
                                                // constructor.
                                                object entry = Activator.CreateInstance(type);
                                                ISavegameSerializable entryAsSerializable = (ISavegameSerializable)entry;
                                                try
                                                {
                                                    // An exception from one entry is logged and the
                                                    // partly filled entry is still returned.
                                                    entryAsSerializable.Deserialize(reader);
                                                }
                                                catch (System.Exception e)
                                                {
                                                    UnityEngine.Debug.LogException(e);
                                                }
                                                return entry;
                                            }
                                            , type,
                                            serializationData.elementCount
                                        );
                            }
                        }
                        else
                        {
                            // handle non-entity complex object
                            val = SingleArrayListHelper(
                                fieldType,
                            (index) =>
                            {
                                ObjectSaveData data = null;
                                switch(fieldType)
                                {
                                    case FieldType.Regular: data = (ObjectSaveData)val; break;
                                    // As with prefab identifiers, array fields were saved as
                                    // List<ObjectSaveData>, so the Array case indexes a list.
                                    case FieldType.Array:   data = ((List<ObjectSaveData>)val)[index]; break;
                                    case FieldType.List:    data = ((List<ObjectSaveData>)val)[index]; break;
                                }

                                // A null saved entry stays null in the rebuilt field.
                                if (Utils.IsNull(data))
                                {
                                    return null;
                                }
                                // The saved type must be the field's element type or derived from
                                // it; otherwise the entry becomes null instead of being assigned
                                // to the field.
                                if (data.objectType == null || !type.IsAssignableFrom(data.objectType))
                                {
                                    Debug.LogError("Saved object type " + (data.objectType == null ? "NULL" : data.objectType.AssemblyQualifiedName) + " does not match type " + type + " of field " + fieldInfo.Name);
                                    return null;
                                }
                                object rewriteValue = Activator.CreateInstance(data.objectType);
                                // Both load passes run on the new instance in the same order as
                                // for a top-level object, so references inside nested objects are
                                // resolved too.
                                data.WriteFields(rewriteValue);
                                data.WriteFieldsGuidRemap(rewriteValue);
                                // special serialized types might define their own extra methods before/after savegame handling
                                // grab the info now and define the handler before unpacking
                                specialSerializedTypeReflectionInfo.InvokeOnSavegameDeserialize(rewriteValue);

                                // The instance is returned only after the deserialize hook has run
                                // on it.
                                return rewriteValue;
                            }
                            , type,
                            GetElementCount(val)
                        );
                        }
                    }

                    // set the field! damn slow! optimize at some point
                    kvp.Key.SetValue(obj, val);
                }
            }
        }

        /// <summary>
        /// Builds a single value, an array or a list by calling lambda once per index from 0 to
        /// elementCount - 1; for Regular it calls lambda(0) once and ignores elementCount.
        /// </summary>
        private object SingleArrayListHelper<T>(FieldType fieldType, Func<int, T> lambda, Type elementType, int elementCount = 0)
        {
            switch (fieldType)
            {
                case FieldType.Regular:
                    {
                        return lambda(0);
                    }
                case FieldType.Array:
                    {
                        // Elements are first collected in a T[], where T is whatever the lambda
                        // returns, often object.
                        T[] rewrittenArray = new T[elementCount];
                        for (int i = 0; i < elementCount; i++)
                        {
                            rewrittenArray[i] = lambda(i);
                        }
                        // Converting to array of specific types because stupid fucking reasons (setvalue on fieldinfo fails)
                        Array arr = Array.CreateInstance(elementType, rewrittenArray.Length);
                        // Copy casts each element to elementType, e.g. an object[] of Foo into a
                        // Foo[]; an element of another type makes it throw, and unlike the list
                        // branch nothing here catches that.
                        Array.Copy(rewrittenArray, arr, rewrittenArray.Length);
                        return arr;
                    }
                case FieldType.List:
                    {
                        // dynamic magic because type is unknown at this point
                        IList rewrittenList = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                        // The list is created as List<elementType> so it can be assigned directly
                        // to a field of that list type.
                        for (int i = 0; i < elementCount; ++i)
                        {
                            // An element whose lambda or Add throws is logged and left out, so the
                            // list can end up shorter than elementCount and later entries move
                            // down by one.
                            try
                            {
                                rewrittenList.Add(lambda(i));
                            }
                            catch (System.Exception e)
                            {
                                UnityEngine.Debug.LogException(e);
                            }
                        }
                        return rewrittenList;
                    }
            }
            // Reached only for a FieldType value outside the three declared members.
            UnityEngine.Debug.LogError("SingleArrayListHelper unknown problem (this should never ever happen, if it does something went REALLY wrong).");
            return null;
        }

        /// <summary>
        /// Load side of ReadEntityHelper: turns a saved Guid, or a list of Guids, back into objects
        /// through GuidMapper, and returns null for a null saved value.
        /// </summary>
        private object WriteEntityHelper(FieldType fieldType, object val, EntityReflectionInfo entityReflectionInfo, FieldInfo targetField = null)
        {
            if (Utils.IsNull(val))
                return null;

            // its deriving of a monobehaviour... which means its a entity component
            if (typeof(MonoBehaviour).IsAssignableFrom(entityReflectionInfo.type) || entityReflectionInfo.type.IsInterface)
            {
                if (entityReflectionInfo == null)
                {
                    Debug.LogError("Cannot save entity component link for " + val + "! No reflected entity type found! Skipping!");
                    return null;
                }
                // The list is built as List<entityReflectionInfo.type> or an array of that type,
                // so it can be assigned to the field directly.
                return SingleArrayListHelper(
                fieldType,
                    (index) =>
                    {
                        Guid guid = default(Guid);
                        switch(fieldType)
                        {
                            case FieldType.Regular: guid = (Guid)val; break;
                            // Arrays of entities were saved as List<Guid>, so the Array case also
                            // indexes a list.
                            case FieldType.Array:   guid = ((List<Guid>)val)[index]; break;
                            case FieldType.List:    guid = ((List<Guid>)val)[index]; break;
                            default: return null;
                        }
                        object resolvedObject = null;
                        if (!GuidMapper.instance.TryGetObjectByGUID(guid, out resolvedObject))
                        {
                            // An empty Guid is what ReadEntityHelper writes for a missing
                            // reference, so its lookup failure gives null without an error.
                            if (guid == default(Guid))
                            {
                                return null;
                            }
                            Debug.LogError("Guid remapping failed for guid " + guid + " on type " + entityReflectionInfo.type + " on field " + (targetField == null ? "NULL!?!?!" : targetField.Name));
                        }
                        // After a failed lookup this returns whatever the out parameter holds.
                        return resolvedObject;
                    }
                    , entityReflectionInfo.type,
                      GetElementCount(val)
                );
            }
            else 
            {
                // The element type is neither a MonoBehaviour nor an interface, so the field is
                // set to null.
                Debug.LogError("Entity components need to derive from monobehaviour!");
            }
            return null;
        }

        /// <summary>
        /// Converts entity references (single, array or list) to their guids
        /// </summary>
        private object ReadEntityHelper(FieldType fieldType, object val, EntityReflectionInfo entityTypeReflectionInfo)
        {
            // Arrays and lists are both saved as List<Guid> through the List branch, and a single
            // reference becomes one Guid.
            return SingleArrayListHelper(
                        fieldType == FieldType.Regular ? FieldType.Regular : FieldType.List,
                        (index) => 
                        {
                            object currentValue = null;
                            switch(fieldType)
                            {
                                case FieldType.Regular: currentValue = val; break;
                                case FieldType.Array:   currentValue = ((Array)val).GetValue(index); break;
                                case FieldType.List:    currentValue = ((IList)val)[index]; break;
                            }
                            // Null and non-MonoBehaviour values are logged and saved as an empty
                            // Guid, which WriteEntityHelper later turns back into null.
                            if (currentValue is MonoBehaviour)
                            {
                                // GuidMapper supplies the Guid that WriteEntityHelper later looks
                                // up to find the same object again.
                                return GuidMapper.instance.GetGUIDForObject(currentValue);
                            }
                            else
                            {
                                Debug.LogError("Entity needs to derive from monobehaviour! Type that does not derive from monobehaviour (this might or might not be harmfull): " + (currentValue == null ? "NULL" : currentValue.GetType().ToString()));
                            }
                            return new Guid();
                        },
                        typeof(Guid),
                        GetElementCount(val)
                    );
        }

        /// <summary>
        /// Load side of ReadEntityComponentHelper; it has no special case for the empty Guid, so
        /// every Guid that fails to resolve is logged, and only MonoBehaviour results are returned.
        /// </summary>
        private object WriteEntityComponentHelper(FieldType fieldType, object val, EntityComponentReflectionInfo entityComponentReflectionInfo, FieldInfo targetField = null)
        {
            if (Utils.IsNull(val))
                return null;

            // its deriving of a monobehaviour... which means its a entity component
            if (typeof(UnityEngine.MonoBehaviour).IsAssignableFrom(entityComponentReflectionInfo.type) || entityComponentReflectionInfo.type.IsInterface)
            {
                if (entityComponentReflectionInfo == null)
                {
                    Debug.LogError("Cannot save entity component link for " + val + "! No reflected entity type found! Skipping!");
                    return null;
                }
                return SingleArrayListHelper(
                fieldType,
                    (index) =>
                    {
                        Guid guid = default(Guid);
                        switch(fieldType)
                        {
                            case FieldType.Regular: guid = (Guid)val; break;
                            case FieldType.List:    guid = ((List<Guid>)val)[index]; break;
                            // Array fields were saved as List<Guid> too, so both collection cases
                            // index a list.
                            case FieldType.Array:   guid = ((List<Guid>)val)[index]; break;
                        }

                        object resolvedObject = null;
                        if (!GuidMapper.instance.TryGetObjectByGUID(guid, out resolvedObject))
                        {
                            Debug.LogError("Guid remapping failed for guid " + val + " on type " + targetField?.DeclaringType + " on field " + targetField?.Name);
                        }

                        // create entity type instance
                        if (resolvedObject is UnityEngine.MonoBehaviour)
                        {
                            // Only a resolved MonoBehaviour is kept; anything else, including a
                            // failed lookup, becomes a null entry.
                            return resolvedObject;
                        }
                        else 
                        {
                            Debug.LogError("Guid remapping for component returned object not deriving from MonoBehaviour: " + resolvedObject + " on field " + (targetField == null ? "NULL!?!?!" : targetField.Name));
                        }
                        return null;
                    }
                    , entityComponentReflectionInfo.type,
                      GetElementCount(val)
                );
            }
            else
            {
                Debug.LogError("Entity components need to derive from monobehaviour!");
            }
            return null;
        }

        /// <summary>
        /// Converts entity component references (single, array or list) to their guids
        /// </summary>
        private object ReadEntityComponentHelper(FieldType fieldType, object val, EntityComponentReflectionInfo entityComponentReflectionInfo)
        {
            // Mirrors ReadEntityHelper for component references: one Guid per element, with arrays
            // saved as a list.
            return SingleArrayListHelper(
                        fieldType == FieldType.Regular ? FieldType.Regular : FieldType.List,
                        (index) => 
                        {
                            object currentValue = null;
                            switch(fieldType)
                            {
                                case FieldType.Regular: currentValue = val; break;
                                case FieldType.Array:   currentValue = ((Array)val).GetValue(index); break;
                                case FieldType.List:    currentValue = ((IList)val)[index]; break;
                            }
                            // Null and non-MonoBehaviour components are logged and saved as an
                            // empty Guid.
                            if (currentValue is MonoBehaviour)
                            {
                                return GuidMapper.instance.GetGUIDForObject(currentValue);
                            }
                            else
                            {
                                Debug.LogError("Entity components need to derive from monobehaviour! Type that does not derive from monobehaviour: " + (currentValue == null ? "NULL" : currentValue.GetType().ToString()));
                            }
                            return new Guid();
                        },
                        typeof(Guid),
                        GetElementCount(val)
                    );
        }
    }

    // root evolution save data, which contains all information needed to restore the current game state fully.
    [Serializable]
    public class Savegame
    {
        /// <summary>
        /// Savegames at or above this version carry a trailing module string; SerializeRaw and
        /// DeserializeRaw test the same threshold, so a version 199 file has no module and module
        /// stays null on load.
        /// </summary>
        private const int GAME_MODULE_SYSTEM_SAVEGAME_VERSION = 200;
        // enable/disable lz4 compression
        public const bool COMPRESS_SAVEGAMES = true;

        // current savegame version as provided by the game version
        public static readonly int SAVEGAME_VERSION = GameVersion.Get().GetSavegameVersion();
        // generic savegame version
        public int savegameVersion = SAVEGAME_VERSION;

        // Per-manager data list. This contains all game data that is dependent on the current state
        public Dictionary<Type, ManagerSaveData> managerSaveData = new Dictionary<Type, ManagerSaveData>();

        // Savegame world data
        public SavegameWorldData worldData;

        // Camera
        public SavegameCameraData cameraData;

        // Game mode
        public SavegameGameModeData gameModeData;

        // Savegame meta data
        public SavegameMetadata metadata;

        // World parameters
        public WorldParameters worldParameters;

        // module that this savegame is loaded from
        public string module;

        /// <summary>
        /// Deserializes savegame from raw data (without header)
        /// </summary>
        /// <param name="stream">A stream with the right position at the beginning of the raw savegame data.</param>
        /// <returns></returns>
        public static Savegame DeserializeRaw(Stream stream)
        {
            // save stopwatch start
            Stopwatch sw = Stopwatch.StartNew();

            // load savegame from stream, updating the current game configuration on the way
            Savegame saveGame = new Savegame();
            // create inner savegame structures
            saveGame.cameraData = new SavegameCameraData();
            // These three sections read themselves below, while the camera data is filled field by
            // field.
            saveGame.worldData = new SavegameWorldData();
            saveGame.gameModeData = new SavegameGameModeData();
            saveGame.metadata = new SavegameMetadata();

            // Disposing the BinaryReader also closes the stream passed in, so the caller cannot
            // read from it after this method returns.
            using (BinaryReader br = new BinaryReader(stream))
            {
                // Sections are read in exactly the order SerializeRaw writes them: metadata,
                // world, camera position, rotation, zoom and mode, game mode, manager data,
                // version, world parameters, then module.
                saveGame.metadata.Deserialize(br);

                // read in world data
                saveGame.worldData.Deserialize(br);
                // read in projection parameters
                saveGame.cameraData.position = (Vector3) Serializer.Deserialize(br);
                // Each cast throws if the stream holds a different type at this spot, which is
                // what happens when the read order drifts from the write order.
                saveGame.cameraData.rotation = (Quaternion) Serializer.Deserialize(br);
                saveGame.cameraData.zoom = (float) Serializer.Deserialize(br);
                saveGame.cameraData.mode = (CameraModeType) Serializer.Deserialize(br);
                saveGame.gameModeData.Deserialize(br);

                // The manager map holds the per-manager ObjectSaveData trees written by
                // Serializer.
                saveGame.managerSaveData = (Dictionary<Type, ManagerSaveData>)Serializer.Deserialize(br);
                // The version comes after the manager data, so nothing read before this line can
                // depend on it; only the module check below uses it.
                saveGame.savegameVersion = (int)Serializer.Deserialize(br);
                // The as-cast gives null instead of throwing when the stored value is not
                // WorldParameters.
                saveGame.worldParameters = Serializer.Deserialize(br) as WorldParameters;

                // Uses the version read from the file and not the current SAVEGAME_VERSION, so
                // files older than the module system load without the module string.
                if (saveGame.savegameVersion >= GAME_MODULE_SYSTEM_SAVEGAME_VERSION)
                {
                    saveGame.module = (string) Serializer.DeserializeString(br);
                }
            }
            // Timing covers only the raw parse, not the header or decompression.
            sw.Stop();
            UnityEngine.Debug.Log(String.Format("Raw deserialization (SaveGame) took {0:0.000} seconds.", sw.Elapsed.TotalSeconds));

            return saveGame;
        }

        /// <summary>
        /// Serializes a savegame to binary data
        /// </summary>
        /// <param name="saveGame">Savegame instance to serialize</param>
        /// <param name="header">A valid savegame header for this savegame, just create it with SavegameHeader.Create and provide it in this method</param>
        /// <returns></returns>
        public static byte[] Serialize(Savegame saveGame, SavegameHeader header)
        {
            // The result is the header length, the header and the raw data, all inside one LZ4
            // stream with 1 MiB blocks.
            using (MemoryStream ms = new MemoryStream())
            {
                // using stream
                using (LZ4.LZ4Stream stream = new LZ4.LZ4Stream(ms, LZ4.LZ4StreamMode.Compress, LZ4.LZ4StreamFlags.Default, 1024 * 1024))
                {
                    // Runs inside the LZ4 using block so the stream is disposed and its last block
                    // is written into ms before ToArray below.
                    Serialize(saveGame, header, stream);
                }
                // MemoryStream.ToArray still works after the stream has been closed, which the
                // disposal chain here may do.
                return ms.ToArray();
            }
        }

         /// <summary>
        /// Deserializes a saveGame from bytes.
        /// </summary>
        /// <returns>Deserialized savegame.</returns>
        public static Savegame Deserialize(byte[] data)
        {
            // Stays null only if Deserialize returns null, since any read failure throws out of
            // this method.
            Savegame rs = null;
            using (MemoryStream ms = new MemoryStream(data))
            {
                // using stream
                using (LZ4.LZ4Stream stream = new LZ4.LZ4Stream(ms, LZ4.LZ4StreamMode.Decompress, LZ4.LZ4StreamFlags.Default, 1024 * 1024))
                {
                    // Decompresses, then reads the length-prefixed header and the raw data.
                    rs = Deserialize(stream);
                }
            }
            return rs;
        }

        /// <summary>
        /// Serializes the raw savegame, with all its data. There is no header or compression,
        /// this is just the raw savegame data.
        /// </summary>
        /// <param name="saveGame"></param>
        /// <param name="stream"></param>
        private static void SerializeRaw(Savegame saveGame, Stream stream)
        {
            // Disposing this writer also closes the stream given to SerializeRaw, so it must be
            // the last write to that stream.
            using (BinaryWriter bw = new BinaryWriter(stream))
            {
                // The order of these writes defines the file layout and must match DeserializeRaw
                // section for section.
                saveGame.metadata.Serialize(bw);

                // serialize world data
                saveGame.worldData.Serialize(bw);
                // serialized camera data
                Serializer.Serialize(bw, saveGame.cameraData.position);
                Serializer.Serialize(bw, saveGame.cameraData.rotation);
                Serializer.Serialize(bw, saveGame.cameraData.zoom);
                Serializer.Serialize(bw, saveGame.cameraData.mode);
                // serialize game mode data
                saveGame.gameModeData.Serialize(bw);
                Serializer.Serialize(bw, saveGame.managerSaveData);
                Serializer.Serialize(bw, saveGame.savegameVersion);
                Serializer.Serialize(bw, saveGame.worldParameters);

                // The module string is written only when this savegame's own version is at least
                // GAME_MODULE_SYSTEM_SAVEGAME_VERSION.
                if (saveGame.savegameVersion >= GAME_MODULE_SYSTEM_SAVEGAME_VERSION)
                {
                    Serializer.SerializeString(bw, saveGame.module);
                }
            }
        }

        /// <summary>
        /// Validate only logs problems, so writing goes ahead even with unserializable values; the
        /// layout is a 4-byte header length, the header bytes, then the raw data.
        /// </summary>
        private static void Serialize(Savegame saveGame, SavegameHeader header, Stream stream)
        {
            // validate the savegame just because why not
            saveGame.Validate();
            // save serialization start time
            Stopwatch sw = Stopwatch.StartNew();
            // write header 
            byte[] headerData = SavegameHeader.Serialize(header);
            // write header len
            stream.Write(BitConverter.GetBytes(headerData.Length), 0, 4);
            // write actual header
            stream.Write(headerData, 0, headerData.Length);
            
            // serialize core
            SerializeRaw(saveGame, stream);

            // stop stopwatch
            sw.Stop();
            // The time includes validation of nothing but header and raw writes into the
            // compressing stream.
            UnityEngine.Debug.Log("Serialization took " + sw.Elapsed.TotalMilliseconds + " ms");
        }

        /// <summary>
        /// Reads the 4-byte header length written by Serialize in BitConverter's machine byte
        /// order, reads that many header bytes, and parses the raw data that follows.
        /// </summary>
        private static Savegame Deserialize(Stream stream)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            // skip the header
            byte[] lenData = new byte[4];
            // read int for header len
            stream.Read(lenData, 0, 4);
            // lookup
            int lenHeader = BitConverter.ToInt32(lenData, 0);
            // read the actual header
            byte[] headerData = new byte[lenHeader];
            // The header bytes are not used here; reading them only moves the stream past the
            // header.
            stream.Read(headerData, 0, lenHeader);

            // savegame
            Savegame saveGame = DeserializeRaw(stream);

            // Timing covers the header skip and the raw parse together.
            stopwatch.Stop();
            UnityEngine.Debug.Log("Deserialization took " + stopwatch.Elapsed.TotalMilliseconds + " ms");

            return saveGame;
        }

        /// <summary>
        /// Validates the savegame data (checks if all values have valid types)
        /// </summary>
        public void Validate()
        {
            // A null manager map is treated as nothing to check.
            if(managerSaveData == null)
            {
                return;
            }
            // Walks three levels, each manager's data, its entities and each entity's components,
            // and only logs what it finds.
            foreach(var kvp in managerSaveData)
            {
                // validate the manager save data object itself
                ValidateObjectSaveData(kvp.Value);
                // validate the children
                if(kvp.Value != null && kvp.Value.entities != null)
                {
                    // Entity and component save data go through the same field check as the
                    // manager data itself.
                    foreach(var entitySaveData in kvp.Value.entities)
                    {
                        ValidateObjectSaveData(entitySaveData);
                        if(entitySaveData.components != null)
                        {
                            foreach(var componentSaveData in entitySaveData.components)
                            {
                                ValidateObjectSaveData(componentSaveData);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the loaded camera, game mode and metadata into the running game in this order;
        /// the three must be non-null, as DeserializeRaw makes them.
        /// </summary>
        public void FinishLoading()
        {
            cameraData.ApplyToCurrentCamera();
            gameModeData.Apply();
            metadata.Apply();
        }

        /// <summary>
        /// Logs each non-null value whose runtime type Serializer cannot write; recursion follows
        /// only fields whose declared type is exactly ObjectSaveData.
        /// </summary>
        private void ValidateObjectSaveData(ObjectSaveData data)
        {
            if (data == null || data.serializedFields == null)
            {
                return;
            }
            foreach (var dataEntry in data.serializedFields)
            {
                if (dataEntry.Value != null && !Serializer.CanSerialize(dataEntry.Value.GetType()))
                {
                    UnityEngine.Debug.LogError("Field " + dataEntry.Key + " value on type " + dataEntry.Key.DeclaringType + " has a type (" + dataEntry.Value.GetType() + ") which is not serializable!");
                }
                // A nested map held by such a field is checked with the same rules.
                if(dataEntry.Key.FieldType == typeof(ObjectSaveData))
                {
                    ValidateObjectSaveData((ObjectSaveData)dataEntry.Value);
                }
            }
        }
    }

    /// <summary>
    /// Camera state stored in the savegame; capturing and applying it both go through the
    /// CameraManager singleton.
    /// </summary>
    [Serializable]
    public class SavegameCameraData
    {
        // note that this is actually for the projection (cockpit) camera, excluding UI cameras
        public Vector3 position;
        public Quaternion rotation;
        public float zoom;
        public CameraModeType mode;

        /// <summary>
        /// The manager builds the data from the live camera, so this is only valid while a
        /// CameraManager instance exists.
        /// </summary>
        public static SavegameCameraData FromCurrentCamera()
        {
            return ManagerBehaviour<CameraManager>.instance.GetSavegameData();
        }

        /// <summary>
        /// Hands this data to the CameraManager instance to apply.
        /// </summary>
        public void ApplyToCurrentCamera()
        {
            ManagerBehaviour<CameraManager>.instance.ApplySavegameData(this);
        }
    }

    /// <summary>
    /// Exception that carries only a message.
    /// </summary>
    public class SavegameException : Exception
    {
        public SavegameException(string message) : base(message)
        { }
    }
}
