/*
 * One song row in the playlist, labelled with the file name from its path. Clicking the row
 * removes it from the list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class PlaylistElement : MonoBehaviour
{
    private string path;

    public string Path
    {
        get
        {
            return path;
        }
        set
        {
            path = value;
            GetComponentInChildren<Text>().text = new DirectoryInfo(path).Name;
        }
    }

    public void ProcessClick()
    {
        Destroy(gameObject);
    }
}
