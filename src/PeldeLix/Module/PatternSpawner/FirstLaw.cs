/*
 * Picks a random difficulty for a value. The value selects a band, and that band draws a
 * difficulty by weight. Both lists are serialized, so they can be set in the Unity inspector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RSG;
using PeldeLix.Tools.Unity;

namespace PeldeLix.Module.PatternSpawner {
    [Serializable]
    public class FirstLaw {
        [SerializeField] internal List<ProbabilitiesDefinition> DifficultyLevels;

        internal int GetRandomDifficulty(float value) {
            // With a single band, the value is ignored.
            if (DifficultyLevels.Count == 1) {
                return DifficultyLevels[0].GetRandomDifficulty();
            }
            // The first band, in list order, whose MaxValue exceeds the value wins. If no band
            // does, 0 is returned.
            foreach (ProbabilitiesDefinition pd in DifficultyLevels) {
                if (value < pd.MaxValue) {
                    return pd.GetRandomDifficulty();
                }
            }
            return 0;
        }
    }

    [Serializable]
    internal class ProbabilitiesDefinition {
        [SerializeField] internal float MaxValue;
        [SerializeField] internal List<ProbabiltyDefinition> Probabilities;

        internal int GetRandomDifficulty() {
            int sumWeights = 0;
            foreach (ProbabiltyDefinition pd in Probabilities) sumWeights += pd.Weight;


            // The max is exclusive for ints, so draws are 1..sum and each entry gets its weight.
            int randomWeightWanted = UnityEngine.Random.Range(1, sumWeights + 1);


            // Example: weights 3 and 1 give a draw from 1 to 4. Draws 1 to 3 choose the first
            // difficulty and 4 chooses the second.
            foreach (ProbabiltyDefinition pd in Probabilities) {
                randomWeightWanted -= pd.Weight;
                if (randomWeightWanted <= 0) {
                    return pd.Difficulty;
                }
            }

            return 0;
        }
    }

    [Serializable]
    internal class ProbabiltyDefinition {
        [SerializeField] internal int Difficulty;
        [SerializeField] internal int Weight;
    }
}
