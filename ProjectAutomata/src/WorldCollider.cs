namespace ProjectAutomata {
    /// <summary>
    /// The part of World reached as World.Collider. The terrain colliders themselves are the
    /// region meshes that WorldVisuals hands to each bucket's MeshCollider.
    /// </summary>
    public class WorldCollider : WorldComponent {
    }
}
