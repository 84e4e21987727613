using UnityEngine;

namespace ProjectAutomata
{
	public class CachedManagerBehaviour<TInstance> : ManagerBehaviourBase<TInstance> where TInstance : CachedManagerBehaviour<TInstance>
	{
		/// <summary>
		/// The scene is searched only on the first access, so a null result stays until OnDestroy
		/// clears the flag.
		/// </summary>
		private static bool _instanceGetterInvokedOnce = false;
		
		/// <summary>
		/// Returns over if getter was invoked at least once
		/// </summary>
		new
		public static bool		HasInstance => _instanceGetterInvokedOnce;
		
		/// <summary>
		/// Getter instance require at least one FindObjectTypeOf
		/// </summary>
		new	
		public static TInstance instance
		{
			get
			{
				if (_instanceGetterInvokedOnce == false) 
				{
					_instanceGetterInvokedOnce = true;
					InitializeSingletonInstance (FindObjectOfType<TInstance> ());
				}
				return _instance;
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy ();
			_instanceGetterInvokedOnce	= false;
		}
	};
}
