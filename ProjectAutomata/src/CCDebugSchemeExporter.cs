/*
 * When the component starts, writes an indented JSON sample into exportPath for every registered
 * content creation model and component model. There is one file per target type, and component
 * files are prefixed with "component_". Each sample is a fresh model instance whose null fields
 * were filled by MakePrototypeObject, so the JSON shows the nested shape instead of nulls.
 */
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;

namespace ProjectAutomata
{
    public class CCDebugSchemeExporter : MonoBehaviour
    {
        public string exportPath;
        
        public void Start()
        {
            var models = ContentCreationModelRegistry.GetAllModels();
            foreach(var model in models)
            {
                var instance = Activator.CreateInstance(model.modelType);
                MakePrototypeObject(instance);
                var json = JsonConvert.SerializeObject(instance, Formatting.Indented);
                // The file is named after the full name of the entity type the model targets, not
                // the model class.
                File.WriteAllText(System.IO.Path.Combine(exportPath, model.type.FullName + ".json"), json);
            }
            
            var componentModels = ContentCreationModelRegistry.GetAllComponentModels();
            foreach(var model in componentModels)
            {
                var instance = Activator.CreateInstance(model.modelType);
                MakePrototypeObject(instance);
                var json = JsonConvert.SerializeObject(instance, Formatting.Indented);
                File.WriteAllText(System.IO.Path.Combine(exportPath, "component_" + model.type.FullName + ".json"), json);
            }
        }

        /// <summary>
        /// Walks every instance field, public and private, and fills only those that are null.
        /// Strings become empty, and arrays get one prototyped element. Classes whose namespace is
        /// exactly ProjectAutomata and that are not Unity objects are created and filled
        /// recursively; nested namespaces do not match. Any other null field stays null. A failure
        /// on one field is logged, and the walk continues with the next field.
        /// </summary>
        private void MakePrototypeObject(object obj)
        {
            var objType = obj.GetType();
            var fields = objType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            foreach(var f in fields)
            {
                var fVal = f.GetValue(obj);
                if(fVal == null)
                {
                    try
                    {
                        if(f.FieldType == typeof(string))
                        {
                            f.SetValue(obj, "");
                        }
                        else if(f.FieldType.IsArray)
                        {
                            // Creates a one-element array. The element is an empty string for
                            // string arrays; otherwise it is a new instance prototyped by the same
                            // recursion.
                            var arrObj = Activator.CreateInstance(f.FieldType, 1);
                            f.SetValue(obj, arrObj);
                            
                            var arrType = f.FieldType.GetElementType();
                            object addElement = null;
                            
                            if(arrType == typeof(string))
                            {
                                addElement = "";
                            }
                            else
                            {
                                addElement = Activator.CreateInstance(arrType);
                                MakePrototypeObject(addElement);
                            }
                            (arrObj as Array).SetValue(addElement, 0);
                        }
                        else if(string.Equals(f.FieldType.Namespace, "ProjectAutomata") && !typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType))
                        {
                            var sub = Activator.CreateInstance(f.FieldType);
                            MakePrototypeObject(sub);
                            f.SetValue(obj, sub);
                        }
                    }
                    catch(Exception e)
                    {
                        Debug.LogError("Could not prototype object field " + f);
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
