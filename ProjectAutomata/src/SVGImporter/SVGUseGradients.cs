namespace SVGImporter
{
	/// <summary>
	/// Tells the import process if the SVG file uses gradient colors over the textures or it should not import them to speed up the loading
	/// </summary>
	public enum SVGUseGradients
	{
		/// <summary>
		/// This import setting will always try to import the gradients, even if it contains none
		/// </summary>
		Always,
		/// <summary>
		/// This import settings will import the gradients if they are in the SVG file, it will skip importing them if there are none
		/// </summary>
		Auto,
		/// <summary>
		/// This setting will not import the gradients
		/// </summary>
		Never
	}
}
