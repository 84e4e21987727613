using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// SINGLETON MANAGER BEHAVIOUR TEMPLATE
	/// 
	/// This is base class if you want to create behaviour in which
	/// can generate self-instance when it get requested
	/// </summary>
	public class ManagerBehaviourBase<TInstance> : MonoBehaviour where TInstance : ManagerBehaviourBase<TInstance>
	{
		protected static TInstance		_instance;

		protected static void	InitializeSingletonInstance	(TInstance instance)
		{
			// The setup hook runs only when the instance actually changes.
			if (_instance != instance)
			{
				_instance	= instance;
				_instance	?.InitializeSingletonInstance();
			}
		}

		protected static void	ResetSingletonInstance()
		{
			_instance	= default(TInstance);
		}

		//Called than any instance of this Singleton behaviour awaken
		protected virtual void	InitializeSingletonInstance()	
		{}

		protected virtual void Awake()
		{
			InitializeSingletonInstance(this as TInstance);
		}

		protected virtual void OnDestroy()
		{
			// Any destroyed instance clears the singleton, even one that was not the registered
			// instance.
			ResetSingletonInstance();
		}
	};
}
