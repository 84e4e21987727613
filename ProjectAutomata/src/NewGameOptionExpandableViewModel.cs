/*
 * Base view for an expanded option's extra controls.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public abstract class NewGameOptionExpandableViewModel< T > : MonoBehaviour, INewGameOptionExpandableViewModel
	{
		protected abstract void Initialize();

		private string _optionId;
		private IOptionUIValueRepository _valueRepository;

		protected T optionValue
		{
			get
			{
				if( _valueRepository == null )
				{
					return default(T);
				}
				
				return _valueRepository.GetOptionValue<T>(_optionId);
			}
		}

		protected IOptionUIValueRepository valueRepository
		{
			get
			{
				return _valueRepository;
			}
		}

		/// <summary>
		/// Binds the option id and value repository first, so the subclass Initialize called last
		/// can already read optionValue. Until binding, optionValue returns default(T), and after
		/// binding each read goes to the repository.
		/// </summary>
		public void Initialize(string optionId, IOptionUIValueRepository valueRepository)
		{
			_optionId = optionId;
			_valueRepository = valueRepository;
			
			Initialize();
		}
		
		GameObject INewGameOptionExpandableViewModel.gameObject
		{ 
			get
			{
				return this.gameObject;
			}
		}
	}
}
