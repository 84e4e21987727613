/*
 * Camera control: look at a tile, a world position or a building, follow a GameObject, or shake by
 * a 2D intensity. Every LookAt overload defaults to an immediate move at speed 1, and
 * followingObject exposes the target currently being followed.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public interface ICameraMovement
	{
		GameObject followingObject { get; }

		void LookAt(int tile, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1f);

		void LookAt(Vector3 position, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1f);

		void LookAt(Building building, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1f);

		void Follow(GameObject target);

		void Shake(Vector2 intensity);
	}
}
