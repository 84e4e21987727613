/*
 * An overlay icon for incoming or outgoing transport. Its background colour and arrow follow the
 * direction, and its arrows bob up and down while it is visible.
 */
using UI.DataBindings;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
	public class TransportIcon : OverlayIcon
	{
		public Color incomingColor;

		public Color outgoingColor;

		public SVGImporter.SVGImage incomingArrow;

		public SVGImporter.SVGImage outgoingArrow;

		public float wobbleSpeed;

		public float wobbleAmount;

		private Vector3 _incomingInitialPos;

		private Vector3 _outgoingInitialPos;

		private float offset;

		private bool _incoming;

		public override int priority
		{
			get
			{
				// Layout sorts by priority in ascending order, so outgoing icons (0) are placed
				// before incoming ones (1).
				if (!_incoming)
				{
					return 0;
				}
				return 1;
			}
		}

		public bool Incoming => _incoming;

		private void Start()
		{
			// A random phase in [0,1], so the arrows of different icons don't bob in step.
			offset = Random.value;
		}

		public void SetSlotInfo(SVGImporter.SVGAsset icon, bool incoming, bool showArrows)
		{
			_incoming = incoming;
			_icon.vectorGraphics = icon;
			_iconBackground.color = (_incoming ? incomingColor : outgoingColor);
			// At most one arrow is shown, and only when showArrows is set.
			incomingArrow.gameObject.SetActive(showArrows && _incoming);
			outgoingArrow.gameObject.SetActive(showArrows && !_incoming);
			if (isVisible)
			{
				StartFadeIn();
			}
		}

		protected override void Update()
		{
			base.Update();
			if (isVisible)
			{
				incomingArrow.rectTransform.anchoredPosition = Vector3.up * Mathf.Sin(offset + Time.unscaledTime * wobbleSpeed) * wobbleAmount;
				outgoingArrow.rectTransform.anchoredPosition = Vector3.up * Mathf.Sin(offset + Time.unscaledTime * wobbleSpeed) * wobbleAmount;
			}
		}
	}
}
