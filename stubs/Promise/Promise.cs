// Stand-in for the RSG C-Sharp-Promise library: IPromise, Promise and Promise<T>.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RSG
{
    public enum PromiseState { Pending, Rejected, Resolved }

    public interface IPromise
    {
        IPromise Then(Action onResolved);
        IPromise Catch(Action<Exception> onRejected);
        void Done();
    }

    public interface IPromise<T>
    {
        IPromise Then(Action<T> onResolved);
        IPromise<U> Then<U>(Func<T, U> transform);
        IPromise<U> Then<U>(Func<T, IPromise<U>> chain);
        IPromise<T> Catch(Action<Exception> onRejected);
        void Done();
    }

    /// <summary>
    /// State shared by both promise kinds: settles once, under a lock; handlers run outside it,
    /// at once when the promise is already settled.
    /// </summary>
    public abstract class PromiseBase
    {
        private readonly object gate = new object();
        private List<Action> handlers = new List<Action>();
        private PromiseState state = PromiseState.Pending;
        protected Exception error;

        public PromiseState CurState { get { lock (gate) return state; } }

        protected bool TrySettle(PromiseState to, Action store)
        {
            List<Action> toRun;
            lock (gate)
            {
                if (state != PromiseState.Pending) return false;
                store?.Invoke();
                state = to;
                toRun = handlers;
                handlers = null;
            }
            foreach (Action h in toRun) h();
            return true;
        }

        protected void Settle(PromiseState to, Action store)
        {
            if (!TrySettle(to, store))
                throw new InvalidOperationException("The promise is already settled (" + CurState + ").");
        }

        protected void OnSettled(Action handler)
        {
            lock (gate)
            {
                if (state == PromiseState.Pending)
                {
                    handlers.Add(handler);
                    return;
                }
            }
            handler();
        }

        protected bool IsRejected { get { return CurState == PromiseState.Rejected; } }

        internal void TryReject(Exception ex) { TrySettle(PromiseState.Rejected, () => error = ex); }

        /// <summary>
        /// Runs the handler and settles next with its outcome: a throwing handler rejects next.
        /// </summary>
        protected static void Run(Promise next, Action handler)
        {
            try { handler(); }
            catch (Exception ex) { next.Reject(ex); return; }
            next.Resolve();
        }

        public void Done()
        {
            OnSettled(() =>
            {
                // An unhandled rejection is only written to the error console here; the RSG
                // library instead reports it through its static Promise.UnhandledException event.
                if (IsRejected) Console.Error.WriteLine("[promise] unhandled rejection: " + error);
            });
        }
    }

    public class Promise : PromiseBase, IPromise
    {
        public void Resolve() { Settle(PromiseState.Resolved, null); }

        public void Reject(Exception ex) { Settle(PromiseState.Rejected, () => error = ex); }

        public IPromise Then(Action onResolved)
        {
            Promise next = new Promise();
            OnSettled(() =>
            {
                if (IsRejected) next.Reject(error);
                else Run(next, onResolved);
            });
            return next;
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            Promise next = new Promise();
            OnSettled(() =>
            {
                if (IsRejected) Run(next, () => onRejected(error));
                else next.Resolve();
            });
            return next;
        }
    }

    public class Promise<T> : PromiseBase, IPromise<T>
    {
        private T value;

        public void Resolve(T result) { Settle(PromiseState.Resolved, () => value = result); }

        public void Reject(Exception ex) { Settle(PromiseState.Rejected, () => error = ex); }

        public static IPromise<T> Resolved(T result)
        {
            Promise<T> p = new Promise<T>();
            p.Resolve(result);
            return p;
        }

        public static IPromise<T> Rejected(Exception ex)
        {
            Promise<T> p = new Promise<T>();
            p.Reject(ex);
            return p;
        }

        public IPromise Then(Action<T> onResolved)
        {
            Promise next = new Promise();
            OnSettled(() =>
            {
                if (IsRejected) next.Reject(error);
                else Run(next, () => onResolved(value));
            });
            return next;
        }

        public IPromise<U> Then<U>(Func<T, U> transform)
        {
            Promise<U> next = new Promise<U>();
            OnSettled(() =>
            {
                if (IsRejected) { next.Reject(error); return; }
                U result;
                try { result = transform(value); }
                catch (Exception ex) { next.Reject(ex); return; }
                next.Resolve(result);
            });
            return next;
        }

        public IPromise<U> Then<U>(Func<T, IPromise<U>> chain)
        {
            Promise<U> next = new Promise<U>();
            OnSettled(() =>
            {
                if (IsRejected) { next.Reject(error); return; }
                IPromise<U> inner;
                try { inner = chain(value); }
                catch (Exception ex) { next.Reject(ex); return; }
                inner.Then(v => next.Resolve(v)).Catch(ex => next.Reject(ex));
            });
            return next;
        }

        /// <summary>
        /// A resolved value passes through; a handled rejection resolves with the default value.
        /// </summary>
        public IPromise<T> Catch(Action<Exception> onRejected)
        {
            Promise<T> next = new Promise<T>();
            OnSettled(() =>
            {
                if (!IsRejected) { next.Resolve(value); return; }
                try { onRejected(error); }
                catch (Exception ex) { next.Reject(ex); return; }
                next.Resolve(default(T));
            });
            return next;
        }

        /// <summary>
        /// Resolves with every value, in order, once all resolve; the first rejection rejects it.
        /// </summary>
        public static IPromise<IEnumerable<T>> All(params IPromise<T>[] promises)
        {
            return All((IEnumerable<IPromise<T>>)promises);
        }

        public static IPromise<IEnumerable<T>> All(IEnumerable<IPromise<T>> promises)
        {
            List<IPromise<T>> list = promises.ToList();
            Promise<IEnumerable<T>> all = new Promise<IEnumerable<T>>();
            T[] values = new T[list.Count];
            int left = list.Count;
            if (left == 0) all.Resolve(values);
            for (int i = 0; i < list.Count; i++)
            {
                int index = i;
                list[i].Then(v =>
                {
                    values[index] = v;
                    if (Interlocked.Decrement(ref left) == 0) all.Resolve(values);
                }).Catch(ex => all.TryReject(ex));
            }
            return all;
        }
    }
}
