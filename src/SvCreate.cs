/*
 * Reads the host's game settings, stores them in Bunker together with the chosen songs, and loads
 * the server lobby scene once the overlay has faded in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SvCreate : MonoBehaviour
{
    public InputField maxClients;
    public Dropdown startAt;
    public Dropdown playFor;
    public Playlist playlist;

    private void Awake()
    {
        Black_Canvas.FadeOut();
    }

    public void StartGame()
    {
        List<string> songs = playlist.GetSongs();
        // Needs a client count of at least 1 and at least one song in the playlist.
        if (maxClients.text.Equals(string.Empty)
            || int.Parse(maxClients.text) < 1
            || songs.Count == 0)
            return;

        Bunker.AddObject("MAX_CLIENTS", int.Parse(maxClients.text));
        // Dropdown indexes map to steps of 60, and to steps of 15 starting at 15. Example: indexes
        // 2 and 1 give 120 and 30.
        Bunker.AddObject("START_AT", 60 * startAt.value);
        Bunker.AddObject("PLAY_FOR", 15 * (playFor.value + 1));
        Bunker.AddObject("PLAYLIST", songs);
        StartCoroutine(WaitCoroutine());

    }

    private IEnumerator WaitCoroutine()
    {
        Black_Canvas.FadeIn();
        while (Black_Canvas.IsFading)
            yield return null;

        SceneManager.LoadScene("sv_lobby_scene");
    }
}
