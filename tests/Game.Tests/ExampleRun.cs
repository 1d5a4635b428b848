using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Game.Tests
{
    /// <summary>
    /// Starts the game as a player does (the example, its own process) with a script of commands,
    /// against the test back end; returns what it printed, then what it reported on stderr.
    /// </summary>
    public static class ExampleRun
    {
        public static string Run(string data, string script, params string[] args)
        {
            TestBackEnd.Use();
            ProcessStartInfo start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            };
            foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Example.dll"), "--assets", TestBackEnd.AssetsDir })
                start.ArgumentList.Add(arg);
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            start.Environment["GAME_DATA"] = data;
            using (Process game = Process.Start(start))
            {
                Task<string> output = game.StandardOutput.ReadToEndAsync(), errors = game.StandardError.ReadToEndAsync();
                game.StandardInput.Write(script + "\nquit\n");
                game.StandardInput.Close();
                if (!game.WaitForExit(120000))
                    game.Kill();
                return output.Result + errors.Result;
            }
        }

        /// <summary>A new player's save folder.</summary>
        public static string NewData() => Directory.CreateTempSubdirectory("game-data").FullName;

        /// <summary>The player's saved PlayerPrefs.</summary>
        public static JsonObject Prefs(string data) =>
            JsonNode.Parse(File.ReadAllText(Path.Combine(data, "playerprefs.json"))).AsObject();

        public static void WritePrefs(string data, JsonObject prefs) =>
            File.WriteAllText(Path.Combine(data, "playerprefs.json"), prefs.ToJsonString());

        /// <summary>A value as the game's DataCache keeps it in PlayerPrefs, kept for ever.</summary>
        public static string Cached(string json) =>
            new JsonObject { ["data"] = "[" + json + "]", ["date"] = 0, ["lifetime"] = -1 }.ToJsonString();

        /// <summary>A remote settings file with these values.</summary>
        public static string Remote(string json)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, json);
            return file;
        }

        /// <summary>What the back end ranks as the player's best score, null when it has none.</summary>
        public static int? BestOnBackEnd(string player)
        {
            string body = "{\"app_slug\": \"mushroom-dive\", \"player_id\": \"" + player + "\"}";
            using (HttpClient client = new HttpClient())
            {
                string answer = client.PostAsync(TestBackEnd.Url + "/score/get/ranks/global", new StringContent(body, Encoding.UTF8, "application/json"))
                    .Result.Content.ReadAsStringAsync().Result;
                return (int?)JsonNode.Parse(answer)["data"]["my_rank"]?["best_score"];
            }
        }

        /// <summary>What the last command left shown (and the stderr report after it).</summary>
        public static string Last(string output) => output.Substring(output.LastIndexOf("\n@ ", StringComparison.Ordinal));
    }
}
