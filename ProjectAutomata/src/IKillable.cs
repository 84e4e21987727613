/*
 * Object that can be killed and resurrected, with a dead flag.
 */
namespace ProjectAutomata
{
	public interface IKillable
	{
		bool isDead { get; }

		void Kill();

		void Resurrect();
	}
}
