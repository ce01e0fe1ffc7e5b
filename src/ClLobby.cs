/*
 * Shows the host address stored by the search scene and pulses a panel while the client waits in
 * the lobby.
 */
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ClLobby : MonoBehaviour
{
    public Text ip;
    public CanvasGroup panel;

    private void Start()
    {
        Black_Canvas.FadeOut();
        string hostName = (string)Bunker.GetObject("HOSTNAME");
        ip.text = hostName;

        StartCoroutine(Blinking());
    }

    public IEnumerator Blinking()
    {
        // Alpha bounces between 0.2 and 1 at one unit per second. The clamp lands it exactly on a
        // bound, which flips the direction. Example: going from 1 down to 0.2 takes 0.8 seconds.
        int direction = -1;
        while (true)
        {
            panel.alpha = Mathf.Max(0.2f, Mathf.Min(
                panel.alpha + direction * Time.deltaTime, 1f));
            if (panel.alpha == 0.2f || panel.alpha == 1f)
                direction = -direction;
            yield return null;
        }
    }
}
