/*
 * Plays a VideoPlayer only while the pointer hovers and resumes from where it stopped. On enable
 * it rewinds, starts playback and pauses once the player reports started, so a still frame is
 * showing. Exit stores the current frame, and enter seeks back to that frame before playing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
    public class HoverVideoManager : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private long lastFrame = 0;
        public UnityEngine.Video.VideoPlayer video;

        void Reset()
        {
            video = GetComponent<UnityEngine.Video.VideoPlayer>();
        }

        private void OnEnable()
        {
            lastFrame = 0;
            video.Stop();
            video.Play();
            video.started += OnVideoStarted;
        }

        private void OnVideoStarted(UnityEngine.Video.VideoPlayer source)
        {
            // Unsubscribes on the first call, so later Play calls made on hover are not paused
            // again.
            source.started -= OnVideoStarted;
            source.Pause();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            video.frame = lastFrame;
            video.Play();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            lastFrame = video.frame;
            video.Pause();
        }
    }
}
