namespace PeldeLix.Libs.JSON
{
    /// <summary>
    /// A class that can be saved as a JSON object and rebuilt from it.
    /// </summary>
    public interface JSONBasedClass
    {
        void Init(JSONObject json);

        JSONObject ToJSON();

        string GetPageIndex(string pageIndexKey) => null;
    }
}
