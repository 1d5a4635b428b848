/*
 * Base for pooled components: Despawn returns the object to the shared PoolingManager.
 */
using UnityEngine;

namespace PeldeLix.Module.Pooling
{
    public abstract class PoolObject : MonoBehaviour
    {
        public void Despawn()
        {
            PoolingManager.Instance.Despawn(this);
        }

        public abstract void AfterSpawn();
        public abstract void BeforeDespawn();
    }
}
