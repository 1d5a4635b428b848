/*
 * Reuses PoolObject instances through stacks keyed by type name, instantiating only when a stack
 * is empty. Awake registers the static Instance and starts one coroutine per configured prefab,
 * which prefills that prefab's pool by spawning and immediately despawning copies. Spawn pops from
 * the stack for typeof(T), while Despawn pushes onto the stack for the object's runtime type. An
 * object is therefore reused only when T is its exact runtime type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PeldeLix.Module.Pooling
{
    public class PoolingManager : MonoBehaviour
    {
        /// <summary>
        /// Parallel to numberNeeded: numberNeeded[i] is how many copies of prefabs[i] Awake
        /// prefills, so numberNeeded needs at least as many entries.
        /// </summary>
        [SerializeField]
        private List<PoolObject> prefabs;

        [SerializeField]
        private List<int> numberNeeded;

        /// <summary>
        /// Keyed by Type.ToString(). The dictionary is created by the first Spawn, and Despawn
        /// expects it to exist already.
        /// </summary>
        private Dictionary<string, Stack<PoolObject>> pools;



        /// <summary>
        /// Assigned in Awake, so PoolObject.Despawn depends on a manager having awoken; if several
        /// managers exist, the last one to wake is used.
        /// </summary>
        public static PoolingManager Instance { get; private set; }

        private void Awake()
        {
            Instance = this;

            for (int i = 0; i < prefabs.Count; i++)
            {
                StartCoroutine(LoadMultiple(prefabs[i], numberNeeded[i]));
            }
        }

        /// <summary>
        /// T is inferred as PoolObject here, so the pool lookup never matches and each iteration
        /// instantiates a new copy; Despawn then files it under its concrete type.
        /// </summary>
        private IEnumerator LoadMultiple(PoolObject poolObject, int number)
        {
            for(int i = 0; i < number; i++)
            {
                Spawn(poolObject).Despawn();

                // Creates one copy per frame rather than all of them at once.
                yield return new WaitForEndOfFrame();
            }
        }

        public T Spawn<T>() where T : PoolObject
        {
            return Spawn<T>(Vector3.zero, Quaternion.identity, transform);
        }

        public T Spawn<T>(Vector3 position) where T : PoolObject
        {
            return Spawn<T>(position, Quaternion.identity, transform);
        }

        public T Spawn<T>(Vector3 position, Quaternion rotation) where T : PoolObject
        {
            return Spawn<T>(position, rotation, transform);
        }

        /// <summary>
        /// Scans the prefabs in list order; when T is a base type shared by several prefabs, the
        /// first matching prefab is used. Returns null when none matches.
        /// </summary>
        public T Spawn<T>(Vector3 position, Quaternion rotation, Transform parent) where T : PoolObject
        {
            Type type = typeof(T);
            foreach (PoolObject prefab in prefabs)
            {
                if (type.IsAssignableFrom(prefab.GetType()))
                {
                    return Spawn(prefab as T, position, rotation, parent);
                }
            }

            Debug.LogError("This type was not specified in the editor. You should use Spawn<T>(T Object) function.");
            return null;
        }

        public T Spawn<T>(T Object) where T : PoolObject
        {
            return Spawn<T>(Object, Vector3.zero, Quaternion.identity, transform);
        }

        public T Spawn<T>(T Object, Vector3 position) where T : PoolObject
        {
            return Spawn<T>(Object, position, Quaternion.identity, transform);
        }

        public T Spawn<T>(T Object, Vector3 position, Quaternion rotation) where T : PoolObject
        {
            return Spawn<T>(Object, position, rotation, transform);
        }

        public T Spawn<T>(T Object, Vector3 position, Quaternion rotation, Transform parent) where T : PoolObject
        {
            if (pools == null)
            {
                pools = new Dictionary<string, Stack<PoolObject>>();
            }

            Stack<PoolObject> stack = null;
            Type objectType = typeof(T);
            if (pools.TryGetValue(objectType.ToString(), out stack) && stack.Count > 0)
            {
                T previousObject = null;
                // Entries that compare equal to null under Unity's overloaded ==, such as
                // destroyed objects, are dropped and the next entry is tried.
                while (previousObject == null && stack.Count > 0)
                {
                    previousObject = stack.Pop() as T;
                }

                if (previousObject != null)
                {
                    // Detaching first makes position and rotation world-space values, and
                    // reparenting keeps that world pose.
                    previousObject.transform.SetParent(null);
                    previousObject.transform.position = position;
                    previousObject.transform.rotation = rotation;
                    previousObject.transform.SetParent(parent);

                    previousObject.AfterSpawn();
                    return previousObject;
                }
            }

            // Reached when the stack is missing, empty or held only dropped entries; Object must
            // then be a valid template.
            T newObject = Instantiate<T>(Object, position, rotation, parent);

            newObject.AfterSpawn();

            return newObject;
        }

        /// <summary>
        /// A null object is ignored. Otherwise BeforeDespawn runs, and then the object is stacked
        /// for reuse by a Spawn whose T matches its runtime type.
        /// </summary>
        public void Despawn(PoolObject Object)
        {
            if (Object == null)
            {
                return;
            }

            string objectType = Object.GetType().ToString();
            Stack<PoolObject> stack = null;
            if (!pools.TryGetValue(objectType, out stack))
            {
                stack = new Stack<PoolObject>();
                pools.Add(objectType, stack);
            }

            Object.BeforeDespawn();
            stack.Push(Object);
        }
    }
}
