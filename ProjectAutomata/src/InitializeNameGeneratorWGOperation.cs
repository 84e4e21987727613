/*
 * Reorders the world parameters' settlement name list with Shuffle during world generation and
 * always reports success.
 */
namespace ProjectAutomata {
    [UnityEngine.CreateAssetMenu(menuName = "Rise of Industry/WG/Operations/Initialize Name Generator")]
    public class InitializeNameGeneratorWGOperation : WGOperation {
        public override WGResult Execute(WGBlackboard blackboard) {
            GameParametersManager.instance.world.settlementNames.Shuffle();

            return WGResult.Success();
        }
    }
}
