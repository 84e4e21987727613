/*
 * Keeps child Text components sharp at high resolutions. When the screen width changes, every
 * backed-up text is restored first. Then each active child text at unit scale gets its font size
 * and rect size multiplied by a factor and its localScale divided by it, so it renders at more
 * pixels but occupies the same space. The original values are kept per text so the next change can
 * undo them.
 */
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Makes the fonts drawing greater and automatically scales them down using localScale. result:
/// sharp, but still the same size.
/// Basically just anti-aliasing like process
/// </summary>
public class FontSharpener : MonoBehaviour
{
    /// <summary>
    /// Holds each sharpened text's values from before sharpening; it is created in Start, which
    /// Unity runs before the first Update.
    /// </summary>
    private Dictionary<Text, SharpeningBackup> sharpeningBackup;
    public float scale = 1.0f;

    private int _lastResWidth;

    private class SharpeningBackup
    {
        public int fontSize;
        public Vector3 localScale;
        public Vector2 sizeDelta;
    }

    [ContextMenu("Unsharpen")]
    public void EditorUnsharpen()
    {
        var texts = GetComponentsInChildren<Text>(true);

        foreach (var t in texts)
        {
            if (!Mathf.Approximately(t.rectTransform.localScale.x, 1.0f) ||
                !Mathf.Approximately(t.rectTransform.localScale.y, 1.0f) ||
                !Mathf.Approximately(t.rectTransform.localScale.z, 1.0f))
            {
                // Inverts the largest scale component. A text sharpened by 1.5 has a localScale of
                // about 0.667, which gives scale 1.5, so sizeDelta is divided by 1.5 and a font
                // size of 21 becomes 14. The backup dictionary is not touched.
                var scale = 1.0f /
                    Mathf.Max(t.rectTransform.localScale.x, t.rectTransform.localScale.y, t.rectTransform.localScale.z);

                t.rectTransform.sizeDelta = t.rectTransform.sizeDelta / scale;
                t.fontSize = Mathf.FloorToInt(t.fontSize / scale);
                t.rectTransform.localScale = Vector3.one;
            }
        }
    }
    
    public void Start()
    {
        sharpeningBackup = new Dictionary<Text, SharpeningBackup>();

        Update();
    }

    public void Update()
    {
        // _lastResWidth starts at 0, so the first call reapplies for any nonzero width.
        if (_lastResWidth != Screen.width)
        {
            var texts = GetComponentsInChildren<Text>();
            foreach (var text in texts)
            {
                UnsharpenFont(text);
            }

            sharpeningBackup.Clear();

            // The factor grows with width above 1280 and never drops below 1: a width of 1920
            // gives 1.5, and 1024 gives 1.
            scale = Mathf.Max(1.0f, Screen.width / 1280.0f);
            foreach (var text in texts)
            {
                SharpenFont(text);
            }
        }

        _lastResWidth = Screen.width;
    }

    private bool Approx(float a, float b)
    {
        return Mathf.Abs(a - b) < 0.01f;
    }

    public void SharpenFont(Text text)
    {
        if (text == null)
        {
            return;
        }

        var rt = text.GetComponent<RectTransform>();

        if (rt == null)
        {
            Debug.LogError("Really weird text component!", text);
            return;
        }

        // Texts not at unit scale are left alone and get no backup entry, so UnsharpenFont skips
        // them.
        if (!Approx(rt.localScale.x, 1.0f) ||
            !Approx(rt.localScale.y, 1.0f) ||
            !Approx(rt.localScale.z, 1.0f))
        {
            return;
        }

        sharpeningBackup.Add(text, new SharpeningBackup()
        {
            fontSize = text.fontSize,
            localScale = rt.localScale,
            sizeDelta = rt.sizeDelta
        });

        rt.sizeDelta = rt.sizeDelta * scale;
        rt.localScale = (rt.localScale / scale);

        text.fontSize = (int)((float)text.fontSize * scale);
    }

    public void UnsharpenFont(Text text)
    {
        if (sharpeningBackup.ContainsKey(text))
        {
            var rt = text.GetComponent<RectTransform>();
            var backup = sharpeningBackup[text];

            text.fontSize = backup.fontSize;
            rt.localScale = backup.localScale;
            rt.sizeDelta = backup.sizeDelta;
        }
    }
}
