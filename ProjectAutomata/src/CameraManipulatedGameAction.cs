using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// The player moved, rotated or zoomed the camera. Tutorial objectives and the campaign
	/// statistics read which manipulation it was and whether the keyboard did it.
	/// </summary>
	public class CameraManipulatedGameAction
	{
		public CameraManipulationType manipulation { get; }

		/// <summary>
		/// The movement for moves; zero for the other manipulations.
		/// </summary>
		public Vector3 delta { get; }

		/// <summary>
		/// The direction of a zoom or rotation step, -1 or 1; zero for moves.
		/// </summary>
		public float amount { get; }

		public bool keyboard { get; }

		public CameraManipulatedGameAction(CameraManipulationType manipulation, Vector3 delta, bool keyboard)
		{
			this.manipulation = manipulation;
			this.delta = delta;
			this.keyboard = keyboard;
		}

		public CameraManipulatedGameAction(CameraManipulationType manipulation, float amount)
		{
			this.manipulation = manipulation;
			this.amount = amount;
		}
	}
}
