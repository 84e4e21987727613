/*
 * Component with an empty Awake, so adding it to a scene runs no setup.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using Debug = UnityEngine.Debug;

namespace ProjectAutomata
{
    public class GameDataInitializer : MonoBehaviour
    {
        private void Awake()
        {

        }
    }
}
