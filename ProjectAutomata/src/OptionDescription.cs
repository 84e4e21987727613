/*
 * Shows a headline and description for the option being described. When given null, it falls back
 * to the first registered default model. Adding or removing a default re-shows the current model,
 * so the fallback updates at once. currentModel is kept null while a default is shown, so a later
 * change to the defaults still takes effect.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
	public abstract class OptionDescription : MonoBehaviour
	{
		private List<OptionDescriptionModel> defaults = new List<OptionDescriptionModel>();

		[Header("UI View")]
		public TMP_Text headline;

		public TMP_Text description;

		private OptionDescriptionModel currentModel;

		public void AddDescriptionDefault(OptionDescriptionModel model)
		{
			defaults.Add(model);
			ShowDescription(currentModel);
		}

		public void RemoveDescriptionDefault(OptionDescriptionModel model)
		{
			defaults.Remove(model);
			ShowDescription(currentModel);
		}

		public virtual void ShowDescription(OptionDescriptionModel model)
		{
			currentModel = model;
			if (model == null && defaults.FirstOrDefault() != null)
			{
				ShowDescription(defaults.FirstOrDefault());
				currentModel = null;
			}
			else if (model == null)
			{
				SetDescriptionVisibility(visible: false);
			}
			else
			{
				SetDescriptionVisibility(visible: true);
				headline.text = model.headline;
				description.text = model.description;
			}
		}

		public virtual void SetDescriptionVisibility(bool visible)
		{
			headline.gameObject.SetActive(visible);
			description.gameObject.SetActive(visible);
		}
	}
}
