/*
 * On Start, looks up the module id stored in GameOptions, falls back to the default module when
 * the id is unknown or its DLC is not owned, and has MainMenu load that module unless it is
 * already current.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class GameModuleRepositoryLoader : MonoBehaviour
    {
        private void Start()
        {
            GameModuleRepository gameModuleRepo = GameModuleRepository.instance;
            GameModule module = gameModuleRepo.GetModule(GameOptions.gameModule);

            gameModuleRepo.GetDefaultModuleIfNull(ref module);
            if (!gameModuleRepo.CanSetModule(module, logErrors: true))
            {
                module = gameModuleRepo.defaultModule;
            }

            if (!gameModuleRepo.IsModuleCurrentlyActive(module))
                MainMenu.instance.LoadGameModule(module);
        }
    }
}
