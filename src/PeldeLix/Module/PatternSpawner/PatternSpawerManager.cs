/*
 * Chooses a pattern scene for a value through FirstLaw and the PatternLister. It then loads that
 * scene at the position of the object tagged End and destroys the marker.
 */
using UnityEngine;
using PeldeLix.Tools.Unity;
using PeldeLix.Module.Notification;
using RSG;


namespace PeldeLix.Module.PatternSpawner {
    public class PatternSpawerManager : MonoBehaviour {
        [SerializeField] internal PatternLister patterns;
        [SerializeField] internal LAW_TYPE selectedLaw;
        [SerializeField] internal FirstLaw firstLaw;


        public SceneField GetFristLawPattern(float value) {
            int difficulty = firstLaw.GetRandomDifficulty(value);

            foreach (PatternLevelList levelList in patterns.Levels) {
                // The first level with the drawn difficulty is used. The result is null if no
                // level matches or the matching level has no patterns.
                if (levelList.Difficulty == difficulty) {
                    return levelList.GetRandomPattern();
                }
            }

            return null;
        }

        public IPromise<bool> SpawnFirstLawPattern(float value) {
            SceneField sceneToLoad = GetFristLawPattern(value);

            if (sceneToLoad == null) {
                // A missing pattern is returned as a rejected promise rather than thrown, so
                // callers handle it through the promise.
                return Promise<bool>.Rejected(new System.Exception("No Pattern founded."));
            }

            // Without an End marker, Vector3.zero is passed as the position.
            GameObject endMarker = GameObject.FindWithTag("End");
            Vector3 pos = Vector3.zero;
            if (endMarker != null) {
                pos = endMarker.transform.position;
                Destroy(endMarker);
            } else {
                Debug.LogWarning("No GameObject With End was founded.");
            }


            return ASceneController.LoadSceneAsync(sceneToLoad, pos);
        }
    }
}
