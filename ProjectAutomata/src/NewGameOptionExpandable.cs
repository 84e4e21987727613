/*
 * Option whose value is a DATA object edited through its own view model prefab.
 */
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Base for new game options which need to display additional controls upon expansion.
    /// </summary>
	public abstract class NewGameOptionExpandable<DATA, VIEW_MODEL> : NewGameOptionGeneric<DATA>, IScenarioOptionExpandable where DATA : new()
		where VIEW_MODEL : NewGameOptionExpandableViewModel<DATA>
	{
		[SerializeField]
		public VIEW_MODEL viewModelPrefab;
		
		[SerializeField]
		protected string _buttonText;

		public string buttonText { get { return _buttonText; } }
		/// <summary>
		/// The new() constraint lets every option start from a freshly constructed DATA.
		/// </summary>
		public override DATA GetDefaultValue()
		{
			return new DATA();
		}

		/// <summary>
		/// The interface version returns the same typed prefab, so callers that only know the
		/// interface get the same object.
		/// </summary>
		INewGameOptionExpandableViewModel IScenarioOptionExpandable.GetExpandableViewModelPrefab()
		{
			return GetExpandableViewModelPrefab();
		}

		public VIEW_MODEL GetExpandableViewModelPrefab()
		{
			return viewModelPrefab;
		}
	}
}
