/*
 * Animation-event helpers: one flags the animator as shown, and the other animates a vertical
 * layout's bottom padding.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class SetAnimEventEventShown : MonoBehaviour
{
    public float scaleTime = 1;
    public int startPadding = 0;
    public int endPadding = 5;

    public void SetEventAnimationShown()
    {
        GetComponent<Animator>().SetBool("ShownOnce", true);
    }

    public void StartScalePadding()
    {
        StartCoroutine(ScalePadding());
    }

    /// <summary>
    /// Interpolates linearly in real time, so it ignores timeScale. For example, with scaleTime 1
    /// and padding 0 to 5, at 0.5 s the value is RoundToInt(2.5), which is 2. Nothing happens
    /// without a VerticalLayoutGroup.
    /// </summary>
    IEnumerator ScalePadding()
    {
        VerticalLayoutGroup lg = GetComponent<VerticalLayoutGroup>();

        if (lg != null)
        {

            float startTime = Time.realtimeSinceStartup;
            float curTime = startTime;
            while (curTime < startTime + scaleTime)
            {
                curTime = Time.realtimeSinceStartup;
                int newPadding = Mathf.RoundToInt((curTime - startTime) / scaleTime * (endPadding - startPadding) + startPadding);
                // Left, right and top padding are reset to 0 each step.
                lg.padding = new RectOffset(0, 0, 0, newPadding);
                yield return new WaitForEndOfFrame();
            }
            // Snaps to endPadding, because the last loop sample can stop short of it.
            lg.padding = new RectOffset(0, 0, 0, endPadding);
        }
    }
}
