/*
 * Cycles a sprite renderer through a sprite list at a frame rate picked randomly per instance at
 * start, so each instance runs at its own rate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class SimpleTextureAnimation : MonoBehaviour
    {
        [Header("Config")]
        public Sprite[] sprites;

        public SpriteRenderer spriteRenderer;

        public float minAnimationFps = 4f;
        public float maxAnimationFps = 6f;

        [Header("Debug")]
        public float animationFps = 5f;

        public void Start()
        {
            animationFps = Random.Range(minAnimationFps, maxAnimationFps);
            StartCoroutine(AnimationRoutine());
        }

        IEnumerator AnimationRoutine()
        {
            int spriteIndex = 0;
            // The loop ends once the component is disabled and does not restart if the component
            // is re-enabled.
            while (enabled)
            {
                spriteRenderer.sprite = sprites[spriteIndex];

                // At 5 fps each sprite shows for 0.2 seconds.
                yield return new WaitForSeconds(1.0f / animationFps);

                ++spriteIndex;
                if (spriteIndex >= sprites.Length)
                {
                    spriteIndex = 0;
                }
            }
        }
    }
}
