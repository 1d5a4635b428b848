/*
 * Saves a single no-ads flag as a SaveModule under the key "noads". Assigning NoAds does not save
 * it; the value is written only when Cache runs.
 */
using PeldeLix.Libs.JSON;
using PeldeLix.Module.Cache;

namespace PeldeLix.Module.SaveModule
{
    public class IAPModule:SaveModule
    {
        public bool NoAds;

        public IAPModule() : base(-1, TIME_UNIT.Seconds, false)
        {
        }

        public override void Init(JSONObject json)
        {
            NoAds = json["noads"].AsBool;
        }

        public override JSONObject ToJSON()
        {
            return new JSONObject {
                { "noads", NoAds }
            };
        }

        public override void Reset()
        {
            base.Reset();
            NoAds = false;
        }
    }
}
