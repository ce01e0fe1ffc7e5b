/*
 * Keeps one music player alive across scene loads: the first instance to wake takes the static
 * slot and survives loads, later copies destroy themselves, and static Play and Stop drive its
 * AudioSource.
 */
using UnityEngine;

public class BackgroundMusic : MonoBehaviour
{
    AudioSource music;
    static BackgroundMusic instance;

    private void Awake()
    {
        if(instance == null)
        {
            instance = this;
            music = GetComponent<AudioSource>();
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public static void Play()
    {
        // Play is skipped while the track is already playing, so calling it from each scene does
        // not restart the music.
        if(!instance.music.isPlaying)
            instance.music.Play();
    }

    public static void Stop()
    {
        instance.music.Stop();
    }
}
