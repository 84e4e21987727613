/*
 * Localizes tutorials step by step: each step description and each visible objective description
 * gets a key built from the tutorial name and indices. Localize and Export walk steps and
 * objectives in the same order with the same counting, so translated keys and exported keys line
 * up. InitializeTable registers only one entry per tutorial.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
public class TutorialLocalizer : Localizer
{
    public override bool CanLocalize(System.Object obj)
    {
        return obj is Tutorial;
    }

    public override void Localize(System.Object target, string key)
    {
        // The key argument is ignored; keys come from GetStepKey and GetObjectiveKey.
        Tutorial tutorial = (Tutorial) target;
        for (int i = 0; i < tutorial.steps.Length; i++)
        {
            TutorialStep step = tutorial.steps[i];
            step.description = I18n.Get(GetStepKey(tutorial, i), step.description);

            // Only visible objectives are counted. For objectives visible, hidden, visible the
            // keys are objective0 and objective1, so changing an objective's visibility shifts the
            // keys after it.
            int objectiveIndex = 0;
            foreach (TutorialObjective objective in step.objectives)
            {
                if (!objective.visibleInTutorialUI)
                    continue;

                objective.description = I18n.Get(GetObjectiveKey(tutorial, i, objectiveIndex++), objective.description);
            }
        }
    }

    public override void InitializeTable(System.Object target, ICollection<LocalizationTableEntry> table)
    {
        Tutorial tutorial = (Tutorial) target;
        table.Add(new LocalizationTableEntry(tutorial.tutorialName, tutorial, null));
    }

    public override void Export(System.Object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
    {
        Tutorial tutorial = (Tutorial) target;
        for (int i = 0; i < tutorial.steps.Length; i++)
        {
            TutorialStep step = tutorial.steps[i];
            exported.Add(new LanguageData.LanguageKey(GetStepKey(tutorial, i), LocalizationUtility.CleanUpText(step.description)));

            int objectiveIndex = 0;
            foreach (TutorialObjective objective in step.objectives)
            {
                if (!objective.visibleInTutorialUI)
                    continue;

                string key = GetObjectiveKey(tutorial, i, objectiveIndex++);
                exported.Add(new LanguageData.LanguageKey(key, LocalizationUtility.CleanUpText(objective.description)));
            }
        }
    }

    private string GetStepKey(Tutorial tutorial, int stepIndex)
    {
        string keyPrefixForTutorial = GetKeyPrefixForTutorial(tutorial);
        return $"{keyPrefixForTutorial}.step{stepIndex}.description";
    }

    private string GetObjectiveKey(Tutorial tutorial, int stepIndex, int objectiveIndex)
    {
        string keyPrefixForTutorial = GetKeyPrefixForTutorial(tutorial);
        return $"{keyPrefixForTutorial}.step{stepIndex}.objective{objectiveIndex}.description";
    }

    private string GetKeyPrefixForTutorial(Tutorial tutorial)
    {
        // Strips spaces and lowercases. The name Basic Logistics gives basiclogistics, so step 2
        // becomes basiclogistics.step2.description, and names that differ only in spaces or case
        // share keys.
        return tutorial.tutorialName.Replace(" ", string.Empty).ToLower();
    }
}
}
