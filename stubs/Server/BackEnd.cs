// Stand-in for the studio's back end: ranks, hub, cross-promotion and online shop routes over HTTP, from the data files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace StandIn.Server
{
    /// <summary>
    /// Answers POSTed JSON with {"success": true, "data": ...} or {"success": false, "error": ...}
    /// and serves GET /media/&lt;file&gt;. Scores, wallets and ownership live in memory.
    /// </summary>
    public sealed class BackEnd : IDisposable
    {
        /// <summary>The data folder copied beside the built assembly (also beside a test assembly that references this project).</summary>
        public static string DefaultDataDir => Path.Combine(AppContext.BaseDirectory, "backend-data");

        public string BaseUrl { get; private set; }

        private const int PageSize = 10;
        private static readonly JsonSerializerOptions Plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private readonly HttpListener listener = new HttpListener();
        private readonly string basePath, mediaDir;
        private readonly object gate = new object();
        private readonly List<JsonObject> apps, categories;
        private readonly JsonObject players, friends;
        private readonly int startCoins;
        private readonly Dictionary<string, Score> scores = new Dictionary<string, Score>();
        private readonly Dictionary<string, int> wallets = new Dictionary<string, int>();
        private readonly Dictionary<string, Owned> owned = new Dictionary<string, Owned>();
        private readonly Dictionary<string, int> promotionCalls = new Dictionary<string, int>();
        private long sequence;

        private sealed class Score { public string App, Player; public int Game, Best; public long Seq; }
        private sealed class Owned { public int Quantity; public bool Activated; }

        public BackEnd(string baseUrl, string dataDir = null)
        {
            BaseUrl = baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/";
            basePath = new Uri(BaseUrl).AbsolutePath;
            dataDir = dataDir ?? DefaultDataDir;
            mediaDir = Path.Combine(dataDir, "media");

            JsonObject appData = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "apps.json"))).AsObject();
            apps = appData["apps"].AsArray().Select(n => n.AsObject()).ToList();
            players = appData["players"] as JsonObject ?? new JsonObject();
            friends = appData["friends"] as JsonObject ?? new JsonObject();
            foreach (JsonNode s in appData["scores"] as JsonArray ?? new JsonArray())
                AddScore(Str(s, "app"), (int)(Num(s, "game_id") ?? -1), Str(s, "player"), (int)Num(s, "score"));

            JsonObject shopData = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "products.json"))).AsObject();
            startCoins = (int)(Num(shopData, "start_coins") ?? 0);
            categories = shopData["categories"].AsArray().Select(n => n.AsObject()).ToList();

            listener.Prefixes.Add(BaseUrl);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    Task.Run(() => Serve(context));
                }
            });
        }

        public void Stop()
        {
            if (listener.IsListening) listener.Stop();
        }

        public void Dispose()
        {
            Stop();
            listener.Close();
        }

        private void Serve(HttpListenerContext context)
        {
            try
            {
                HttpListenerRequest request = context.Request;
                string path = request.Url.AbsolutePath;
                string route = path.StartsWith(basePath) ? "/" + path.Substring(basePath.Length) : path;
                if (request.HttpMethod == "GET" && route.StartsWith("/media/"))
                {
                    ServeMedia(context, Uri.UnescapeDataString(route.Substring("/media/".Length)));
                    return;
                }

                JsonObject answer;
                try
                {
                    if (request.HttpMethod != "POST")
                        throw Fail("only POST is answered here");
                    string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                    JsonObject sent = (body.Trim().Length == 0 ? new JsonObject() : JsonNode.Parse(body)) as JsonObject;
                    if (sent == null)
                        throw Fail("the body must be a JSON object");
                    JsonObject data;
                    lock (gate)
                        data = Handle(route, sent);
                    answer = new JsonObject { ["success"] = true, ["data"] = data };
                }
                catch (Exception e)
                {
                    answer = new JsonObject { ["success"] = false, ["error"] = e.Message };
                }
                Write(context, 200, "application/json", Encoding.UTF8.GetBytes(answer.ToJsonString(Plain)));
            }
            catch (Exception)
            {
                // The caller went away; nothing left to answer.
            }
        }

        private void ServeMedia(HttpListenerContext context, string name)
        {
            string file = Path.Combine(mediaDir, Path.GetFileName(name));
            if (name.Length == 0 || name != Path.GetFileName(name) || !File.Exists(file))
            {
                Write(context, 404, "text/plain", Encoding.UTF8.GetBytes("no such media: " + name));
                return;
            }
            string type = file.EndsWith(".png") ? "image/png" : file.EndsWith(".zip") ? "application/zip" : "application/octet-stream";
            Write(context, 200, type, File.ReadAllBytes(file));
        }

        private static void Write(HttpListenerContext context, int status, string type, byte[] bytes)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private JsonObject Handle(string route, JsonObject sent)
        {
            string slug = Str(sent, "app_slug");
            JsonObject app = apps.FirstOrDefault(a => Str(a, "slug") == slug);
            if (app == null)
                throw Fail("unknown app_slug: " + slug);

            switch (route)
            {
                case "/score/send": return SendScore(app, sent);
                case "/score/get/ranks":
                case "/score/get/ranks/global": return GetRanks(slug, sent, false);
                case "/score/get/ranks/friends": return GetRanks(slug, sent, true);
                case "/application/get/hub": return GetHub(sent);
                case "/cross_promotion/application/get": return GetPromotion(slug, sent);
            }
            if (route.StartsWith("/shop/product/"))
                return Shop(route.Substring("/shop/product/".Length), sent);
            throw Fail("unknown route: " + route);
        }

        // ---- Ranks ----

        private JsonObject SendScore(JsonObject app, JsonObject sent)
        {
            string player = PlayerId(sent);
            double score = Num(sent, "score") ?? throw Fail("score is missing");
            double timestamp = Num(sent, "timestamp") ?? throw Fail("timestamp is missing");
            string secret = Str(app, "secret") ?? throw Fail("this app has no secret to check scores with");
            string message = ((int)score).ToString(CultureInfo.InvariantCulture) + ":" + ((long)timestamp).ToString(CultureInfo.InvariantCulture);
            string expected = Convert.ToHexStringLower(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(message)));
            if (score != Math.Floor(score) || Str(sent, "scoreKey") != expected)
                throw Fail("wrong scoreKey");

            string slug = Str(app, "slug");
            int game = GameId(sent);
            AddScore(slug, game, player, (int)score);
            List<Score> list = Sorted(slug, game, null);
            return new JsonObject { ["ranks"] = new JsonArray(), ["my_rank"] = RankJson(list, list.FindIndex(s => s.Player == player)) };
        }

        private JsonObject GetRanks(string slug, JsonObject sent, bool friendsOnly)
        {
            string player = PlayerId(sent);
            HashSet<string> only = null;
            if (friendsOnly)
            {
                only = new HashSet<string> { player };
                foreach (JsonNode f in friends[player] as JsonArray ?? new JsonArray())
                    only.Add((string)f);
            }
            List<Score> list = Sorted(slug, GameId(sent), only);

            int start = 0;
            string startIndex = Str(sent, "startIndex");
            if (startIndex != null)
            {
                if (!int.TryParse(startIndex, NumberStyles.Integer, CultureInfo.InvariantCulture, out int last) || last < -1)
                    throw Fail("startIndex is not a page_index: " + startIndex);
                start = last + 1;
            }

            JsonArray ranks = new JsonArray();
            for (int i = start; i < list.Count && i < start + PageSize; i++)
                ranks.Add(RankJson(list, i));
            JsonObject data = new JsonObject { ["ranks"] = ranks };
            int mine = list.FindIndex(s => s.Player == player);
            if (mine >= 0)
                data["my_rank"] = RankJson(list, mine);
            return data;
        }

        private void AddScore(string slug, int game, string player, int score)
        {
            string key = slug + "|" + game + "|" + player;
            if (scores.TryGetValue(key, out Score old) && old.Best >= score)
                return;
            scores[key] = new Score { App = slug, Game = game, Player = player, Best = score, Seq = ++sequence };
        }

        private List<Score> Sorted(string slug, int game, HashSet<string> only)
        {
            return scores.Values.Where(s => s.App == slug && s.Game == game && (only == null || only.Contains(s.Player)))
                .OrderByDescending(s => s.Best).ThenBy(s => s.Seq).ToList();
        }

        private JsonObject RankJson(List<Score> list, int index)
        {
            Score s = list[index];
            string name = Str(players, s.Player) ?? "Player-" + s.Player.Substring(0, Math.Min(6, s.Player.Length));
            return new JsonObject
            {
                ["user_id"] = s.Player, ["username"] = name, ["best_score"] = s.Best, ["rank"] = index + 1,
                ["page_index"] = index.ToString(CultureInfo.InvariantCulture)
            };
        }

        private static int GameId(JsonObject sent) => (int)(Num(sent, "gameID") ?? -1);

        // ---- Hub and cross-promotion ----

        private JsonObject GetHub(JsonObject sent)
        {
            string prefix = Str(sent, "prefix") ?? throw Fail("prefix is missing");
            JsonArray list = new JsonArray();
            foreach (JsonObject app in apps)
                if (string.Equals(Str(app, "hub"), prefix, StringComparison.OrdinalIgnoreCase))
                    list.Add(AppJson(app, list.Count));
            return new JsonObject { ["applications"] = list };
        }

        private JsonObject GetPromotion(string slug, JsonObject sent)
        {
            string text = Str(sent, "supported_formats") ?? throw Fail("supported_formats is missing");
            List<string> formats = (JsonNode.Parse(text) as JsonArray ?? throw Fail("supported_formats is not a JSON array"))
                .Select(f => (string)f).ToList();
            List<JsonObject> candidates = apps.Where(a => Str(a, "slug") != slug
                && formats.Any(f => (a["medias"] as JsonObject)?[f] != null)).ToList();
            if (candidates.Count == 0)
                throw Fail("no application to promote in " + string.Join(", ", formats));

            string key = slug + "|" + string.Join(",", formats);
            promotionCalls.TryGetValue(key, out int calls);
            promotionCalls[key] = calls + 1;
            JsonObject chosen = candidates[calls % candidates.Count];
            return new JsonObject { ["application"] = AppJson(chosen, apps.IndexOf(chosen)) };
        }

        private JsonObject AppJson(JsonObject app, int index)
        {
            JsonObject medias = new JsonObject();
            foreach (KeyValuePair<string, JsonNode> m in app["medias"] as JsonObject ?? new JsonObject())
                medias[m.Key] = new JsonObject
                {
                    ["url"] = MediaUrl(Str(m.Value, "file")), ["width"] = m.Value["width"]?.DeepClone(), ["height"] = m.Value["height"]?.DeepClone()
                };
            return new JsonObject
            {
                ["name"] = Str(app, "name"), ["slug"] = Str(app, "slug"),
                ["page_index"] = index.ToString(CultureInfo.InvariantCulture),
                ["icon_url"] = MediaUrl(Str(app, "icon")),
                ["organization"] = app["organization"]?.DeepClone(),
                ["cross_promotion"] = new JsonObject { ["links"] = app["links"]?.DeepClone(), ["medias"] = medias }
            };
        }

        // ---- Online shop ----

        private JsonObject Shop(string action, JsonObject sent)
        {
            string player = PlayerId(sent);
            switch (action)
            {
                case "get/all": return new JsonObject { ["products"] = Grouped(null, (c, p) => true) };
                case "get/all/ownership": return new JsonObject { ["products"] = Grouped(player, (c, p) => true) };
                case "get/mine": return new JsonObject { ["products"] = Grouped(player, (c, p) => Quantity(player, c, p) > 0) };
                case "get/one":
                {
                    JsonObject category = Category(sent);
                    return new JsonObject { ["product"] = ProductJson(category, Product(category, sent), player) };
                }
                case "get/category": return InCategory(player, sent, (c, p) => true);
                case "get/category/level":
                {
                    int level = (int)(Num(sent, "level") ?? throw Fail("level is missing"));
                    return InCategory(player, sent, (c, p) => (int)(Num(p, "level") ?? 0) == level);
                }
                case "get/mine/category": return InCategory(player, sent, (c, p) => Quantity(player, c, p) > 0);
                case "get/mine/category/activated": return InCategory(player, sent, (c, p) => Own(player, c, p, false)?.Activated == true);
                case "buy": return Buy(player, sent);
                case "activate":
                {
                    JsonObject category = Category(sent);
                    JsonObject product = Product(category, sent);
                    Owned own = Own(player, category, product, false);
                    if (own == null || own.Quantity <= 0)
                        throw Fail("product not owned");
                    foreach (JsonNode other in category["products"].AsArray())
                    {
                        Owned o = Own(player, category, other.AsObject(), false);
                        if (o != null)
                            o.Activated = false;
                    }
                    own.Activated = true;
                    return ShopResult(category, product, player);
                }
                case "use":
                {
                    JsonObject category = Category(sent);
                    JsonObject product = Product(category, sent);
                    Owned own = Own(player, category, product, false);
                    if (own == null || own.Quantity <= 0)
                        throw Fail("none left to use");
                    own.Quantity--;
                    own.Activated = own.Activated && own.Quantity > 0;
                    return ShopResult(category, product, player);
                }
            }
            throw Fail("unknown route: /shop/product/" + action);
        }

        private JsonObject Buy(string player, JsonObject sent)
        {
            JsonObject category = Category(sent);
            JsonObject product = Product(category, sent);
            int quantity = (int)(Num(sent, "quantity") ?? 1);
            if (quantity < 1)
                throw Fail("quantity must be at least 1");
            string currency = Str(sent, "currency");
            if (currency == "premium")
                throw Fail("payment required");
            if (currency != "coins")
                throw Fail("unknown currency: " + currency);

            int cost = (int)(Num(product, "price_coins") ?? 0) * quantity;
            int coins = Coins(player);
            if (cost > coins)
                throw Fail("not enough coins: " + cost + " needed, " + coins + " left");
            wallets[player] = coins - cost;
            Own(player, category, product, true).Quantity += quantity;
            return ShopResult(category, product, player);
        }

        private JsonObject ShopResult(JsonObject category, JsonObject product, string player) =>
            new JsonObject { ["product"] = ProductJson(category, product, player), ["coins"] = Coins(player) };

        private JsonObject Grouped(string player, Func<JsonObject, JsonObject, bool> keep)
        {
            JsonObject groups = new JsonObject();
            foreach (JsonObject category in categories)
            {
                JsonArray list = Products(category, player, keep);
                if (list.Count > 0)
                    groups[Str(category, "id")] = list;
            }
            return groups;
        }

        private JsonObject InCategory(string player, JsonObject sent, Func<JsonObject, JsonObject, bool> keep) =>
            new JsonObject { ["product"] = Products(Category(sent), player, keep) };

        private JsonArray Products(JsonObject category, string player, Func<JsonObject, JsonObject, bool> keep)
        {
            JsonArray list = new JsonArray();
            foreach (JsonNode p in category["products"].AsArray())
                if (keep(category, p.AsObject()))
                    list.Add(ProductJson(category, p.AsObject(), player));
            return list;
        }

        private JsonObject ProductJson(JsonObject category, JsonObject product, string player)
        {
            string id = Str(product, "product_id");
            JsonObject json = new JsonObject { ["category_id"] = Str(category, "id"), ["product_id"] = id };
            foreach (string key in new[] { "level", "promotion", "name_locale", "name", "price_coins", "price_app" })
                json[key] = product[key]?.DeepClone();
            json["icon_url"] = MediaUrl(Str(product, "icon"));
            json["assets"] = new JsonObject { [id + "_android"] = new JsonObject { ["assetbundle"] = MediaUrl(Str(product, "bundle")) } };
            json["category"] = new JsonObject { ["id"] = Str(category, "id"), ["name"] = Str(category, "name") };
            if (player != null)
            {
                Owned own = Own(player, category, product, false);
                json["quantity"] = own?.Quantity ?? 0;
                json["activated"] = own?.Activated ?? false;
            }
            return json;
        }

        private JsonObject Category(JsonObject sent)
        {
            string id = Str(sent, "category_id");
            return categories.FirstOrDefault(c => Str(c, "id") == id) ?? throw Fail("unknown category_id: " + id);
        }

        private static JsonObject Product(JsonObject category, JsonObject sent)
        {
            string id = Str(sent, "product_id");
            return category["products"].AsArray().Select(p => p.AsObject()).FirstOrDefault(p => Str(p, "product_id") == id)
                ?? throw Fail("unknown product_id: " + id);
        }

        private Owned Own(string player, JsonObject category, JsonObject product, bool create)
        {
            string key = player + "|" + Str(category, "id") + "|" + Str(product, "product_id");
            if (!owned.TryGetValue(key, out Owned own) && create)
                owned[key] = own = new Owned();
            return own;
        }

        private int Quantity(string player, JsonObject category, JsonObject product) => Own(player, category, product, false)?.Quantity ?? 0;

        private int Coins(string player) => wallets.TryGetValue(player, out int coins) ? coins : startCoins;

        // ---- Helpers ----

        private string MediaUrl(string file) => file == null ? null : BaseUrl + "media/" + Uri.EscapeDataString(file);

        private static string PlayerId(JsonObject sent) => Str(sent, "player_id") ?? throw Fail("player_id is missing");

        private static string Str(JsonNode node, string key)
        {
            JsonNode value = node?[key];
            if (value == null)
                return null;
            return value is JsonValue v && v.TryGetValue(out string s) ? s : value.ToJsonString();
        }

        private static double? Num(JsonNode node, string key)
        {
            if (node?[key] is not JsonValue v)
                return null;
            if (v.TryGetValue(out double d))
                return d;
            if (v.TryGetValue(out string s) && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return d;
            return null;
        }

        private static Exception Fail(string message) => new InvalidOperationException(message);
    }
}
