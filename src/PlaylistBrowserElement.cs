/*
 * One saved-playlist row. Clicking it empties the playlist and, when the row has a path, adds each
 * line of that file as a song.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class PlaylistBrowserElement : MonoBehaviour
{
    public Playlist playlist;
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
            GetComponentInChildren<Text>().text = new FileInfo(path).Name;
        }
    }

    private void Awake()
    {
        // Starts empty, so a row never given a path acts as a clear button and survives
        // UpdatePlaylists.
        path = string.Empty;
    }

    public void ProcessClick()
    {
        if (path.Equals(string.Empty))
        {
            playlist.Clear();
        } else
        {
            playlist.Clear();
            string[] lines = File.ReadAllLines(path);
            foreach(string line in lines)
            {
                playlist.AddPlaylistElement(line);
            }
        }
    }
}
