using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    /// <summary>
    /// A model that is loaded from a component.
    /// </summary>
    public interface IContentCreationComponentModel
    {
        /// <summary>
        /// Load the information from a component target into this model
        /// </summary>
        /// <param name="component"></param>
        void LoadData(Object component);
    }
}
