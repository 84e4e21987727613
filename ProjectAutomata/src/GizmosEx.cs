/*
 * Gizmo and debug drawing helpers: arrows made from a shaft ray plus two short head rays at its
 * tip, and a thick line drawn as several parallel gizmo lines.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata
{
	public static class GizmosEx
	{
		public static void Arrow(Vector3 position, Vector3 direction, float arrowHeadLength = 0.25f, float arrowHeadAngle = 20.0f)
		{
			Gizmos.DrawRay(position, direction);

			Quaternion q = Quaternion.LookRotation(direction);
			// LookRotation aligns forward with direction; a further yaw of 180 plus or minus
			// arrowHeadAngle points each head stroke back along the shaft, splayed to either side
			// by arrowHeadAngle degrees.
			Vector3 right = q * Quaternion.Euler(0.0f, 180.0f + arrowHeadAngle, 0.0f) * Vector3.forward;
			Vector3 left = q * Quaternion.Euler(0.0f, 180.0f - arrowHeadAngle, 0.0f) * Vector3.forward;

			Gizmos.DrawRay(position + direction, right * arrowHeadLength);
			Gizmos.DrawRay(position + direction, left * arrowHeadLength);
		}

		/// <summary>
		/// Saves Gizmos.color and restores it afterwards, so the tint does not carry over to later
		/// gizmo calls.
		/// </summary>
		public static void Arrow(Vector3 position, Vector3 direction, Color color, float arrowHeadLength = 0.25f, float arrowHeadAngle = 20.0f)
		{
			Color gizmosColor = Gizmos.color;
			Gizmos.color = color;

			Arrow(position, direction, arrowHeadLength, arrowHeadAngle);

			Gizmos.color = gizmosColor;
		}

		/// <summary>
		/// Same shape as Arrow, but drawn through Debug.DrawRay, so it can be issued outside gizmo
		/// callbacks and stays visible for duration seconds.
		/// </summary>
		public static void DebugArrow(Vector3 position, Vector3 direction, Color color, float duration, float arrowHeadLength = 0.25f, float arrowHeadAngle = 20.0f)
		{
			Debug.DrawRay(position, direction, color, duration);

			Quaternion q = Quaternion.LookRotation(direction);
			Vector3 right = q * Quaternion.Euler(0.0f, 180.0f + arrowHeadAngle, 0.0f) * Vector3.forward;
			Vector3 left = q * Quaternion.Euler(0.0f, 180.0f - arrowHeadAngle, 0.0f) * Vector3.forward;

			Debug.DrawRay(position + direction, right * arrowHeadLength, color, duration);
			Debug.DrawRay(position + direction, left * arrowHeadLength, color, duration);
		}

		public static void DrawLine(Vector3 fromPoint, Vector3 toPoint, float width)
		{
			// Widths up to 1 round to a single plain line; a zero or negative width gives no rays
			// and draws nothing.
			int rays = Mathf.CeilToInt(width);
			if (rays == 1)
			{
				Gizmos.DrawLine(fromPoint, toPoint);
				return;
			}
			
			Camera camera = Camera.current;
            
            // Without a current camera no sideways direction can be found, so nothing is drawn.
            if(!camera)
            {
            	return;
            }

			Vector3 directionLine = (toPoint - fromPoint).normalized;
            Vector3 directionCamera = (camera.transform.position - fromPoint).normalized;
            
            // This direction is perpendicular to both the line and the view direction, so the
            // copies spread sideways on screen.
            Vector3 directionPerpendicular = Vector3.Cross(directionLine, directionCamera);
            
            for(int i = 0; i < rays; i++)
            {
	            // Offsets are spaced evenly from -width/2 to +width/2; a width of 2.5 gives 3 rays
	            // at -1.25, 0 and 1.25.
	            Vector3 rayOffset = directionPerpendicular * width * (i / ((float)(rays - 1)) - 0.5f);
	            Gizmos.DrawLine(fromPoint + rayOffset, toPoint + rayOffset);
            }
		}
	}
}
