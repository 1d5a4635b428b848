/*
 * Holds the name and slug of a promotion's organization, read from and written back to a two-field
 * JSON object; GetPageIndex returns null.
 */
using PeldeLix.Libs.JSON;

namespace PeldeLix.Module.CrossPromotion
{
    public class CrossPromotionOrganization : JSONBasedClass
    {
        public string Name { private set; get; }
        public string Slug { private set; get; }

        public CrossPromotionOrganization()
        {

        }

        public CrossPromotionOrganization(JSONObject json)
        {
            Init(json);
        }


        public void Init(JSONObject json)
        {
            this.Name = json["name"].AsString;
            this.Slug = json["slug"].AsString;
        }

        public JSONObject ToJSON()
        {
            return new JSONObject()
            {
                {"name", Name },
                {"slug", Slug }
            };
        }

        public string GetPageIndex(string pageIndexKey)
        {
            return null;
        }
    }
}
