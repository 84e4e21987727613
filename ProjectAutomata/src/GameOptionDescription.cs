/*
 * Shows an option's headline and description with two extra warnings. The performance warning
 * follows the model's flag each time a description is shown. The scale warning is rechecked every
 * frame and appears only while the scroll bar object is active and the model sets its flag.
 */
using TMPro;
using UnityEngine;

namespace ProjectAutomata
{
	public class GameOptionDescription : OptionDescription
	{
		public GameObject performanceWarning;

		public GameObject scaleWarning;

		public GameObject scrollBar;

		private GameOptionDescriptionModel _model;

		public override void ShowDescription(OptionDescriptionModel model)
		{
			base.ShowDescription(model);
			if (model != null)
			{
				_model = (GameOptionDescriptionModel)model;
				// This must come after the base call, because the base calls the overridden
				// SetDescriptionVisibility, which turns the warning on.
				performanceWarning.SetActive(_model.performanceWarning);
			}
		}

		private void Update()
		{
			if (scaleWarning && _model != null)
			{
				scaleWarning.SetActive(scrollBar.activeSelf && _model.scaleWarning);
			}
		}

		public override void SetDescriptionVisibility(bool visible)
		{
			base.SetDescriptionVisibility(visible);
			performanceWarning.SetActive(visible);
		}
	}
}
