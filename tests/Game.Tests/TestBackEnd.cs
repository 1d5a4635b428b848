using System.IO;
using System.Net;
using System.Net.Sockets;
using StandIn.Engine;
using StandIn.Server;

namespace Game.Tests
{
    /// <summary>
    /// One back end stand-in per test run, on a free loopback port, and a StreamingAssets folder whose
    /// PeldeLix.json points the game at it (the SDK reads its settings once per process).
    /// </summary>
    public static class TestBackEnd
    {
        static BackEnd server;
        public static string Url { get; private set; }
        public static string AssetsDir { get; private set; }

        /// <summary>Starts the back end if needed and points the engine's StreamingAssets at it.</summary>
        public static void Use()
        {
            if (server == null)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                AssetsDir = Directory.CreateTempSubdirectory("assets").FullName;
                string game = Path.Combine(System.AppContext.BaseDirectory, "StreamingAssets");
                File.Copy(Path.Combine(game, "Translation.json"), Path.Combine(AssetsDir, "Translation.json"));
                File.WriteAllText(Path.Combine(AssetsDir, "PeldeLix.json"), File.ReadAllText(Path.Combine(game, "PeldeLix.json"))
                    .Replace("http://127.0.0.1:5088", Url));
                Restart();
            }
            Host.UseStreamingAssets(AssetsDir);
        }

        /// <summary>A new back end in place of the running one: its promotions start again from the first app.</summary>
        public static void Fresh()
        {
            Use();
            Stop();
            Restart();
        }

        /// <summary>Stops the back end, so requests meet a closed port until Restart.</summary>
        public static void Stop() => server.Dispose();

        /// <summary>A fresh back end on the same port: data files only, nothing kept from before.</summary>
        public static void Restart()
        {
            server = new BackEnd(Url + "/");
            server.Start();
        }
    }
}
