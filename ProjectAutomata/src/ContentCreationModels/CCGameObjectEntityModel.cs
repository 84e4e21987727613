/*
 * Builds a GameObject-based content entity from deserialized JSON fields. Construct creates an
 * empty object under the mod loader's prefab folder, attaches a T, and records it in the context's
 * loaded objects. Subclasses then copy their fields onto that T in LoadData. LoadComponents and
 * ParseGameObject add further components to the root or to a new child, each described by a JSON
 * entry with a type name and an object payload. Construct must run first, because the other
 * members work on go.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    public abstract class CCGameObjectEntityModel<T> : IContentCreationModel where T : MonoBehaviour
    {
        /// <summary>
        /// Becomes the GameObject's name in Construct.
        /// </summary>
        public string name;

        protected GameObject go;
        protected T          obj;

        public abstract void LoadData();

        public virtual void Construct(ContentCreationContext context)
        {
            this.go = new GameObject();
            this.go.name = this.name;
            // Assigning transform.parent keeps the world pose, so the three local values are reset
            // afterwards to place the object exactly at the folder's origin.
            this.go.transform.parent = CachedManagerBehaviour<ModLoader>.instance.prefabsFolder.transform;

            this.go.transform.localPosition = Vector3.zero;
            this.go.transform.localRotation = Quaternion.identity;
            this.go.transform.localScale = Vector3.one;

            this.obj = this.go.AddComponent<T>();
            context.loadedObjects.Add(this.obj);
        }

        public void LoadComponents(JArray components)
        {
            this._LoadComponents(this.go, components);
        }

        protected void _LoadComponents(GameObject go, JArray components)
        {
            foreach (var token in components)
            {
                var typeString = (string) token["type"];

                // Type.GetType needs an assembly-qualified name unless the type lives in the
                // calling assembly or mscorlib.
                var componentType = Type.GetType(typeString);

                if (componentType == null)
                {
                    throw new InvalidOperationException($"Component type {typeString} could not be found!");
                }

                var componentModelType = ContentCreationModelRegistry.GetComponentModelTypeFor(componentType);

                if (componentModelType == null)
                {
                    throw new InvalidOperationException($"Content creation model for component type {componentType} could not be found!");
                }

                // Each entry needs an "object" field whose model type implements
                // IContentCreationComponentModel. The component is added before the model's
                // LoadData so that the model writes straight into it. Components added for earlier
                // entries stay on the object if a later entry throws.
                var           default_obj      = token["object"].ToObject(componentModelType);
                var           default_modelObj = (IContentCreationComponentModel) default_obj;
                var           default_comp     = go.AddComponent(componentType);
                default_modelObj.LoadData(default_comp);
            }
        }

        protected GameObject ParseGameObject(JArray components, string name, bool makeParentAndSetLocalPosRotToIdentity = true)
        {
            var subGo = new GameObject();
            subGo.name = name;

            // When false, the child is left unparented at the scene root.
            if (makeParentAndSetLocalPosRotToIdentity)
            {
                subGo.transform.parent = this.go.transform;
                subGo.transform.localRotation = Quaternion.identity;
                subGo.transform.localPosition = Vector3.zero;
            }

            this._LoadComponents(subGo, components);

            return subGo;
        }

        /// <summary>
        /// Does nothing here; subclasses may override it.
        /// </summary>
        public virtual void Validate()
        {
            
        }
    }
}
