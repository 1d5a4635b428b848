// Stand-in for the Unity engine: scenes (SceneManager, Scene, LoadSceneMode) and the EventSystem selection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly int handle;
        internal Scene(int handle) { this.handle = handle; }
        internal SceneManager.Loaded Info
        {
            get
            {
                int h = handle;
                return SceneManager.loaded.FirstOrDefault(s => s.handle == h);
            }
        }
        public string name => Info?.name;

        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return Loop.objects.Where(g => !g.destroyed && g.transform.parent == null && g.sceneHandle == h).ToArray();
        }
    }

    public static class SceneManager
    {
        internal const int DontDestroyHandle = -1;
        internal class Loaded { public int handle, index; public string name; }
        class Registered { public int index; public string name; public Action build; }
        class Request { public Registered scene; public LoadSceneMode mode; public AsyncOperation op; }

        static readonly List<Registered> registered = new List<Registered>();
        internal static readonly List<Loaded> loaded = new List<Loaded>();
        static readonly List<Request> requests = new List<Request>();
        static int activeHandle, loadingHandle, lastHandle;

        // New objects belong to the scene being built, else to the active scene.
        internal static int CreationHandle => loadingHandle != 0 ? loadingHandle : activeHandle;

        internal static void Reset()
        {
            registered.Clear();
            requests.Clear();
            loaded.Clear();
            loadingHandle = 0;
            activeHandle = ++lastHandle;
            loaded.Add(new Loaded { handle = activeHandle, index = -1, name = "" });
        }

        internal static void Register(int index, string name, Action build) =>
            registered.Add(new Registered { index = index, name = name, build = build });

        public static Scene GetSceneByName(string name)
        {
            Loaded s = loaded.LastOrDefault(l => l.name == name);
            return new Scene(s?.handle ?? 0);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) =>
            Queue(registered.FirstOrDefault(r => r.index == sceneBuildIndex), "index " + sceneBuildIndex, mode, null);

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) =>
            Queue(registered.FirstOrDefault(r => r.name == sceneName), "'" + sceneName + "'", mode, null);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) =>
            Queue(registered.FirstOrDefault(r => r.index == sceneBuildIndex), "index " + sceneBuildIndex, mode, new AsyncOperation());

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) =>
            Queue(registered.FirstOrDefault(r => r.name == sceneName), "'" + sceneName + "'", mode, new AsyncOperation());

        // Loads happen at the start of the next frame, as Unity's do.
        static AsyncOperation Queue(Registered scene, string what, LoadSceneMode mode, AsyncOperation op)
        {
            if (scene == null)
            {
                Console.Error.WriteLine("Scene " + what + " couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            requests.Add(new Request { scene = scene, mode = mode, op = op });
            return op;
        }

        internal static void RunPending()
        {
            var list = requests.ToArray();
            requests.Clear();
            foreach (Request r in list)
            {
                if (r.mode == LoadSceneMode.Single)
                {
                    foreach (GameObject go in Loop.objects.ToArray())
                        if (go.transform.parent == null && go.sceneHandle != DontDestroyHandle) Loop.DestroyNow(go);
                    Loop.Sweep();
                    loaded.Clear();
                }
                var info = new Loaded { handle = ++lastHandle, index = r.scene.index, name = r.scene.name };
                loaded.Add(info);
                if (r.mode == LoadSceneMode.Single) activeHandle = info.handle;
                loadingHandle = info.handle;
                Loop.BeginDefer();
                try { r.scene.build(); }
                finally
                {
                    loadingHandle = 0;
                    Loop.EndDefer();
                }
                try { r.op?.Complete(); } catch (Exception e) { Loop.Report(e); }
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        /// <summary>
        /// Here current always holds one shared instance, even with no scene loaded; in Unity it
        /// stays null until an EventSystem component is enabled in a scene.
        /// </summary>
        public static EventSystem current { get; } = new EventSystem();
        public GameObject currentSelectedGameObject { get; internal set; }
    }
}
