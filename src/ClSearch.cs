/*
 * Collects a nickname and a host address, stores both in Bunker and moves on to the lobby scene.
 * The lobby starts loading in the background in Start but is held back until a valid click has
 * faded the overlay in. Without a Bunker the scene loads the title scene instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ClSearch : MonoBehaviour
{
    public InputField nickname;
    public InputField ip;
    AsyncOperation loadScene;

    private void Start()
    {
        if(!Bunker.IsReady)
        {
            SceneManager.LoadScene("cl_title_scene");
            return;
        }

        Black_Canvas.FadeOut();
        loadScene = SceneManager.LoadSceneAsync("cl_lobby_scene");
        loadScene.allowSceneActivation = false;

        // Prefills the nickname stored on an earlier visit.
        if(Bunker.GetObject("NICKNAME") != null)
        {
            nickname.text = (string)Bunker.GetObject("NICKNAME");
        }
    }

    public void ProcessClick()
    {
        // Both fields must be non-empty. The address is not otherwise checked here.
        if (nickname.text.Equals(string.Empty) || ip.text.Equals(string.Empty))
            return;

        Bunker.AddObject("HOSTNAME", ip.text);
        Bunker.AddObject("NICKNAME", nickname.text);
        StartCoroutine(WaitCoroutine());
    }

    public IEnumerator WaitCoroutine()
    {
        Black_Canvas.FadeIn();
        while (Black_Canvas.IsFading)
            yield return null;
        loadScene.allowSceneActivation = true;
    }
}
