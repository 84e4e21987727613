/*
 * Per-frame snapshot of one input button, with press and release edges, held state and raw and
 * smoothed axis values.
 */
namespace ProjectAutomata
{
	public struct ButtonState
	{
		public bool downThisFrame;

		public bool upThisFrame;

		public bool isDown;

		public float axis;

		public float axisRaw;

		public float buttonAxis;

		public float buttonAxisRaw;
	}
}
