/*
 * Parses one promoted application from the server answer and decides whether it can be shown.
 * InitWithCheck fills the name, slug, page index and icon URL. It then builds the organization,
 * the links and, when an ad format was given, the media. It returns false when required parts are
 * absent or no link is usable. The icon is downloaded on first request and kept afterwards.
 */
using PeldeLix.API;
using PeldeLix.Libs.JSON;
using RSG;
using UnityEngine;

namespace PeldeLix.Module.CrossPromotion
{
    public class CrossPromotionModel : JSONBasedClass
    {
        public string Name { private set; get; }
        public string Slug { private set; get; }

        public CrossPromotionOrganization Organization { private set; get; }
        public CrossPlaterformLinks Links { private set; get; }
        public CrossPromotionMedias Media { private set; get; }

        public bool IsVideo { private set; get; }
        private string AdsType;


        private string iconURL;
        private Sprite sprite;

        private string pageIndex;

        public CrossPromotionModel()
        {
        }

        public CrossPromotionModel(bool isVideo, string adsType)
        {
            this.IsVideo = isVideo;
            this.AdsType = adsType;
        }

        /// <summary>
        /// Returns false when icon_url, cross_promotion or its links object is missing, or when
        /// none of branch, android, web and ios has a link. Fields set before the failing check
        /// stay set.
        /// </summary>
        public bool InitWithCheck(JSONObject json)
        {
            this.Name = json["name"].AsString;
            this.Slug = json["slug"].AsString;
            this.pageIndex = json["page_index"];

            if (!json.Has("icon_url"))
                return false;
            this.iconURL = json["icon_url"].AsString;

            JSONObject organizationJson = json["organization"].AsObject;

            if (!json.Has("cross_promotion"))
                return false;

            JSONObject cross_promo = json["cross_promotion"].AsObject;

            if (!cross_promo.Has("links"))
                return false;

            JSONObject promo_medias = cross_promo["medias"].AsObject;
            JSONObject promo_links = cross_promo["links"].AsObject;

            this.Organization = new CrossPromotionOrganization(organizationJson);
            this.Links = new CrossPlaterformLinks(promo_links);

            // Media stays null for a model made with the parameterless constructor or with a null
            // format.
            if (AdsType != null)
                this.Media = new CrossPromotionMedias(promo_medias, AdsType);

            if (this.Links.GetURL() == null)
                return false;

            return true;
        }

        public void Init(JSONObject json)
        {
            InitWithCheck(json);
        }

        /// <summary>
        /// Nests the organization, medias and links under application and cross_promotion, which is
        /// the shape the manager reads from a response.
        /// </summary>
        public JSONObject ToJSON()
        {
            JSONObject json = new JSONObject();
            JSONObject application = new JSONObject();
            JSONObject organizationJson = this.Organization.ToJSON();
            JSONObject cross_promo = new JSONObject();
            JSONObject promo_medias = Media.ToJSON();
            JSONObject promo_links = Links.ToJSON();
            cross_promo.Add("medias", promo_medias);
            cross_promo.Add("links", promo_links);
            application.Add("organization", organizationJson);
            application.Add("cross_promotion", cross_promo);

            json.Add("application", application);

            return json;
        }

        public IPromise<Sprite> GetIcon()
        {
            if (this.sprite != null)
                return Promise<Sprite>.Resolved(this.sprite);

            return SDK.Instance.Media.DownloadSprite(this.iconURL).Then(sprite =>
            {
                this.sprite = sprite;
                return sprite;
            });
        }

        /// <summary>
        /// The key is ignored; the value comes from page_index in the parsed JSON.
        /// </summary>
        public string GetPageIndex(string pageIndexKey)
        {
            return pageIndex;
        }
    }
}
