/*
 * Indexes content creation model classes by reflection. Each model is keyed by the entity type
 * named in its attribute, and each component model by the component type named in its own
 * attribute. The static constructor scans this assembly once, and ScanAssembly can add more.
 * Lookups return null for unregistered types. The GetAll methods copy the maps into lists of
 * type/model pairs, which the scheme exporter enumerates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ProjectAutomata.ContentCreationModels;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Names the entity type a model builds. With registerLookup false, the model stays out of the
    /// lookup map, but GetEntityTypeForModel can still read entityType.
    /// </summary>
    public class ContentCreationModelAttribute : Attribute
    {
        public Type entityType;
        public bool registerLookup = true;
    }
    
    public static class ContentCreationModelRegistry
    {
        /// <summary>
        /// Pairs a target type, either an entity or a component, with the model class that
        /// describes it.
        /// </summary>
        public struct CCMInfo
        {
            public Type type;
            public Type modelType;
        }
        
        /// <summary>
        /// Target type to model class, with one model per target. A second model for the same
        /// target makes Add throw during the scan.
        /// </summary>
        private static Dictionary<Type, Type> contentCreationModels = new Dictionary<Type, Type>();
        private static Dictionary<Type, Type> contentCreationComponentModels = new Dictionary<Type, Type>();
        private static HashSet<Assembly> scannedAssemblies = new HashSet<Assembly>();

        static ContentCreationModelRegistry()
        {
            contentCreationModels.Clear();
            contentCreationComponentModels.Clear();

            ScanAssembly(typeof(ContentCreationModelRegistry).Assembly);
        }

        public static void ScanAssembly(Assembly asm)
        {
            foreach(var type in asm.GetTypes())
            {
                // The two checks are independent, so a type implementing both interfaces can land
                // in both maps.
                if(typeof(IContentCreationModel).IsAssignableFrom(type))
                {
                    if(ReflectionHelper.GetAttribute(type, typeof(ContentCreationModelAttribute)) is ContentCreationModelAttribute attr)
                    {
                        var target = attr.entityType;
                        // A model with a null entityType or with registerLookup false is skipped
                        // without any message.
                        if(target != null && attr.registerLookup)
                        {
                            contentCreationModels.Add(target, type);
                        }
                    }
                }
                
                if(typeof(IContentCreationComponentModel).IsAssignableFrom(type))
                {
                    if(ReflectionHelper.GetAttribute(type, typeof(ContentCreationComponentModelAttribute)) is ContentCreationComponentModelAttribute attr)
                    {
                        var target = attr.componentType;
                        if(target != null)
                        {
                            contentCreationComponentModels.Add(target, type);
                        }
                    }
                }
            }
        }

        public static List<CCMInfo> GetAllModels()
        {
            // Builds a new list on every call. Its order follows dictionary enumeration.
            return contentCreationModels.Select(kvp => new CCMInfo { modelType = kvp.Value, type = kvp.Key }).ToList();
        }

        public static List<CCMInfo> GetAllComponentModels()
        {
            return contentCreationComponentModels.Select(kvp => new CCMInfo { modelType = kvp.Value, type = kvp.Key }).ToList();
        }

        public static Type GetComponentModelTypeFor<T>() where T : UnityEngine.Object
        {
            return GetComponentModelTypeFor(typeof(T));
        }
        
        public static Type GetComponentModelTypeFor(Type type)
        {
            Type result = null;
            if(contentCreationComponentModels.TryGetValue(type, out result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Reads the attribute straight from the given type, not from the maps, so it also works
        /// for models registered with registerLookup false.
        /// </summary>
        public static Type GetEntityTypeForModel(Type type)
        {
            var attr = ReflectionHelper.GetAttribute(type, typeof(ContentCreationModelAttribute));
            if(!(attr is ContentCreationModelAttribute ccmAttr))
            {
                Debug.LogError("Tried getting entity type for invalid content creation model type " + type);
                return null; 
            }
            return ccmAttr.entityType;
        }

        public static Type GetModelTypeFor<T>() where T : UnityEngine.Object
        {
            return GetModelTypeFor(typeof(T));
        }
        
        public static Type GetModelTypeFor(Type type)
        {
            Type result = null;
            if(contentCreationModels.TryGetValue(type, out result))
            {
                return result;
            }
            return null;
        }
    }
}
