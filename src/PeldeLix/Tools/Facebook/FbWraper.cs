using Facebook.Unity;

namespace PeldeLix.Tools.Facebook
{
    public static class FbWraper
    {
        /// <summary>
        /// Initializes the Facebook SDK once; the app is activated when it is ready.
        /// </summary>
        public static void Init()
        {
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                FB.Init(FB.ActivateApp);
            }
        }
    }
}
