namespace SVGImporter
{
    /// <summary>
    /// Sets the compression on the custom vertex streams if the Custom Canvas Mesh used to render the UI SVG has the proper values filled in
    /// Use it together with AddCustomMeshStreams.shader
    /// </summary>
    public enum SVGMeshCompression
    {
        /// <summary>
        /// Off disables compression.
        /// </summary>
        Off,
        Low,
        Medium,
        High
    }
}
