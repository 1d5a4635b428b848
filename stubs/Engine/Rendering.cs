// Stand-in for Unity's rendering components: Animator, ParticleSystem, renderers, Camera and TextMesh; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        // What the animation would show, for the host to print.
        public string LastTrigger { get; private set; }
        public List<string> TrueBools = new List<string>();

        /// <summary>
        /// Only the latest trigger name is kept and nothing consumes it, whereas Unity's Animator
        /// keeps a trigger set until a transition uses it or ResetTrigger clears it.
        /// </summary>
        public void SetTrigger(string name) => LastTrigger = name;
        public bool GetBool(string name) => TrueBools.Contains(name);

        public void SetBool(string name, bool value)
        {
            TrueBools.Remove(name);
            if (value) TrueBools.Add(name);
        }

        public void Rebind()
        {
            LastTrigger = null;
            TrueBools.Clear();
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play(bool withChildren = true) => Set(transform, true, withChildren);
        public void Stop(bool withChildren = true) => Set(transform, false, withChildren);

        static void Set(Transform t, bool playing, bool withChildren)
        {
            var system = t.GetComponent<ParticleSystem>();
            if (system != null) system.isPlaying = playing;
            if (withChildren)
                for (int i = 0; i < t.childCount; i++) Set(t.GetChild(i), playing, true);
        }
    }

    public class Renderer : Component
    {
        public string sortingLayerName = "Default";
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer { }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
    }
}
