/*
 * At start, begins a fade in or fade out on the vehicle. If told to wait, the task keeps running
 * until the fade stops animating.
 */
namespace ProjectAutomata
{
	public class AnimateTask : Task
	{
		private VehicleFadingVisualization _vehicleFading;
		private bool _fadingIn;
		private bool _waitTillFinished;

		public void Setup(VehicleFadingVisualization vehicleFading, bool fadingIn, bool waitTilFinished)
		{
			_waitTillFinished = waitTilFinished;
			_fadingIn = fadingIn;
			_vehicleFading = vehicleFading;
		}

		protected override void StartTask()
		{
			if(_fadingIn)
			{
				_vehicleFading.StartFadeIn();
			}
			else
			{
				_vehicleFading.StartFadeOut(false);
			}
		}

		protected override bool UpdateTask()
		{
			// Without waiting, the task ends in the same update that started the fade.
			if(!_waitTillFinished) {return false;}

			return _vehicleFading?.isAnimating ?? false;
		}

	}
}
