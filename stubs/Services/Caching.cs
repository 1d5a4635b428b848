// Stand-in for Unity's asset bundle Caching: nothing is cached on disk here.
namespace UnityEngine
{
    public static class Caching
    {
        public static bool ready { get { return true; } }

        public static bool ClearCache() { return true; }
    }
}
