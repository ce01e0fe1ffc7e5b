/*
 * Gives other code static access to the game scene's timers, labels and result texts, fades the
 * overlay out on wake, and forwards answer buttons to Server.SetAnswerMode.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameInterface : MonoBehaviour
{
    public GameTimer gameTimer;
    public GameTimer mainTimer;
    public CanvasGroup gameLabel;
    public Text results;
    public Text winner;

    public Text song;

    public static GameInterface instance;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            Black_Canvas.FadeOut();
        }
    }

    public void SetAnswer(bool isTrue)
    {
        Server.SetAnswerMode(isTrue);
    }
}
