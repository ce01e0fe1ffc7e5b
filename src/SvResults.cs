using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SvResults : MonoBehaviour
{
    public Text mainPlayers;
    public Text mainPoints;
    public Text secondPlayers;
    public Text secondPoints;

    /// <summary>
    /// Expects POINTS to have been stored with at least one entry; it is removed on read.
    /// </summary>
    private void Start()
    {
        Black_Canvas.FadeOut();

        string pl = string.Empty;
        string pts = string.Empty;
        List<Server.PointTuple> points = (List<Server.PointTuple>)Bunker
            .GetObjectAndRemove("POINTS");

        // Walks the list from the end, so the last element is listed first; the server sorts it
        // ascending, so the top scorer comes first.
        for(int i = points.Count - 1; i > 0; i--)
        {
            pl += points[i].name + "\n";
            pts += points[i].points + "\n";
        }

        pl += points[0].name;
        pts += points[0].points + "\n";

        mainPlayers.text = pl;
        secondPlayers.text = pl;
        mainPoints.text = pts;
        secondPoints.text = pts;
    }

    public void ProcessClick()
    {
        Black_Canvas.FadeIn();
        StartCoroutine(WaitForFade());
    }

    public IEnumerator WaitForFade()
    {
        while (Black_Canvas.IsFading)
            yield return null;
        SceneManager.LoadScene("sv_title_scene");
    }
}
