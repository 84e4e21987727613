// Stand-in for the GOG Galaxy manager component that the game's StoreClientActivator instantiates:
// it starts the Galaxy SDK stand-in, lives across scene loads, and shuts the SDK down when destroyed.
using Galaxy.Api;
using UnityEngine;

public class GogGalaxyManager : MonoBehaviour
{
  void Awake()
  {
    DontDestroyOnLoad(gameObject);
    GalaxyInstance.Init();
  }

  void OnDestroy()
  {
    GalaxyInstance.Shutdown();
  }
}
