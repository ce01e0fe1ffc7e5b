/*
 * Shows the remaining time rounded up, plus a fill ratio. Example: 4.2 of 10 shows 5 and fills
 * 0.42.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameTimer : MonoBehaviour
{
    public void SetTime(float time, float maxTime)
    {
        GetComponentInChildren<Text>().text = string.Empty + Mathf.CeilToInt(time);
        GetComponentInChildren<Image>().fillAmount = Mathf.Max(0, time / maxTime);
    }
}
