/*
 * Fades a title scene in. On Return it fades the overlay in and then loads the scene named in
 * targetScene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TitleScreen : MonoBehaviour
{
    public string targetScene;
    private AsyncOperation loadingScene;
    private bool leaving;

    void Start()
    {
        Black_Canvas.FadeOut();
    }

    void Update()
    {
        // Return works once; a fade or a load in flight blocks repeats.
        if (loadingScene == null && !leaving && Input.GetKeyUp(KeyCode.Return))
        {
            leaving = true;
            StartCoroutine(WaitCoroutine());
        }
    }

    public IEnumerator WaitCoroutine()
    {
        Black_Canvas.FadeIn();
        while (Black_Canvas.IsFading)
            yield return null;
        // The scene is loaded asynchronously and activates as soon as it is ready, since
        // allowSceneActivation keeps its default.
        loadingScene = SceneManager.LoadSceneAsync(targetScene);
    }
}
