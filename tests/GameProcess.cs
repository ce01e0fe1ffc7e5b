using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using NAudio.Wave;
using Xunit;

// The host listens on the fixed port 55555, so tests that start a host run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The host or a player started as the example starts it, with a fresh HOME, driven through its
/// typed commands and read through what it prints.
/// </summary>
public sealed class GameProcess : IDisposable
{
    public readonly string Home;
    readonly Process process;
    readonly List<string> lines = new List<string>();

    public GameProcess(string mode)
    {
        Home = Path.Combine(Path.GetTempPath(), "quiz-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Home);
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.exe");
        ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + mode);
        info.UseShellExecute = false;
        info.RedirectStandardInput = true;
        info.RedirectStandardOutput = true;
        info.EnvironmentVariables["HOME"] = Home;
        process = Process.Start(info);
        process.OutputDataReceived += (sender, e) =>
        {
            if (e.Data != null)
                lock (lines)
                    lines.Add(e.Data);
        };
        process.BeginOutputReadLine();
    }

    public static GameProcess Host()
    {
        return new GameProcess("host");
    }

    public static GameProcess Player()
    {
        return new GameProcess("player");
    }

    public string SavedFolder
    {
        get { return Path.Combine(Home, ".config", "unity3d", "quiz"); }
    }

    public bool QuitsWithin(int seconds)
    {
        return process.WaitForExit(seconds * 1000) && process.ExitCode == 0;
    }

    public void Send(params string[] commands)
    {
        foreach (string command in commands)
            process.StandardInput.WriteLine(command);
        process.StandardInput.Flush();
    }

    public string Log
    {
        get
        {
            lock (lines)
                return string.Join("\n", lines);
        }
    }

    public int Count(string text)
    {
        lock (lines)
            return lines.Count(line => line.Contains(text));
    }

    /// <summary>
    /// Waits until the printed output holds text on as many lines as times.
    /// </summary>
    public void WaitFor(string text, int times = 1)
    {
        Until(() => Count(text) >= times, 60, times + " x '" + text + "' in the output");
    }

    /// <summary>
    /// Shows the screen until it holds every text; returns the last screen shown.
    /// </summary>
    public string Screen(params string[] texts)
    {
        string screen = null;
        Until(() =>
        {
            screen = Show();
            return texts.All(screen.Contains);
        }, 60, string.Join(", ", texts) + " on the screen");
        return screen;
    }

    /// <summary>
    /// The scene's name and its active Texts, as the show command prints them.
    /// </summary>
    public string Show()
    {
        int start;
        lock (lines)
            start = lines.Count;
        Send("show");
        string screen = null;
        Until(() =>
        {
            lock (lines)
            {
                int at = lines.FindIndex(start, line => line.StartsWith("scene "));
                if (at < 0 || lines.FindIndex(at, line => line.Length == 0) < 0)
                    return false;
                screen = string.Join("\n", lines.Skip(at).TakeWhile(line => line.Length > 0));
                return true;
            }
        }, 10, "the screen");
        return screen;
    }

    void Until(Func<bool> condition, int seconds, string what)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > end)
                throw new TimeoutException("No " + what + " after " + seconds + " s; output:\n" + Log);
            Thread.Sleep(100);
        }
    }

    /// <summary>
    /// Writes a silent .wav song of one second.
    /// </summary>
    public static string Song(string folder, string name)
    {
        string path = Path.Combine(folder, name);
        using (WaveFileWriter writer = new WaveFileWriter(path, new WaveFormat(8000, 16, 1)))
            writer.Write(new byte[16000], 0, 16000);
        return path;
    }

    public void Dispose()
    {
        if (!process.HasExited)
            process.Kill();
        process.WaitForExit();
        if (Directory.Exists(Home))
            Directory.Delete(Home, true);
    }
}
