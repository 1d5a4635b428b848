using System;
using PeldeLix.Tools.Unity;
using RSG;

namespace PeldeLix.Tools.Extensions
{
    /// <summary>
    /// Promise handlers that must touch Unity objects: the handler runs in the next Update of the
    /// MainThreadExecutor, and the returned promise settles after it (rejected if it throws).
    /// </summary>
    public static class PromiseExtensions
    {
        public static IPromise ThenInMainThread<T>(this IPromise<T> promise, Action<T> onResolved)
        {
            Promise next = new Promise();
            promise.Then(value => InMainThread(next, () => onResolved(value)))
                .Catch(error => next.Reject(error));
            return next;
        }

        public static IPromise ThenInMainThread(this IPromise promise, Action onResolved)
        {
            Promise next = new Promise();
            promise.Then(() => InMainThread(next, onResolved))
                .Catch(error => next.Reject(error));
            return next;
        }

        /// <summary>
        /// A resolved promise passes straight through; a rejection is handed to the handler.
        /// </summary>
        public static IPromise CatchInMainThread<T>(this IPromise<T> promise, Action<Exception> onRejected)
        {
            Promise next = new Promise();
            promise.Then(value => next.Resolve())
                .Catch(error => InMainThread(next, () => onRejected(error)));
            return next;
        }

        public static IPromise CatchInMainThread(this IPromise promise, Action<Exception> onRejected)
        {
            Promise next = new Promise();
            promise.Then(() => next.Resolve())
                .Catch(error => InMainThread(next, () => onRejected(error)));
            return next;
        }

        static void InMainThread(Promise next, Action handler)
        {
            MainThreadExecutor.executeInUpdate(() =>
            {
                try
                {
                    handler();
                }
                catch (Exception e)
                {
                    next.Reject(e);
                    return;
                }
                next.Resolve();
            });
        }
    }
}
