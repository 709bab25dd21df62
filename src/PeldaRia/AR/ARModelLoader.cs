/*
 * Loads the built-in biker prefabs from fixed Unity Resources paths. Resources.Load returns null
 * when no asset exists at a path.
 */
using System.Collections.Concurrent;
using PeldaRia.Utils;
using UnityEngine;

namespace PeldaRia.AR
{
    public static class ARModelLoader
    {
        private const string BikerMale = "Models/Biker/MaleSkeleton";
        private const string BikerTrainingMale = "Models/Biker/MaleSkeletonTraining";
        private const string BikerFemale = "Models/Biker/FemaleSkeleton";
        private const string BikerTrainingFemale = "Models/Biker/FemaleSkeletonTraining";
        private const string BikerTrainingBasicShadow = "Models/Biker/BasicRiderShadow";

        /// <summary>
        /// Each call goes to Resources.Load again. It returns the prefab asset itself, which
        /// callers instantiate rather than place in the scene directly.
        /// </summary>
        public static GameObject GetBikerMalePrefab()
        {
            return Resources.Load<GameObject>(BikerMale);
        }

        public static GameObject GetBikerMaleTrainingPrefab()
        {
            return Resources.Load<GameObject>(BikerTrainingMale);
        }

        public static GameObject GetBikerFemalePrefab()
        {
            return Resources.Load<GameObject>(BikerFemale);
        }

        public static GameObject GetBikerFemaleTrainingPrefab()
        {
            return Resources.Load<GameObject>(BikerTrainingFemale);
        }
        
        public static GameObject GetBikerBasicShadowPrefab()
        {
            return Resources.Load<GameObject>(BikerTrainingBasicShadow);
        }

        public static GameObject GetRunnerMaleTrainingPrefab()
        {
            return null;
        }

        public static GameObject GetRunnerFemaleTrainingPrefab()
        {
            return null;
        }
    }
}
