/*
 * One row of the file browser. Setting Path labels the row with the last path segment, and a click
 * either opens the folder in the browser or adds the file to the browser's playlist.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class FileBrowserElement : MonoBehaviour
{
    public FileBrowser browser;

    private string path;
    private bool isDirectory = false;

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

    public bool IsDirectory
    {
        get
        {
            return isDirectory;
        }
        set
        {
            isDirectory = value;
        }
    }

    public void ProcessClick()
    {
        if (isDirectory)
        {
            browser.SetDirectory(path);
        }
        else
        {
            browser.playlist.AddPlaylistElement(path);
        }
    }
}
