/*
 * Runs a series of loading enumerators in a coroutine and fills a progress image and label from
 * the WorldLoadState values they yield. Each enumerator gets an equal share of the bar.
 * StartLoading activates the screen. After the last step, the time scale is set to 0,
 * SpeedControls refreshes, and the screen hides.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class WorldLoadState
    {
        public string stateText;
        public float percentage;

        public WorldLoadState(string stateText, float percentage)
        {
            this.stateText = stateText;
            this.percentage = percentage;
        }
    }

    public class WorldLoadingScreen : MonoBehaviour
    {
        public static WorldLoadingScreen _instance;

        public TextMeshProUGUI stateText;
        public Image percentageImage;

        /// <summary>
        /// Starts far in the past so the first lookup always searches.
        /// </summary>
        private static int lastSearchCheckFrameCount = -1337;

        public static WorldLoadingScreen instance
        {
            get
            {
                if (_instance == null)
                {
                    // The search runs only if the last failed attempt was more than one frame ago.
                    // For example, after a failed search at frame 10, calls at frames 10 and 11
                    // skip it and frame 12 searches again. FindObjectsOfTypeAll also finds
                    // inactive objects.
                    if (lastSearchCheckFrameCount < Time.frameCount - 1)
                    {
#pragma warning disable 618
                        _instance = FindObjectsOfTypeAll(typeof(WorldLoadingScreen)).FirstOrDefault() as WorldLoadingScreen;
#pragma warning restore 618
                    }

                    lastSearchCheckFrameCount = Time.frameCount;
                }

                return _instance;
            }
        }

        public void Awake()
        {
            _instance = this;
        }

        public virtual void OnDestroy()
        {
            _instance = null;
        }

        public void StartLoading(IEnumerator<WorldLoadState>[] loadStates)
        {
            gameObject.SetActive(true);
            StartCoroutine(StartLoadingRoutine(loadStates));
        }

        private IEnumerator StartLoadingRoutine(IEnumerator<WorldLoadState>[] loadStates)
        {
            var percentageScale = 1f / loadStates.Length;

            int i = 0;

            foreach (var loadState in loadStates)
            {
                while (loadState.MoveNext())
                {
                    // Only exceptions from HandleLoadState are caught and logged. Exceptions from
                    // MoveNext are not inside the try.
                    try
                    {
                        HandleLoadState(loadState.Current, percentageScale, percentageScale * i);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }

                    yield return null;
                }

                i++;
            }

            Time.timeScale = 0f;
            ManagerBehaviour<SpeedControls>.instance.UpdateTimeScale();
            gameObject.SetActive(false);
        }

        private void HandleLoadState(WorldLoadState loadState, float percentageScale, float percentageOffset)
        {
            // A null state counts as a finished step, filling its whole share, and leaves the
            // label unchanged.
            var percentage = loadState == null ? 1f : loadState.percentage;

            // Example: with 4 enumerators, the third (i = 2) reporting 0.5 gives 0.5 + 0.5 × 0.25
            // = 0.625.
            var finalPercentage = percentageOffset + (percentage * percentageScale);
            percentageImage.fillAmount = finalPercentage;

            if (!string.IsNullOrEmpty(loadState?.stateText))
            {
                stateText.text = loadState.stateText.ToUpper();
            }
        }
    }
}
