/*
 * Wraps one AudioSource for the game scene through static calls. A song clip is set and then
 * played from an offset, and short correct and wrong cues play over it. Only the first instance to
 * wake takes the static slot.
 */
using UnityEngine;

public class GameAudio : MonoBehaviour
{
    public static GameAudio instance;

    public AudioClip correct;
    public AudioClip wrong;

    AudioSource source;

    private void Awake()
    {
        if(instance == null)
        {
            instance = this;
            source = GetComponent<AudioSource>();
        }
    }

    public static void SetAudioClip(AudioClip clip)
    {
        instance.source.clip = clip;
    }

    public static void PlayClipFrom(double seconds)
    {
        double dur = instance.source.clip.length;
        // Setting time before Play starts the clip from that offset in seconds.
        instance.source.time = (float)seconds;
        instance.source.Play();
    }

    public static void StopClip()
    {
        instance.source.Stop();
    }

    public static void PlayWrong()
    {
        // PlayOneShot mixes the cue over the current clip without replacing it.
        instance.source.PlayOneShot(instance.wrong);
    }

    public static void PlayRight()
    {
        instance.source.PlayOneShot(instance.correct);
    }
}
