using System.Collections.Generic;
using UnityEngine;

namespace RuntimeInspectorNamespace
{
    /// <summary>
    /// One root in the hierarchy view.
    /// </summary>
    public interface IHierarchyRootContent
    {
        /// <summary> Returns whether or not the root is a valid hierarchy </summary>
        bool IsValid { get; }

        /// <summary> Gives the root objects count </summary>
        int ChildCount { get; }

        /// <summary> Return a title for this root </summary>
        string Name { get; }

        /// <summary> Returns all game objects that can become a child root, if any </summary>
        List<GameObject> Children { get; set; }

        /// <summary> Refresh this root content </summary>
        void Refresh();
    }
}
