/*
 * Ownership access: read or change an owner, with onOwnerChanged carrying the object and two
 * actors.
 */
using System;

namespace ProjectAutomata
{
	public interface IActorOwned
	{
		event Action<IActorOwned, IActor, IActor> onOwnerChanged;

		IActor GetOwner();

		void ChangeOwner(IActor newOwner);
	}
}
