/*
 * Icon base whose visibility is its GameObject's active flag; on Awake it moves under a canvas
 * object found by name once and cached statically for every icon.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
	public class AlertIcon : MonoBehaviour
	{
		public bool isVisible
		{
			get
			{
				return base.gameObject.activeSelf;
			}
			set
			{
				base.gameObject.SetActive(value);
			}
		}

		protected virtual void Awake()
		{
			if (AlertIcon._container == null)
			{
				AlertIcon._container = (GameObject.Find("NotificationCanvas").transform as RectTransform);
			}
			base.transform.SetParent(AlertIcon._container, false);
		}

		private const string CONTAINER_NAME = "NotificationCanvas";

		protected static RectTransform _container;
	}
}
