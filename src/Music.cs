/*
 * Turns a song file on disk into an AudioClip. The file is copied into a fixed temp file, or for
 * mp3 converted to wav through NAudio, and that file is loaded through UnityWebRequest. Each call
 * overwrites the same currentsong file, so one song is loaded at a time, and the call blocks until
 * loading ends.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using NAudio.Wave;

public class Music : MonoBehaviour
{
    public static AudioClip GetAudioClipFromFile(string file)
    {
        // The last three characters are taken as the extension. Example: song.ogg gives ogg, and
        // song.flac gives lac, which is then rejected.
        string filetype = new string(new char[] { file[file.Length - 3],
            file[file.Length - 2], file[file.Length - 1] });

        // The extension is compared with "mp3", case sensitive.
        if (filetype.Equals("mp3"))
        {
            Directory.CreateDirectory(Path.GetTempPath() + "\\MusicalDefense");
            Mp3ToWav(file, Path.GetTempPath() + "\\MusicalDefense\\currentsong.wav");
            filetype = "wav";
        }
        else
        {
            Directory.CreateDirectory(Path.GetTempPath() + "\\MusicalDefense");
            File.WriteAllBytes(Path.GetTempPath() + "\\MusicalDefense\\currentsong." + filetype,
                File.ReadAllBytes(file));
        }

        AudioType type;
        // Only ogg and wav, in any case, get a loader type. Any other extension returns null after
        // the copy has already been written.
        if (filetype.ToLower().Equals("ogg"))
        {
            type = AudioType.OGGVORBIS;
        }
        else
        {
            if (filetype.ToLower().Equals("wav"))
            {
                type = AudioType.WAV;
            }
            else
            {
                // UNSUPPORTED TYPE
                return null;
            }
        }
        // The request reads the local temp file by path and is polled in a busy loop on the
        // calling thread until it is done.
        using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(Path.GetTempPath()
            + "\\MusicalDefense\\currentsong." + filetype, type))
        {
            UnityWebRequestAsyncOperation op = www.SendWebRequest();
            while (!op.isDone) ;
            // On an error the message is logged and the method falls through to return null.
            if (www.isHttpError || www.isNetworkError)
            {
                Debug.Log(www.error + " " + www.responseCode);
            }
            else
            {
                return DownloadHandlerAudioClip.GetContent(www);
            }
        }
        
        return null;
    }

    public static void Mp3ToWav(string mp3File, string outputFile)
    {
        using (Mp3FileReader reader = new Mp3FileReader(mp3File))
        {
            WaveFileWriter.CreateWaveFile(outputFile, reader);
        }
    }
}
