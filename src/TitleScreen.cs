using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TitleScreen : MonoBehaviour
{
    public string targetScene;
    private AsyncOperation loadingScene;

    void Start()
    {
        Black_Canvas.FadeOut();
    }

    void Update()
    {
        // Return works once; a load in flight blocks repeats.
        if (loadingScene == null && Input.GetKeyUp(KeyCode.Return))
        {
            StartCoroutine(WaitCoroutine());
        }
    }

    public IEnumerator WaitCoroutine()
    {
        Black_Canvas.FadeIn();
        while (Black_Canvas.IsFading)
            yield return null;
        loadingScene = SceneManager.LoadSceneAsync(targetScene);
    }
}
