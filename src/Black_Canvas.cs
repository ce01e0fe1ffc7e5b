/*
 * Keeps a fade overlay of two canvas groups alive across scene loads. Static FadeIn and FadeOut
 * each start one coroutine at a time, and scenes poll IsFading to wait for it to finish before
 * they switch. Alpha starts at 1, so the first FadeOut reveals the scene. Escape quits the
 * application from any scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Black_Canvas : MonoBehaviour
{
    public static Black_Canvas instance;
    private bool isFading;
    private float alpha;
    public CanvasGroup mainCanvas;
    public CanvasGroup secondCanvas;
    public static bool IsFading
    {
        get
        {
            return instance.isFading;
        }
    }

    public void Awake()
    {
        if (instance == null)
        {
            instance = this;
            alpha = 1f;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
    // Update is called once per frame
    public void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            Debug.Log("EXIT GAME");
            Application.Quit();
        }
    }

    public static void FadeIn()
    {
        // A call made during a fade is dropped, not queued.
        if (!instance.isFading)
            instance.StartCoroutine(FadeCoroutine(true));
    }
    public static void FadeOut()
    {
        if (!instance.isFading)
            instance.StartCoroutine(FadeCoroutine(false));
    }
    public static IEnumerator FadeCoroutine(bool fadeIn)
    {
        instance.isFading = true;
        // Alpha moves 3 per second toward the target and is clamped to the range 0 to 1. Example:
        // at 60 fps each frame moves it by about 0.05, so a full fade takes about a third of a
        // second.
        while ((fadeIn && instance.alpha < 1f) || (!fadeIn && instance.alpha > 0f))
        {
            instance.alpha = Mathf.Max(0, Mathf.Min(
                instance.alpha + (fadeIn ? 3f : -3f) * Time.deltaTime, 1f));
            instance.mainCanvas.alpha = instance.alpha;
            instance.secondCanvas.alpha = instance.alpha;
            yield return null;
        }
        // Only a fully opaque overlay blocks clicks, so after a fade out input reaches the scene
        // beneath.
        instance.mainCanvas.blocksRaycasts = instance.alpha == 1f;
        instance.secondCanvas.blocksRaycasts = instance.alpha == 1f;
        instance.isFading = false;
    }
}
