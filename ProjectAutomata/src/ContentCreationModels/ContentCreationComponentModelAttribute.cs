using System;

namespace ProjectAutomata.ContentCreationModels
{
	/// <summary>
	/// Attribute for ContentCreationComponentModels that tells us which Component they're used for
	/// </summary>
	public class ContentCreationComponentModelAttribute : System.Attribute
	{
		/// <summary>
		/// The component type this model populates; each model class names one type here.
		/// </summary>
		public Type componentType;
	}
}
