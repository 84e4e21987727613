/*
 * When a pointer is pressed on this element, plays the interface tap clip as a one-shot through an
 * AudioSource on the main camera.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
public class PlaySoundOnMouseDown : MonoBehaviour, IPointerDownHandler {
	public AudioClip tapClip;

	public void Awake()
	{
		// Replaces any clip assigned in the inspector with the one from the AudioManager on the
		// object named Managers.
		tapClip = GameObject.Find ("Managers").GetComponent<AudioManager>().interfaceTapClip;
	}

    public void OnPointerDown(PointerEventData eventData)
    {
        if (tapClip != null)
        {
            Camera.main.GetOrAddComponent<AudioSource>().PlayOneShot(tapClip);
        }
    }
}
}
