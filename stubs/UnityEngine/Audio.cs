// Stand-in for the Unity engine: audio clips and sources, and the web request that loads a local
// audio file. No sound is output: a source prints a line when it starts or stops a clip.
using System;
using System.IO;
using NAudio.Wave;
using NVorbis;

namespace UnityEngine
{
    public enum AudioType
    {
        OGGVORBIS = 14,
        WAV = 20
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency,
            bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }

        /// <summary>
        /// Reads the length from the file; the clip is named after the file, either separator
        /// accepted.
        /// </summary>
        internal static AudioClip Load(string path, AudioType type)
        {
            double seconds;
            if (type == AudioType.WAV)
                using (WaveFileReader reader = new WaveFileReader(path))
                    seconds = reader.TotalTime.TotalSeconds;
            else
                using (VorbisReader reader = new VorbisReader(path))
                    seconds = reader.TotalTime.TotalSeconds;
            string file = path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            return new AudioClip { name = Path.GetFileNameWithoutExtension(file), length = (float)seconds };
        }
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public float time;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Debug.Log("[audio] play " + clip.name + " from " + time);
        }

        public void Stop()
        {
            if (isPlaying)
                Debug.Log("[audio] stop " + clip.name);
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip shot)
        {
            Debug.Log("[audio] play " + shot.name + " from 0");
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        readonly string uri;
        readonly AudioType type;
        internal AudioClip clip;

        internal UnityWebRequest(string uri, AudioType type)
        {
            this.uri = uri;
            this.type = type;
        }

        public bool isNetworkError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public bool isHttpError
        {
            get { return responseCode >= 400; }
        }

        /// <summary>
        /// Loads the local file at once; a missing or unreadable file is a network error.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                clip = AudioClip.Load(uri, type);
                responseCode = 200;
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.Message;
            }
            return new UnityWebRequestAsyncOperation { isDone = true };
        }

        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, audioType);
        }
    }

    public class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest www)
        {
            return www.clip;
        }
    }
}
