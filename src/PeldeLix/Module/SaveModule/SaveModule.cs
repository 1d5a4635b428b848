/*
 * Base for persisted game-state pieces: subclasses convert themselves to and from JSON, and the
 * base passes the lifetime, time unit and keep-on-logout settings to DataCache on each Cache.
 * Restore resets state before Init applies a cached entry; a missing entry leaves current state
 * untouched.
 */
using PeldeLix.Libs.JSON;
using PeldeLix.Module.Cache;

namespace PeldeLix.Module.SaveModule
{
    public abstract class SaveModule : JSONBasedClass
    {
        private long Lifetime;
        private TIME_UNIT TimeUnit;
        private bool KeepOnLogout;

        protected SaveModule(long lifetime, TIME_UNIT timeUnit, bool keepOnLogout) : base()
        {
            Lifetime = lifetime;
            TimeUnit = timeUnit;
            KeepOnLogout = keepOnLogout;

            // This virtual call runs a subclass's Reset before that subclass's constructor body,
            // so overrides must not depend on anything that body sets.
            Reset();
        }

        public virtual void Reset()
        {
        }

        protected void Save()
        {
            // The module holds no key of its own, so saving goes through PlayerSaves.Instance.
            PlayerSaves.Instance.Cache(this);
        }

        public void Restore(string key, bool forceReset)
        {
            JSONObject json = DataCache.GetJSONObject(key, forceReset);
            if (json == null)
            {
                return;
            }

            Reset();
            Init(json);
        }

        public void Cache(string key)
        {
            DataCache.CacheJSONObject(ToJSON(), key, Lifetime, TimeUnit, KeepOnLogout);
        }

        public abstract void Init(JSONObject json);

        public abstract JSONObject ToJSON();
    }
}
