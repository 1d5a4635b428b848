using System.Collections.Generic;
using UnityEngine;

namespace PeldeLix.Tools.Extensions
{
    public static class UnityExtensions
    {
        /// <summary>
        /// The direct children of the object, in hierarchy order.
        /// </summary>
        public static List<GameObject> GetChilds(this GameObject gameObject)
        {
            List<GameObject> childs = new List<GameObject>();
            foreach (Transform child in gameObject.transform)
            {
                childs.Add(child.gameObject);
            }
            return childs;
        }

        /// <summary>
        /// False when the bundle has no asset of that name, or it is not a T.
        /// </summary>
        public static bool TryGetObject<T>(this AssetBundle bundle, string key, out T result) where T : Object
        {
            result = bundle.LoadAsset(key) as T;
            return result != null;
        }
    }
}
