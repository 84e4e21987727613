/*
 * Description panel for difficulty options that adds a warning object, shown only for a
 * DifficultyOptionDescriptionModel whose scoreWarning is set.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class DifficultyOptionDescription : OptionDescription
    {
        public GameObject warning;

        public override void ShowDescription(OptionDescriptionModel model)
        {
            base.ShowDescription(model);

            // A null model leaves the warning as it was.
            if (model == null)
                return;

            var difficultyModel = model as DifficultyOptionDescriptionModel;
            if (warning)
            {
                warning.SetActive(difficultyModel != null && difficultyModel.scoreWarning);
            }
        }

        /// <summary>
        /// Showing the panel turns the warning on regardless of the flag; a later ShowDescription
        /// narrows it to the model's setting.
        /// </summary>
        public override void SetDescriptionVisibility(bool visible)
        {
            base.SetDescriptionVisibility(visible);
            if (warning)
            {
                warning.SetActive(visible);
            }
        }
    }
}
