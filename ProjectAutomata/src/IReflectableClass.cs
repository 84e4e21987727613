
namespace ProjectAutomata
{
    /// <summary>
    /// Interface that has to be implemented by all classes that will be automatically added to the inspector.
    /// </summary>
    public interface IReflectableClass
    {
        /// <summary>
        /// Draws this object's controls inside the inspector.
        /// </summary>
        void OnInspectorGUI();
    }
}
