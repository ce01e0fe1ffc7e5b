using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Queued song paths, kept as child rows in display order.
/// </summary>
public class Playlist : MonoBehaviour
{
    public PlaylistElement prefab;
    public PlaylistBrowser browser;

    public void AddPlaylistElement(string path)
    {
        // An exact path already in the list is ignored, so each song appears once.
        PlaylistElement[] elems = GetComponentsInChildren<PlaylistElement>();
        foreach(PlaylistElement elem in elems)
        {
            if (elem.Path.Equals(path))
                return;
        }

        PlaylistElement newElem = Instantiate(prefab,
            GetComponent<ScrollRect>().content);
        newElem.Path = path;
        newElem.gameObject.SetActive(true);
    }

    public void ExportCurrentList()
    {
        List<string> songs = GetSongs();
        string filename;
        DateTime now = DateTime.Now;
        // Named by the minute, so two exports in the same minute overwrite each other. Example:
        // 3 February 2026 at 14:05 gives 2026_2_3-14_5.pls, without zero padding.
        filename = now.Year + "_" + now.Month + "_" + now.Day + "-"
            + now.Hour + "_" + now.Minute + ".pls";
        // Saved as one path per line in persistentDataPath, the folder PlaylistBrowser scans.
        File.WriteAllLines(Application.persistentDataPath + Path.DirectorySeparatorChar + filename,
            songs.ToArray());
        browser.UpdatePlaylists();
    }

    public List<string> GetSongs()
    {
        List<string> songs = new List<string>();
        PlaylistElement[] elems = GetComponentsInChildren<PlaylistElement>();
        foreach (PlaylistElement elem in elems)
        {
            songs.Add(elem.Path);
        }
        return songs;
    }

    public void Clear()
    {
        foreach (Transform x in GetComponent<ScrollRect>().content.transform)
        {
            // Destroy waits for the end of the frame; hiding the row now keeps songs queued in the
            // same frame from being taken for duplicates.
            x.gameObject.SetActive(false);
            Destroy(x.gameObject);
        }
    }
}
