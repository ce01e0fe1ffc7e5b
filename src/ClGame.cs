/*
 * Fades the game scene in and, on Space, records the player's answer time while the client is not
 * blocked.
 */
using UnityEngine;

public class ClGame : MonoBehaviour
{    
    private void Awake()
    {
        Black_Canvas.FadeOut();
    }

    private void Update()
    {
        if(!Client.instance.blocked && Input.GetKeyDown(KeyCode.Space))
        {
            Client.CommitAnswer();
        }
    }
}
