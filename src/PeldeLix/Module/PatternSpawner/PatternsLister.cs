/*
 * Asset holding pattern scenes grouped by difficulty; each group returns one of its scenes at
 * random.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PeldeLix.Tools.Unity;

namespace PeldeLix.Module.PatternSpawner {
    public class PatternLister : ScriptableObject {
        [SerializeField] internal List<PatternLevelList> Levels;
    }

    [Serializable]
    internal class PatternLevelList {
        [SerializeField] internal int Difficulty;
        [SerializeField] internal List<SceneField> Patterns;

        internal SceneField GetRandomPattern() {
            if (Patterns.Count == 0) {
                return null;
            }

            // The int overload of Range excludes its max, so any index from 0 to Count-1 can be
            // drawn.
            return Patterns[UnityEngine.Random.Range(0, Patterns.Count)];
        }
    }
}
