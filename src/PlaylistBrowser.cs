/*
 * Lists saved playlists, the .pls files in the persistent data folder, as clickable rows. The rows
 * are built on Start and rebuilt whenever UpdatePlaylists is called, such as after an export.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class PlaylistBrowser : MonoBehaviour
{
    public PlaylistBrowserElement prefab;

    private void Start()
    {
        UpdatePlaylists();
    }

    public void UpdatePlaylists()
    {
        foreach (Transform x in GetComponent<ScrollRect>().content.transform)
        {
            // Rows whose Path is empty are kept. An empty-path row only clears the playlist when
            // clicked.
            if(!x.GetComponent<PlaylistBrowserElement>().Path.Equals(string.Empty))
                Destroy(x.gameObject);
        }

        string savePath = Application.persistentDataPath;
        string[] playlists = Directory.GetFiles(savePath);

        foreach (string playlist in playlists)
        {
            if (playlist.EndsWith(".pls"))
            {
                string[] songs = File.ReadAllLines(playlist);
                // A playlist is listed only if every song in it still exists, so one missing file
                // hides the whole list. An empty .pls file passes.
                bool shouldAdd = true;
                foreach(string song in songs)
                {
                    if (!File.Exists(song))
                    {
                        shouldAdd = false;
                        break;
                    }
                }
                if (shouldAdd)
                {
                    PlaylistBrowserElement elem = Instantiate(prefab,
                        GetComponent<ScrollRect>().content.transform);
                    elem.gameObject.SetActive(true);
                    elem.Path = playlist; 
                }
            }
        }
    }
}
