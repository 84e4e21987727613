/*
 * Tilts and stretches an object so it lies on its tile's slope by comparing the tile's height with
 * its +x neighbour (index + 1) and its +y neighbour (index + World.Size), then nudges it along its
 * new up axis by offset.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class FitToSlope : MonoBehaviour
	{
		public float offset = 0.01f;
		
		
		/// <summary>
		/// The layer argument is ignored, so both entry points run the same refit.
		/// </summary>
		public void OnNetworkVisualizationInit(ConnectivityNetworkLayer layer)
		{
			OnNetworkVisualizationInit();
		}

		[ContextMenu("Refit")]
		public void OnNetworkVisualizationInit()
		{
			int tileIndex = Tile.GetIndex(transform.position);
			int tileX = 0;
			int tileY = 0;
			float height = 0;
			float up = 0;
			float abutting = 0;
			
			Tile.GetCoordinates(tileIndex, out tileX, out tileY);
			
			height = World.Height.GetHeightFloatTile(tileIndex);
			// On the last column or row the neighbour counts as level with this tile, so no read
			// goes past the grid edge.
			up = tileX == World.Size - 1 ? height : World.Height.GetHeightFloatTile(tileIndex + 1);
			abutting = tileY == World.Size - 1 ? height : World.Height.GetHeightFloatTile(tileIndex + World.Size);
			if (tileY != World.Size - 1 && tileX != World.Size - 1)
			{
				World.Height.GetHeightFloatTile(tileIndex + World.Size + 1);
			}

			Vector3 rot = transform.rotation.eulerAngles;
			Vector3 pos = transform.localPosition;
			Vector3 scale = transform.lossyScale;
			
			// Only a slope along exactly one axis adds a tilt. Example: height 1 and abutting 0
			// give rot.x = atan(1) = 45 degrees and scale.z times sqrt(2), about 1.414, which is
			// the length of the slanted side.
			if (height == up && height != abutting)
			{
				rot.x = Mathf.Atan((height - abutting)) * Mathf.Rad2Deg;
				pos.y += 0.5f * World.Height.levelHeight;
				scale.z *= Mathf.Sqrt(1.0f + Mathf.Pow(height - abutting, 2));
			}
			if (height == abutting && height != up)
			{
				rot.z = Mathf.Atan((up - height)) * Mathf.Rad2Deg;
				pos.y += 0.5f * World.Height.levelHeight;
				scale.x *= Mathf.Sqrt(1.0f + Mathf.Pow(up - height, 2));
			}
			
			transform.rotation = Quaternion.Euler(rot);
			transform.localPosition = pos;
			transform.localScale = scale;
			
			// Runs after the rotation is set, so the offset follows the tilted up axis.
			transform.position = transform.position + transform.up * offset;
		}
	}
}
