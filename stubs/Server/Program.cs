// Stand-in for the studio's back end: the console start that serves it until Ctrl+C or the end of stdin.
using System;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading;

namespace StandIn.Server
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string url = null, data = BackEnd.DefaultDataDir, settings = null;
            for (int i = 0; i < args.Length; i += 2)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                if (args[i] == "--url" && value != null) url = value;
                else if (args[i] == "--data" && value != null) data = value;
                else if (args[i] == "--settings" && value != null) settings = value;
                else
                {
                    Console.Error.WriteLine("usage: Server [--url <url>] [--data <dir>] [--settings <PeldeLix.json>]");
                    return 2;
                }
            }

            if (url == null)
            {
                settings = settings ?? FindSettings();
                if (settings == null)
                {
                    Console.Error.WriteLine("src/StreamingAssets/PeldeLix.json not found here or above; give --settings or --url.");
                    return 2;
                }
                url = (string)JsonNode.Parse(File.ReadAllText(settings))["api_url"];
            }

            using (BackEnd backEnd = new BackEnd(url, data))
            {
                backEnd.Start();
                Console.WriteLine("Back end listening on " + backEnd.BaseUrl + " (data: " + Path.GetFullPath(data) + ")");

                ManualResetEventSlim stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
                stop.Wait();
            }
            return 0;
        }

        private static string FindSettings()
        {
            for (DirectoryInfo dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
            {
                string file = Path.Combine(dir.FullName, "src", "StreamingAssets", "PeldeLix.json");
                if (File.Exists(file))
                    return file;
            }
            return null;
        }
    }
}
