/*
 * Overlay icon showing efficiency as a percentage, so 0.853 displays as 85%.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
	public class EfficiencyIcon : OverlayIcon
	{
		public float efficiency
		{
			set
			{
				this.textField.text = value.ToString("##0%");
			}
		}

		public TMP_Text textField;
	}
}
