/*
 * Base for models that each produce one ScriptableObject. Construct creates the instance, names
 * it, runs the OnConstructed hook and adds it to the context's loaded objects. Subclass LoadData
 * methods write into obj, which only Construct assigns.
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    public abstract class CCSingleSOModel<T> : IContentCreationModel where T : UnityEngine.ScriptableObject
    {
        public string name;
        protected T obj;

        public abstract void LoadData();

        public void Construct(ContentCreationContext context)
        {
            obj = ScriptableObject.CreateInstance<T>();
            obj.name = GetScriptableObjectName();
            OnConstructed(context);
            context.loadedObjects.Add(obj);
        }

        protected virtual void OnConstructed(ContentCreationContext context)
        {

        }

        protected virtual string GetScriptableObjectName()
        {
            return name;
        }

        public void LoadComponents(JArray components)
        {
            // A single scriptable object has no component list, so this method always throws.
            throw new NotSupportedException();
        }

        public virtual void Validate()
        {
            
        }
    }
}
