// Does Unity's part for the game: builds its scenes, runs the frames, feeds taps and clicks.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using StandIn.Engine;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Main reads its options, configures Host, registers the two scene builders, loads scene 0, runs
/// 60 frames and prints the view. After that it runs one stdin command per line and prints the view
/// again after each one. Run steps frames one at a time, and before each frame it waits while HTTP
/// requests counted by HttpWatch are still in flight. HttpWatch only adjusts the shared inFlight
/// counter, and Run only reads it.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string remote = null;
        int seed = 0;
        // Options come in name and value pairs; an unknown name, a missing value or a non-integer
        // seed prints the usage line and exits with 2.
        for (int i = 0; i < args.Length; i += 2)
        {
            string value = i + 1 < args.Length ? args[i + 1] : null;
            if (args[i] == "--assets" && value != null) Host.UseStreamingAssets(value);
            else if (args[i] == "--remote" && value != null) remote = value;
            else if (args[i] != "--seed" || !int.TryParse(value, out seed))
            {
                Console.Error.WriteLine("usage: Example [--assets <dir>] [--remote <file>] [--seed <n>]  (commands on stdin)");
                return 2;
            }
        }

        Host.UseRemoteSettings(remote ?? FindRemoteSettings());
        // Reset runs before Seed and the scene registrations, so those settings are applied to the
        // fresh state.
        Host.Reset();
        Host.Seed(seed);
        Version version = typeof(GameController).Assembly.GetName().Version;
        // The version string keeps three parts of the assembly version, such as 1.2.3.
        Host.SetVersion(version.Major + "." + version.Minor + "." + version.Build, "com.peldelix.mushroomdive");
        Host.RegisterScene(0, "Game", GameScene.Build);
        Host.RegisterScene(1, "PeldeLixHub-Landscape", HubScene.Build);
        // This subscribes before the first scene loads, so requests made during loading are
        // counted too.
        DiagnosticListener.AllListeners.Subscribe(new HttpWatch());

        SceneManager.LoadScene(0);
        Run(60);
        View.Print(Console.Out);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Split('#')[0].Trim();   // "#" starts a comment
            // The line is split at most once, so an argument containing spaces reaches click
            // whole; it is trimmed below.
            string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            Console.WriteLine("> " + line);
            if (words[0] == "quit") break;
            // An unknown or incomplete command prints the help line, and the view is still printed
            // after it.
            if (!Command(words[0], words.Length > 1 ? words[1].Trim() : null)) Console.WriteLine("? commands: tap | click <name> | wait <seconds> | quit");
            View.Print(Console.Out);
        }
        PlayerPrefs.Save();   // as the player does on quit
        return 0;
    }

    static bool Command(string verb, string arg)
    {
        switch (verb)
        {
            case "tap":
                Host.Press();
                Run(1);
                return true;
            case "click" when arg != null:
                // A name that Host.Click rejects prints the exception's message, and no frame is
                // run.
                try { Host.Click(arg); }
                catch (ArgumentException e) { Console.WriteLine("? " + e.Message); return true; }
                Run(1);
                return true;
            case "wait" when float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                // At 60 frames per second, 0.5 seconds gives 30 frames; the 1e-4 keeps float error
                // from turning 1 second into 61 frames, and zero or negative seconds run no frames
                // at all.
                Run((int)Math.Ceiling(seconds * 60 - 1e-4));
                return true;
        }
        return false;
    }

    // The default remote settings: stubs/remote-settings.json from here upwards, else beside the program.
    static string FindRemoteSettings()
    {
        // The search goes from the current directory up to the filesystem root before it falls
        // back to the program's directory.
        for (DirectoryInfo dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
        {
            string file = Path.Combine(dir.FullName, "stubs", "remote-settings.json");
            if (File.Exists(file)) return file;
        }
        return Path.Combine(AppContext.BaseDirectory, "remote-settings.json");
    }

    // Network answers come on worker threads in real time: before each frame, requests in flight
    // are given up to 5 s to end, and then a moment for their callbacks to land.
    static int inFlight;

    static void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            Stopwatch clock = Stopwatch.StartNew();
            bool waited = false;
            // The wait covers both counted requests and queued thread-pool work, and it gives up
            // after 5000 ms so that a hung request cannot stop the frames.
            while ((Volatile.Read(ref inFlight) > 0 || ThreadPool.PendingWorkItemCount > 0) && clock.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(1);
                waited = true;
            }
            // The extra 5 ms only happens when there was something to wait for.
            if (waited) Thread.Sleep(5);
            Host.Frames(1);
        }
    }

    /// <summary>
    /// It watches every DiagnosticListener and subscribes only to the HTTP handler's one, then
    /// counts each request start and stop.
    /// </summary>
    sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            // Interlocked is used because these events arrive on worker threads while Run reads
            // the count on the main thread.
            if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref inFlight);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref inFlight);
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }
}
