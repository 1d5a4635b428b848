/*
 * Describes one promotion image: its URL and pixel size are read from the entry named by the ad
 * format inside the medias object, and written back under that same name. GetSprite downloads the
 * image once through the SDK media service and returns the kept sprite on later calls.
 */
using PeldeLix.API;
using PeldeLix.Libs.JSON;
using RSG;
using UnityEngine;

namespace PeldeLix.Module.CrossPromotion
{
    public class CrossPromotionMedias : JSONBasedClass
    {
        public string URL { private set; get; }
        public int Width { private set; get; }
        public int Height { private set; get; }

        private Sprite sprite;
        private string typeKey;

        public CrossPromotionMedias()
        {

        }

        public CrossPromotionMedias(JSONObject json, string adsType)
        {
            typeKey = adsType;
            Init(json);
        }

        /// <summary>
        /// Expects, for the banner format, json shaped as {"banner": {"url", "width", "height"}}.
        /// The parameterless constructor leaves typeKey null.
        /// </summary>
        public void Init(JSONObject json)
        {
            JSONObject media = json[typeKey].AsObject;
            this.URL = media["url"].AsString;
            this.Width = media["width"].AsInt;
            this.Height = media["height"].AsInt;
        }

        public JSONObject ToJSON()
        {
            JSONObject json = new JSONObject();
            JSONObject media = new JSONObject();
            media.Add("url", URL);
            media.Add("width", Width);
            media.Add("height", Height);
            json.Add(typeKey, media);
            return json;
        }


        public IPromise<Sprite> GetSprite()
        {
            if (this.sprite != null)
                return Promise<Sprite>.Resolved(this.sprite);

            return SDK.Instance.Media.DownloadSprite(this.URL).Then(sprite =>
            {
                this.sprite = sprite;
                return sprite;
            });
        }

        public string GetPageIndex(string pageIndexKey)
        {
            return null;
        }
    }
}
