/*
 * Searches every frame, until it is found, for the legacy InputField's caret child, named after
 * the field with " Input Caret" appended. If that child has no Graphic, it gets a fully
 * transparent Image.
 */
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
	[RequireComponent(typeof(InputField))]
	public class FixInputSelectionMasking : MonoBehaviour
	{
		private InputField _inputField;
		private Transform _caret;

		public void Awake()
		{
			_inputField = GetComponent<InputField>();
		}
		public void Update()
		{
			if (!_caret)
			{
				_caret = _inputField.transform.Find(_inputField.transform.name + " Input Caret");
				if (_caret && !_caret.GetComponent<Graphic>())
				{
					var image = _caret.gameObject.AddComponent<Image>();
					image.color = new Color(1f, 1f, 1f, 0f);
				}
			}
		}
	}
}
