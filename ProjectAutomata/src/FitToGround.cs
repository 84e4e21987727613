/*
 * Declares an attribute that stores an enum type, and a component that on Start sets its own y to
 * the World.Height value for the tile beneath it, passing offset and canBeUnderwater through.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class EnumFlagsAttribute : PropertyAttribute
	{
		public System.Type enumType;

		public EnumFlagsAttribute(System.Type enumType)
		{
			this.enumType = enumType;
		}
	}

	public class FitToGround : MonoBehaviour
	{
		public float offset = 0;
		public bool canBeUnderwater;

		public void Start()
		{
			Vector3 position = transform.position;
			position.y = World.Height.GetTileHeightFloat(Tile.GetIndex(transform.position), offset, canBeUnderwater);
			transform.position = position;
		}
	}
}
