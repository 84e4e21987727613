/*
 * Switches between menu content views. The current view fades out while sliding up; then all views
 * are deactivated and the chosen one is activated, fading in while sliding up from below, while
 * its background cross-fades in on top. Transitions run as coroutines on unscaled time.
 * movingContent and movingContentRestPos record which transform is mid-move and where it rests, so
 * an interrupted transition can put it back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// handles fade in / move up animations of the main menu
/// </summary>
public class MainMenuAnimationController : MonoBehaviour
{
    [System.Serializable]
    public class ContentViewEntry
    {
        public CanvasGroup canvasGroup;
        public RectTransform contentTransform;
        public CanvasGroup backgroundImage;
    }

    [Header("UI References")]
    public ContentViewEntry[] contentViews;
    public RectTransform menuObject;

    [Header("Config")]
    public float contentFadeInTime = 1.0f;
    public float contentFadeOutTime = 1.0f;

    public float contentMoveUpFadeIn = 5.0f;
    public float contentMoveUpFadeOut = 25.0f;

    public float backgroundCrossFadeTime = 1.0f;

    [Header("Debug")]
    public ContentViewEntry currentContentView;

    /// <summary>
    /// Non-null only while a PositionLerp is moving this transform; ShowContentView uses it to undo
    /// a partial move.
    /// </summary>
    private RectTransform movingContent;
    private Vector3 movingContentRestPos;

    private void DisableAllContentViews()
    {
        foreach (var view in contentViews)
        {
            view.canvasGroup.gameObject.SetActive(false);
        }
    }

    private void Awake()
    {
        // The first entry counts as already shown; nothing here activates it.
        currentContentView = contentViews[0];
    }

    /// <summary>
    /// Stopping every coroutine cancels a half-finished transition. Any view left mid-way is then
    /// reset by DisableAllContentViews and by restoring its saved position.
    /// </summary>
    public void ShowContentView(int index)
    {
        StopAllCoroutines();
        if (movingContent != null)
        {
            movingContent.position = movingContentRestPos;
            movingContent = null;
        }
        StartCoroutine(ChangeViewCoroutine(index));
    }

    private IEnumerator PositionLerp(RectTransform rect, Vector3 from, Vector3 to, float time)
    {
        var t = 0.0f;
        // Ends exactly at the target even when elapsed time overshoots; a zero time skips the loop
        // and jumps straight there.
        var absTime = Mathf.Abs(time);

        while (t < absTime)
        {
            rect.transform.position = Vector3.Lerp(from, to, t / absTime);
            yield return new WaitForEndOfFrame();

            t += Time.unscaledDeltaTime;
        }

        rect.transform.position = to;
    }

    private IEnumerator BlendCanvasGroup(CanvasGroup group, float time)
    {
        var t = 0.0f;
        var absTime = Mathf.Abs(time);

        while (t < absTime)
        {
            // A negative time fades out and a positive one fades in. With time -1, alpha is 0.75
            // after 0.25 s; with time 0 the loop is skipped and alpha is set to 1.
            if (time < 0)
            {
                group.alpha = 1.0f - (t /  absTime);
            }
            else
            {
                group.alpha = t / absTime;
            }

            yield return new WaitForEndOfFrame();

            t += Time.unscaledDeltaTime;
        }

        group.alpha = (time < 0) ? 0 : 1;
    }

    private IEnumerator ChangeViewCoroutine(int toView, System.Func<IEnumerator> startAfter = null)
    {
        // Asking for the view already shown does nothing, including not restarting its fades.
        if (currentContentView == contentViews[toView])
        {
            yield break;
        }

        StartCoroutine(BlendCanvasGroup(contentViews[toView].backgroundImage, backgroundCrossFadeTime));
        // Moving the new background last makes it draw over the old one, so only the incoming
        // background needs to fade.
        contentViews[toView].backgroundImage.transform.SetAsLastSibling();

        if (currentContentView != null)
        {
            Vector3 posBk = currentContentView.contentTransform.position;
            movingContent = currentContentView.contentTransform;
            movingContentRestPos = posBk;

            StartCoroutine(BlendCanvasGroup(currentContentView.canvasGroup, -contentFadeOutTime));
            yield return StartCoroutine(
                PositionLerp(
                    currentContentView.contentTransform,
                    currentContentView.contentTransform.position,
                    currentContentView.contentTransform.position + Vector3.up * contentMoveUpFadeOut,
                    contentFadeOutTime)
                );

            // The faded-out view is put back at its original position so it starts from there the
            // next time it is shown.
            currentContentView.contentTransform.transform.position = posBk;
            movingContent = null;
        }

        DisableAllContentViews();

        currentContentView = contentViews[toView];
        currentContentView.canvasGroup.gameObject.SetActive(true);

        StartCoroutine(BlendCanvasGroup(currentContentView.canvasGroup, contentFadeInTime));
        movingContent = currentContentView.contentTransform;
        movingContentRestPos = currentContentView.contentTransform.position;
        // The starting position lies contentMoveUpFadeIn units below the rest position (5 units
        // with the default), and the view slides up to rest.
        yield return StartCoroutine(
            PositionLerp(
                currentContentView.contentTransform,
                currentContentView.contentTransform.position - Vector3.up * contentMoveUpFadeIn,
                currentContentView.contentTransform.position,
                contentFadeInTime)
            );
        movingContent = null;

        if (startAfter != null)
        {
            yield return StartCoroutine(startAfter());
        }
    }
}
