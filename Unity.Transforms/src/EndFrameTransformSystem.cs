using Unity.Entities;

namespace Unity.Transforms
{
    /// <summary>
    /// Runs in edit mode as well as play mode, updating before EndFrameBarrier.
    /// </summary>
    [UnityEngine.ExecuteAlways]
    [UpdateBefore(typeof(EndFrameBarrier))]
    public class EndFrameTransformSystem : TransformSystem
    {
        public EndFrameTransformSystem()
        {}
    }
}
