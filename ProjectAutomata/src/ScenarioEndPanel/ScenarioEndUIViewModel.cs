/*
 * Presents the outcome of a finished or failed scenario. Once the world is ready, the component
 * hooks Activate to the scenario manager's fail and complete events. Activate opens the
 * ScenarioEnd fullscreen panel and rebuilds objectiveCategories from the manager's objectives. The
 * read-only properties query ScenarioManager or TimeManager on every read, so they show current
 * state rather than a snapshot. The remaining methods back the panel's buttons: leaving to the
 * main menu, closing the panel to keep playing, or opening sharing links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;


namespace ProjectAutomata.ScenarioEndPanel
{
    /// <summary>
    /// Fills the end-of-scenario panel with per-category objective results and offers the sharing
    /// links.
    /// </summary>
    [LocalizedType]
    public class ScenarioEndUIViewModel : MonoBehaviour, IWorldReadyListener
    {
      /// <summary>
      /// Cleared and refilled by Activate. It holds one view per distinct category, in the order
      /// each category first appears among the objectives.
      /// </summary>
      public List<ScenarioCategoryUIView> objectiveCategories = new List<ScenarioCategoryUIView>();
      [NonLocalizedField]
      public ScenarioEndUIViewModel.Localizations localizations;
      [NonLocalizedField]
      public GeneralLocalizations generalLocalizations;
      /// <summary>
      /// Format string for the shared post: ToTwitter passes scenarioName as {0} and gameTime as
      /// {1}.
      /// </summary>
      public string twitterMessage;
      [SerializeField]
      [NonLocalizedField]
      private string twitterUrlFormat;
      [SerializeField]
      [NonLocalizedField]
      private string discordUrl;
      /// <summary>
      /// Deactivated by KeepPlaying after the fullscreen panel is closed.
      /// </summary>
      public GameObject scenarioPanel;

      public bool completedScenario
      {
        get
        {
          return ManagerBehaviour<ScenarioManager>.instance.hasScenarioCompleted;
        }
      }

      public bool failedScenario
      {
        get
        {
          return ManagerBehaviour<ScenarioManager>.instance.hasScenarioFailed;
        }
      }

      public int score
      {
        get
        {
          return ManagerBehaviour<ScenarioManager>.instance.GetFinalScore();
        }
      }

      public string scenarioName
      {
        get
        {
          return ManagerBehaviour<ScenarioManager>.instance.scenario.scenarioParameters.scenarioName;
        }
      }

      public string gameTime
      {
        get
        {
          // Total days elapsed expressed as a period from zero, formatted with localized units.
          GamePeriod gamePeriod = new GamePeriod();
          return gamePeriod.AddDays(ManagerBehaviour<TimeManager>.instance.today.CountDays()).ToString(this.generalLocalizations, ", ");
        }
      }

      public bool cheated
      {
        get
        {
          return ManagerBehaviour<ScenarioManager>.instance.usedCheats;
        }
      }

      public void OnWorldBecameReady(bool isLoadedFromSavegame)
      {
        // Both outcomes route to the same Activate, so a failed and a completed scenario fill the
        // panel the same way; completedScenario and failedScenario tell them apart.
        ManagerBehaviour<ScenarioManager>.instance.OnScenarioFailEvent += new System.Action(this.Activate);
        ManagerBehaviour<ScenarioManager>.instance.OnScenarioCompleteEvent += new System.Action(this.Activate);
      }

      /// <summary>
      /// Categories are rebuilt on every activation; objectives of the same category are grouped
      /// into one view in objective order.
      /// </summary>
      public void Activate()
      {
        ManagerBehaviour<FullscreenPanelManager>.instance.OpenPanel("ScenarioEnd");
        ScenarioManager instance = ManagerBehaviour<ScenarioManager>.instance;
        this.objectiveCategories.Clear();
        for (int objectiveIndex = 0; objectiveIndex < instance.ObjectivesCount; ++objectiveIndex)
        {
          ScenarioCategory objectiveCategory = instance.GetObjectiveCategory(objectiveIndex);
          // Linear search by category: with objective categories A, B, A this yields two views, A
          // holding objectives 0 and 2 and B holding objective 1.
          ScenarioCategoryUIView scenarioCategoryUiView = this.objectiveCategories.FirstOrDefault(c => c.category == objectiveCategory);
          if (scenarioCategoryUiView == null)
          {
            scenarioCategoryUiView = new ScenarioCategoryUIView() { category = objectiveCategory, name = objectiveCategory.categoryName };
            this.objectiveCategories.Add(scenarioCategoryUiView);
          }
          bool isCompleted = instance.IsCompleted(objectiveIndex);
          // Formatted for every objective, but only shown when the objective is completed.
          string completionTime = new GamePeriod(instance.GetCompletionTime(objectiveIndex)).ToString(this.generalLocalizations, ", ");
          // doneIn is a format string whose {0} receives the completion time; uncompleted
          // objectives show notCompleted instead.
          scenarioCategoryUiView.elements.Add(new ScenarioComponentEntryUIView() { completed = isCompleted, constraintProgress = instance.GetConstraintProgress(objectiveIndex), progress = instance.GetProgress(objectiveIndex), status = instance.GetObjectiveStatus(objectiveIndex), constraintStatus = (!isCompleted ? this.localizations.notCompleted : string.Format(this.localizations.doneIn, completionTime)), icon = instance.GetIcon(objectiveIndex), description = instance.GetObjectiveDescription(objectiveIndex) });
        }
      }

      public void ReturnToMainMenu()
      {
        CachedManagerBehaviour<MainMenu>.instance.ReturnToMainMenuImmediately();
      }

      public void KeepPlaying()
      {
        ManagerBehaviour<FullscreenPanelManager>.instance.ClosePanel();
        // Closes the fullscreen panel opened by Activate and hides the scenario panel object.
        this.scenarioPanel.SetActive(false);
      }

      public void ToTwitter()
      {
        string url;
        // The message and format come from content; a bad format string falls back to the raw
        // format instead of throwing.
        try
        {
          // The message is escaped before insertion, so spaces and reserved characters in the
          // scenario name or game time don't break the URL.
          url = string.Format(this.twitterUrlFormat, WWW.EscapeURL(string.Format(this.twitterMessage, this.scenarioName, this.gameTime)));
        }
        catch
        {
          url = this.twitterUrlFormat;
        }
        // An empty result means no link is configured, so nothing opens.
        if (string.IsNullOrEmpty(url))
          return;
        Application.OpenURL(url);
      }

      public void ToDiscord()
      {
        if (string.IsNullOrEmpty(this.discordUrl))
          return;
        Application.OpenURL(this.discordUrl);
      }

      [Serializable]
      [LocalizedType]
      public class Localizations
      {
        /// <summary>
        /// Format string; {0} is the localized completion period.
        /// </summary>
        public string doneIn;
        public string notCompleted;
      }
    }
}
