/*
 * Copies an input button's settings onto an InputButton object. Only the category name is
 * resolved, to a ButtonCategory asset; every other field is copied as read.
 */
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(InputButton))]
    public class CCInputButtonModel : CCSingleSOModel<InputButton>
    {
        public string                    category;
        public string                    unityButtonKey;
        public Key[] keys;
        /// <summary>
        /// A JSON button without sensitivity gets 1000, and one without debugButton stays a normal
        /// button.
        /// </summary>
        public float                     sensitivity = 1000;
        public string                    displayName;
        public string                    description;
        public int uiOrder;
        public bool debugButton = false;

        public override void LoadData()
        {
            this.obj.category       = ContentCreationUtil.ResolveGameDataAsset<ButtonCategory>(this.category);
            this.obj.unityButtonKey = this.unityButtonKey;
            // The keys array is shared with the model, not duplicated.
            this.obj.keys           = this.keys;
            this.obj.sensitivity    = this.sensitivity;
            this.obj.displayName    = this.displayName;
            this.obj.description    = this.description;
            this.obj.uiOrder        = this.uiOrder;
            this.obj.debugButton    = this.debugButton;
        }
    }
}
