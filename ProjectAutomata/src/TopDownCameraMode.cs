/*
 * Locked camera mode that behaves the same but marks its saved camera data with the TOPDOWN mode
 * instead of LOCKED.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class TopDownCameraMode : LockedCameraMode
	{
		public override SavegameCameraData GetSavegameData(Camera targetCamera)
		{
			SavegameCameraData savegameData = base.GetSavegameData(targetCamera);
			savegameData.mode = CameraModeType.TOPDOWN;
			return savegameData;
		}
	}
}
