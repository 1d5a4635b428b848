using System;
using UnityEngine;

namespace PeldeLix.Tools.Unity
{
    /// <summary>
    /// A scene picked in the Inspector, kept by name so it can be loaded at runtime.
    /// </summary>
    [Serializable]
    public class SceneField
    {
        [SerializeField] private string sceneName;

        public string SceneName
        {
            get { return sceneName; }
        }

        public static implicit operator string(SceneField sceneField)
        {
            return sceneField.SceneName;
        }
    }
}
