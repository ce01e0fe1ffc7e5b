/*
 * Lists the folders and files of one directory as clickable rows, starting in the user's documents
 * folder. Each navigation call replaces currentDirectory and rebuilds every row from the prefab. A
 * clicked row either calls back into SetDirectory or adds its file to the playlist, and MoveUp
 * climbs to the parent folder.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class FileBrowser : MonoBehaviour
{
    public FileBrowserElement prefab;
    public Playlist playlist;
    private string currentDirectory;

    private void Awake()
    {
        currentDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        UpdateBrowser();
    }

    private void UpdateBrowser()
    {
        // Old rows are queued for destruction before new ones are made. Destroy takes effect at
        // the end of the frame, so both sets briefly share the content.
        foreach (Transform x in GetComponent<ScrollRect>().content.transform)
        {
            Destroy(x.gameObject);
        }
        // Folders are listed first, then files, each in the order the file system returns them.
        string[] dirs = Directory.GetDirectories(currentDirectory);
        string[] files = Directory.GetFiles(currentDirectory);

        foreach (string dir in dirs)
        {
            DirectoryInfo info = new DirectoryInfo(dir);
            // Hidden folders are left out of the listing.
            if((info.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
            {
                continue;
            }
            FileBrowserElement elem = Instantiate(prefab,
                GetComponent<ScrollRect>().content);
            elem.browser = this;
            // Each copy is activated explicitly, so the template it comes from may stay inactive.
            elem.gameObject.SetActive(true);
            elem.IsDirectory = true;
            elem.Path = dir;
        }

        foreach (string file in files)
        {
            DirectoryInfo info = new DirectoryInfo(file);
            // Hidden files are left out the same way.
            if ((info.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
            {
                continue;
            }
            FileBrowserElement elem = Instantiate(prefab,
                GetComponent<ScrollRect>().content);
            elem.browser = this;
            elem.gameObject.SetActive(true);
            elem.IsDirectory = false;
            elem.Path = file;
        }
    }

    public void MoveUp()
    {
        // GetParent returns null at a drive root, where the listing stays.
        if (Directory.GetParent(currentDirectory) == null)
            return;
        currentDirectory = Directory.GetParent(currentDirectory).FullName;
        UpdateBrowser();
    }

    public void SetDirectory(string directory)
    {

        // A path that does not exist is ignored and the current listing stays.
        if (Directory.Exists(directory))
        {
            currentDirectory = directory;
            UpdateBrowser();
        }
    }
}
