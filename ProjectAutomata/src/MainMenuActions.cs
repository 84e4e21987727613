/*
 * Main menu buttons. Choosing a world size enables Play, which shows the loading screen, writes
 * the size and a seed hash to PlayerPrefs, and loads the game scene a couple of frames later.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenuActions : MonoBehaviour
{
    [Header("Scene infos")]
    public string gameSceneName;

    [Header("UI")]
    public InputField seedField;
    public int initialWorldSize = 64;
    public int worldSize;
    bool canPlay = false;

    public GameObject loadingScreen;
    public GameObject options;

    public void SetWorldSize(int size)
    {
        worldSize = size;
        canPlay = true;
    }

    public void RandomSeed()
    {
        Random.InitState(System.Environment.TickCount);
        // Range with int bounds excludes the maximum, so int.MaxValue is never produced.
        seedField.text = Random.Range(int.MinValue, int.MaxValue).ToString();
    }

    public void Start()
    {
        SetWorldSize(initialWorldSize);
        options.SetActive(false);
    }

    public void Play()
    {
        if (!canPlay)
        {
            return;
        }

        loadingScreen.SetActive(true);

        PlayerPrefs.SetInt("WorldSize", worldSize);

        if (string.IsNullOrEmpty(seedField.text))
        {
            RandomSeed();
        }

        // The stored seed is the text's hash code, so any text, numeric or not, maps to an int.
        PlayerPrefs.SetInt("WorldSeed", seedField.text.GetHashCode());

        StartCoroutine(PlayCoroutine());
    }

    private IEnumerator PlayCoroutine()
    {
        // Waiting for two frame ends lets the just-activated loading screen be drawn before the
        // blocking LoadScene.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        SceneManager.LoadScene(gameSceneName);
    }

    public void Exit()
    {
        if (!Application.isEditor)
        {
            PlayerPrefs.Save();
            Process.GetCurrentProcess().Kill();
        }
    }

    public void OpenUrl(string url)
    {
        Application.OpenURL(url);
    }
}
