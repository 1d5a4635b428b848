using System;
using System.Diagnostics;
using System.Threading;
using RSG;
using StandIn.Engine;

namespace Game.Tests
{
    /// <summary>
    /// Runs frames until a promise settles or a condition holds: network answers arrive on other
    /// threads in real time, so each frame also gives them a moment.
    /// </summary>
    public static class Wait
    {
        public static void Until(Func<bool> condition, double seconds = 10)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                    throw new TimeoutException("Still waiting after " + seconds + " s.");
                Host.Frames(1);
                Thread.Sleep(1);
            }
        }

        /// <summary>The promise's value; its rejection is thrown.</summary>
        public static T For<T>(IPromise<T> promise)
        {
            Exception error = Error(promise, out T value);
            if (error != null)
                throw error;
            return value;
        }

        /// <summary>The promise's rejection, or null when it resolved.</summary>
        public static Exception Error<T>(IPromise<T> promise, out T value)
        {
            T result = default(T);
            Exception error = null;
            int settled = 0;
            promise.Then(v => { result = v; Volatile.Write(ref settled, 1); })
                .Catch(e => { error = e; Volatile.Write(ref settled, 1); });
            Until(() => Volatile.Read(ref settled) == 1);
            value = result;
            return error;
        }
    }
}
