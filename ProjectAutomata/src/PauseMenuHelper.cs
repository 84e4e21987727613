/*
 * Pause menu object that pauses the game while active. Enabling it saves Time.timeScale and sets
 * it to 0, and disabling it restores the saved value. OpenPauseMenu activates it through a static
 * lookup, and Escape deactivates it. ExitToMainMenu loads the MainMenu scene, and ExitToDesktop
 * kills the process outside the editor.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProjectAutomata
{
public class PauseMenuHelper : MonoBehaviour
{
    static int lastSearchCheckFrameCount = -1;
    public static PauseMenuHelper _instance;

    public static PauseMenuHelper instance
    {
        get
        {
            if (_instance == null)
            {
                // don't search every frame
                if (lastSearchCheckFrameCount < Time.frameCount - 1)
                {
                    _instance = FindObjectOfType<PauseMenuHelper>();
                }
                lastSearchCheckFrameCount = Time.frameCount;
            }
            return _instance;
        }
    }

    /// <summary>
    /// Holds the timeScale from before the menu opened, with 1 as the default.
    /// </summary>
    private float beforeOpenened = 1f;

    public void OnEnable()
    {
        beforeOpenened = Time.timeScale;
        Time.timeScale = 0;
    }

    public void Awake()
    {
        // Registering in Awake lets the instance getter skip the scene search.
        _instance = this;
    }

    public void OnDisable()
    {
        Time.timeScale = beforeOpenened;
    }

    public static void OpenPauseMenu()
    {
        instance.gameObject.SetActive(true);
    }

    public void ExitToDesktop()
    {
        // In the editor this does nothing.
        if (!Application.isEditor)
            System.Diagnostics.Process.GetCurrentProcess().Kill();
    }

    public void ExitToMainMenu()
    {
        SceneManager.LoadScene("MainMenu");

    }


    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            this.gameObject.SetActive(false);
        }
    }
}
}
