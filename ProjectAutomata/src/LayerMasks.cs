namespace ProjectAutomata {
    /// <summary>
    /// Rendering layers drawn to by code; Preview is the layer of terraforming preview meshes.
    /// </summary>
    public enum LayerMasks {
        Preview = 8
    }
}
