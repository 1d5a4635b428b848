using System;
using System.Threading.Tasks;
using PeldeLix.API.NET;
using PeldeLix.Tools.Unity;
using RSG;
using UnityEngine;

namespace PeldeLix.API
{
    /// <summary>
    /// Downloads run off the main thread; the asset is built and the promise settled on the main
    /// thread, in the next Update.
    /// </summary>
    public class Media
    {
        public IPromise<Sprite> DownloadSprite(string url)
        {
            return Download(url, bytes =>
            {
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(bytes);
                return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            });
        }

        public IPromise<AssetBundle> DownloadAssetBundle(string url)
        {
            return Download(url, AssetBundle.LoadFromMemory);
        }

        private static IPromise<T> Download<T>(string url, Func<byte[], T> build)
        {
            Promise<T> promise = new Promise<T>();
            MainThreadExecutor.Prepare();
            Task.Run(() => Request.Client.GetByteArrayAsync(url)).ContinueWith(task =>
                MainThreadExecutor.executeInUpdate(() =>
                {
                    if (task.IsCompletedSuccessfully)
                        promise.Resolve(build(task.Result));
                    else
                        promise.Reject(Request.Failure(task, "GET " + url));
                }));
            return promise;
        }
    }
}
