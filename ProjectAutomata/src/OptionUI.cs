/*
 * Base for one option row. It holds the getter and setter into logic, a label and its owning
 * OptionsUI, and declares the four copy steps between UI, model and logic. Pointer enter and exit
 * show and hide the row's description through the owner.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata {
	public abstract class OptionUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
		public delegate object Getter();
		public delegate void Setter(object obj);
		
		[Header("UI Refs")]
		public TextMeshProUGUI label;
		public OptionsUI master;
		protected Getter get;
		protected Setter set;
		public abstract void UpdateModelFromUI();
		public abstract void UpdateUIFromModel();
		public abstract void UpdateLogicFromModel();
		public abstract void UpdateModelFromLogic();
		
		public virtual OptionUI Initialize(Getter getter, Setter setter, string title) {
			get = getter;
			set = setter;
			// The title is shown in upper case, and a null title throws.
			label.text = title.ToUpper();
			return this;
		}

		public void OnPointerEnter(PointerEventData eventData) {
			master.OnHover(this);
		}

		public void OnPointerExit(PointerEventData eventData) {
			master.HideDescription();
		}
	}

	[System.Serializable]
	public abstract class OptionUIBase<T> : OptionUI {
		protected T value;
		
		public override void UpdateLogicFromModel() {
			// The value is boxed, and nothing happens when no setter was given.
			set?.Invoke(value);
		}

		public override void UpdateModelFromLogic() {
			var obj = get?.Invoke();
			// Without a getter, obj is null, and casting null to a value type T such as int throws
			// NullReferenceException. OptionsUI's sync loops catch that per option.
			value = (T)obj;
		}

		public T GetValue() {
			return value;
		}
	}
}
