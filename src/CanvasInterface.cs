/*
 * Exposes this scene's address and player display widgets through a static reference and fades the
 * overlay out on wake.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasInterface : MonoBehaviour
{
    public Text mainLocalIp;
    public PlayerList mainPlayerList;

    public Text scndLocalIp;
    public Text scndPlayerCount;

    public static CanvasInterface instance;
    
    public void Awake()
    {
        instance = this;
        Black_Canvas.FadeOut();
    }
}
