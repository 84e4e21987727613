/*
 * Applies one scale factor to every CanvasScaler under uiRoot except the excluded ones,
 * recomputing it each frame. The factor is scaleOverrideValue when uiScaleOverride is set,
 * otherwise GameOptions.uiScale times baseScaleFactor, so 1.5 and 0.8 give 1.2.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
  public class UIScaler : MonoBehaviour
  {
    public float baseScaleFactor = 1f;
    public GameObject uiRoot;
    public CanvasScaler[] excludedScalers;
    public bool uiScaleOverride = false;
    public float scaleOverrideValue = 0f;

    List<CanvasScaler> canvasScalers = new List<CanvasScaler>();

      /// <summary>
      /// Scalers are gathered only once, so ones added later are not scaled.
      /// </summary>
      void Awake() {
          foreach( var canvasScaler in uiRoot.GetComponentsInChildren<CanvasScaler>()) {
              if (Array.IndexOf(excludedScalers, canvasScaler) < 0) {
                  canvasScalers.Add(canvasScaler);
              }
          }
          Update();
      }

      void Update() {
          foreach( var canvasScaler in canvasScalers) {
              canvasScaler.scaleFactor = uiScaleOverride ? scaleOverrideValue : ( GameOptions.uiScale * baseScaleFactor );
          }
      }
  }
}
