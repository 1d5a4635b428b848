using PeldeLix.API.NET;
using PeldeLix.Libs.JSON;
using RSG;

namespace PeldeLix.Tools.NET
{
    public static class WebRequest
    {
        /// <summary>
        /// Posts to the back end as Request.Post does, without data, and resolves the whole answer.
        /// </summary>
        public static IPromise<JSONNode> PostRequest(string route)
        {
            return Request.Post(route).Then(response => (JSONNode)response.JSON);
        }
    }
}
