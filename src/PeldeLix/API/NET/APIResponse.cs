using PeldeLix.Libs.JSON;

namespace PeldeLix.API.NET
{
    /// <summary>
    /// A back-end answer: {"success": true, "data": {...}} or {"success": false, "error": "..."}.
    /// </summary>
    public class APIResponse
    {
        public JSONObject JSON { get; private set; }

        public JSONObject Data => JSON?["data"].AsObject;

        public bool IsSuccess => JSON != null && JSON["success"].AsBool;

        public APIResponse(JSONObject json)
        {
            JSON = json;
        }

        protected APIResponse()
        {
        }
    }
}
