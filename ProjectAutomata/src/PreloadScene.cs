/*
 * Waits until the end of the first frame, then loads the scene after the active one in build
 * order.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProjectAutomata
{
    public class PreloadScene : MonoBehaviour
    {
        private IEnumerator Start()
        {
            yield return new WaitForEndOfFrame();
            yield return SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().buildIndex + 1);
        }
    }
}
