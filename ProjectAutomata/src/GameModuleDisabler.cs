/*
 * Keeps _toDisable active only while the repository's current game module equals _module. On
 * enable, it subscribes to module changes and applies the current module at once, using the
 * default module when none is set. On disable, it unsubscribes, so enable and disable stay paired.
 * Without a repository instance, nothing happens.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class GameModuleDisabler : MonoBehaviour
  {
    [SerializeField] private GameObject _toDisable;
    [SerializeField] private GameModule _module;

    protected void OnEnable()
    {
      if (CachedManagerBehaviour<GameModuleRepository>.instance)
      {
        CachedManagerBehaviour<GameModuleRepository>.instance.gameModuleChanged += OnGameModuleChanged;

        var currentModule = CachedManagerBehaviour<GameModuleRepository>.instance.currentModule;

        CachedManagerBehaviour<GameModuleRepository>.instance.GetDefaultModuleIfNull(ref currentModule);

        OnGameModuleChanged(currentModule);
      }
    }

    private void OnGameModuleChanged(GameModule obj)
    {
      _toDisable.SetActive(_module == obj);
    }

    protected void OnDisable()
    {
      if (CachedManagerBehaviour<GameModuleRepository>.instance)
      {
        CachedManagerBehaviour<GameModuleRepository>.instance.gameModuleChanged -= OnGameModuleChanged;
      }
    }
  }
}
