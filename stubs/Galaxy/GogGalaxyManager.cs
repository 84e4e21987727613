// Stand-in for the GOG Galaxy manager component that the game's StoreClientActivator instantiates:
// it starts the Galaxy SDK stand-in while it lives and shuts it down when destroyed.
using Galaxy.Api;
using UnityEngine;

public class GogGalaxyManager : MonoBehaviour
{
  void Awake()
  {
    GalaxyInstance.Init();
  }

  void OnDestroy()
  {
    GalaxyInstance.Shutdown();
  }
}
