/*
 * A product icon with a progress fill that can be swapped for a disabled fill, recoloured when
 * production stalls, and faded in when its graphic changes while it is visible.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
	public class ProductIcon : OverlayIcon
	{
		[SerializeField]
		private Color _producingColor;

		[SerializeField]
		private Color _stalledColor;

		[SerializeField]
		private Image _progressFill;

		[SerializeField]
		private Image _disabledFill;

		private bool isProducing = true;

		public bool IsWorking
		{
			get
			{
				return _progressFill.gameObject.activeSelf;
			}
			set
			{
				if (value != _progressFill.gameObject.activeSelf)
				{
					_progressFill.gameObject.SetActive(value);
					_disabledFill.gameObject.SetActive(!value);
				}
			}
		}

		public bool ProductionStalled
		{
			get
			{
				// The stall state is read back from the fill colour, so it reads as stalled
				// whenever both colours are set equal.
				return _progressFill.color == _stalledColor;
			}
			set
			{
				_progressFill.color = ((!value) ? _producingColor : _stalledColor);
				if (value)
				{
					_progressFill.fillAmount = 1f;
				}
			}
		}

		public float Progress
		{
			get
			{
				return _progressFill.fillAmount;
			}
			set
			{
				if (!ProductionStalled)
				{
					// Ignored while stalled; otherwise the value is clamped, so 1.4 becomes 1.
					_progressFill.fillAmount = Mathf.Clamp01(value);
				}
			}
		}

		public void SetProductIcon(SVGImporter.SVGAsset icon)
		{
			_icon.vectorGraphics = icon;
			if (isVisible)
			{
				StartFadeIn();
			}
		}
	}
}
