// Stand-in for Unity's Debug log: messages go to stderr.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// Unity also offers overloads that take a context object, and this stub has none.
        /// </summary>
        public static void Log(object message) { Console.Error.WriteLine("[log] " + message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("[warning] " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("[error] " + message); }
        public static void LogException(Exception exception) { Console.Error.WriteLine("[exception] " + exception); }
    }
}
