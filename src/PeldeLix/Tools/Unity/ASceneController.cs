/*
 * Loads Unity scenes asynchronously behind RSG promises. Both public overloads go through Load,
 * which starts the operation and rejects at once when Unity returns no operation. Otherwise Load
 * runs a per-call callback on completion and then resolves true. The additive overload's callback
 * shifts every root object of the new scene by the given offset.
 */
using System;
using RSG;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PeldeLix.Tools.Unity
{
    public static class ASceneController
    {
        /// <summary>
        /// Replaces the open scenes; resolves once the load completes.
        /// </summary>
        public static IPromise<bool> LoadSceneAsync(string sceneName)
        {
            return Load(sceneName, LoadSceneMode.Single, () => { });
        }

        /// <summary>
        /// Adds the scene to the open ones and moves its root objects by position.
        /// </summary>
        public static IPromise<bool> LoadSceneAsync(SceneField scene, Vector3 position)
        {
            return Load(scene, LoadSceneMode.Additive, () =>
            {
                foreach (GameObject root in SceneManager.GetSceneByName(scene).GetRootGameObjects())
                {
                    root.transform.position += position;
                }
            });
        }

        static IPromise<bool> Load(string sceneName, LoadSceneMode mode, Action onLoaded)
        {
            AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName, mode);
            if (operation == null)
            {
                return Promise<bool>.Rejected(new Exception("Scene " + sceneName + " cannot be loaded."));
            }

            Promise<bool> promise = new Promise<bool>();
            // onLoaded runs before Resolve, so anything chained on the promise sees the scene's
            // roots already offset.
            operation.completed += op =>
            {
                onLoaded();
                promise.Resolve(true);
            };
            return promise;
        }
    }
}
