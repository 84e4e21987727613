/*
 * Shows a queued-vehicle count once it reaches visibleIfAmountQueued and turns critical at
 * criticalVehicleAmount. Changing Enabled raises the visibility event, so the container redoes its
 * layout.
 */
using TMPro;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ProjectAutomata
{
	public class VehicleQueueIcon : OverlayIcon
	{
		public int visibleIfAmountQueued = 3;

		public int criticalVehicleAmount = 6;

		public Graphic graphic;

		[FormerlySerializedAs("filledColor")]
		public Color nonEmptyColor;

		[FormerlySerializedAs("fullColor")]
		public Color criticalColor;

		public TMP_Text amountText;

		public void SetVehicleCount(int vehicleCount)
		{
			Enabled = vehicleCount >= visibleIfAmountQueued;
			if (Enabled)
			{
				graphic.color = ((vehicleCount >= criticalVehicleAmount) ? criticalColor : nonEmptyColor);
				// Counts above 99 show as 99. Below the threshold, the colour and text keep their
				// last values.
				amountText.text = Mathf.Clamp(vehicleCount, 0, 99).ToString();
			}
		}
	}
}
