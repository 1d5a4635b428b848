using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using PeldeLix.Libs.JSON;
using RSG;
using UnityEngine;

namespace PeldeLix.API.NET
{
    /// <summary>
    /// Posts JSON to the back end. The promise settles on the thread that received the answer,
    /// not on the main thread.
    /// </summary>
    public static class Request
    {
        private static readonly string PLAYER_KEY = "PeldeLix_player_id";

        internal static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>
        /// The body is data plus "app_slug" and, with withPlayer, "player_id". Any JSON object
        /// answered resolves, whatever its success flag; anything else rejects with NETWORK_ERROR.
        /// </summary>
        public static IPromise<APIResponse> Post(string route, JSONObject data = null, bool withPlayer = false)
        {
            Promise<APIResponse> promise = new Promise<APIResponse>();
            SDK.Instance.Init()
                .Then(ready => Send(route, data, withPlayer, promise))
                .Catch(error => promise.Reject(error));
            return promise;
        }

        private static void Send(string route, JSONObject data, bool withPlayer, Promise<APIResponse> promise)
        {
            JSONObject body = new JSONObject();
            if (data != null)
            {
                foreach (string key in data.Keys)
                    body.Add(key, data[key]);
            }
            body.Add("app_slug", SDK.Instance.Settings.AppSlug);
            if (withPlayer)
                body.Add("player_id", GetPlayerId());

            string url = SDK.Instance.Settings.ApiUrl + route;
            Task.Run(() => PostText(url, body.ToString())).ContinueWith(task =>
            {
                JSONObject json = task.IsCompletedSuccessfully ? JSON.Parse(task.Result)?.AsObject : null;
                if (json == null)
                    promise.Reject(Failure(task, "POST " + url));
                else
                    promise.Resolve(new APIResponse(json));
            });
        }

        private static async Task<string> PostText(string url, string body)
        {
            using (HttpResponseMessage answer = await Client.PostAsync(url, new StringContent(body, Encoding.UTF8, "application/json")))
            {
                return await answer.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// The network error a finished request stands for: its exception, a timeout, or an answer
        /// that is not a JSON object.
        /// </summary>
        internal static PeldeLixError Failure(Task task, string request)
        {
            Exception error = task.Exception?.GetBaseException();
            string reason = error != null ? error.Message : task.IsCanceled ? "no answer in time" : "the answer is not a JSON object";
            return new PeldeLixError(ERROR_STATUS.NETWORK_ERROR, request + ": " + reason);
        }

        /// <summary>
        /// Made and saved on first use, then kept in PlayerPrefs.
        /// </summary>
        private static string GetPlayerId()
        {
            if (!PlayerPrefs.HasKey(PLAYER_KEY))
            {
                PlayerPrefs.SetString(PLAYER_KEY, Guid.NewGuid().ToString());
                PlayerPrefs.Save();
            }
            return PlayerPrefs.GetString(PLAYER_KEY);
        }
    }
}
