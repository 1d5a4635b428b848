using RSG;
using PeldeLix.API.NET;
using PeldeLix.Tools.Unity;
using UnityEngine;

namespace PeldeLix.API
{
    /// <summary>
    /// Entry point of the SDK. Init reads StreamingAssets/PeldeLix.json the first time it succeeds
    /// and answers at once from then on.
    /// </summary>
    public class SDK
    {
        private static readonly object sync = new object();
        private static SDK _instance;

        public static SDK Instance
        {
            get
            {
                lock (sync)
                {
                    if (_instance == null)
                        _instance = new SDK();
                    return _instance;
                }
            }
        }

        public Settings Settings { get; private set; }

        public Media Media { get; } = new Media();

        private SDK()
        {
        }

        public IPromise<bool> Init()
        {
            MainThreadExecutor.Prepare();
            lock (sync)
            {
                if (Settings == null)
                    Settings = Settings.Load(Application.streamingAssetsPath + "/PeldeLix.json");
            }

            if (Settings == null)
                return Promise<bool>.Rejected(new PeldeLixError(ERROR_STATUS.UNKNOWN_ERROR, "StreamingAssets/PeldeLix.json is missing or invalid."));
            return Promise<bool>.Resolved(true);
        }
    }
}
