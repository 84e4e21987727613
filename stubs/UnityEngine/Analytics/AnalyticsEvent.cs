// Stand-in for the engine's analytics service (UnityEngine.Analytics): the service isn't rebuilt;
// events are dropped and reported as not sent.
using System.Collections.Generic;

namespace UnityEngine.Analytics {
  public enum AnalyticsResult {
    Ok,
    NotInitialized,
    AnalyticsDisabled
  }

  public static class AnalyticsEvent {
    public static AnalyticsResult Custom(string eventName, IDictionary<string, object> eventData = null) => AnalyticsResult.AnalyticsDisabled;

    public static AnalyticsResult GameStart(IDictionary<string, object> eventData = null) => AnalyticsResult.AnalyticsDisabled;

    public static AnalyticsResult TutorialStart(string tutorialId = null, IDictionary<string, object> eventData = null) => AnalyticsResult.AnalyticsDisabled;

    public static AnalyticsResult TutorialStep(int stepIndex, string tutorialId = null, IDictionary<string, object> eventData = null) => AnalyticsResult.AnalyticsDisabled;
  }
}
