// Stand-in for the engine plug-in uPromise (promises for the engine's scripts), written from the
// app's calls: Deferred and Promise, with and without a value. A Then runs when the promise is
// resolved and returns a new promise, which waits for a promise that the Then returns; a rejection
// skips the Thens and reaches Fail; Finally always runs. Callbacks run at once, on the thread that
// settles the promise. See the README.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace uPromise
{
    public enum PromiseState
    {
        Pending,
        Resolved,
        Rejected
    }

    public class Promise
    {
        readonly List<Action> _waiting = new List<Action>();

        public PromiseState State { get; private set; }

        internal object RawValue { get; private set; }

        internal void Settle(PromiseState state, object value)
        {
            if (State != PromiseState.Pending) return;
            RawValue = value;
            State = state;
            Action[] waiting = _waiting.ToArray();
            _waiting.Clear();
            foreach (Action a in waiting) a();
        }

        /// <summary>Runs whenever the promise settles: at once when it already has.</summary>
        internal void OnSettled(Action action)
        {
            if (State == PromiseState.Pending) _waiting.Add(action);
            else action();
        }

        /// <summary>Runs a callback, its exception rejecting the next promise.</summary>
        internal static void Guard(Promise next, Action body)
        {
            try
            {
                body();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                next.Settle(PromiseState.Rejected, null);
            }
        }

        /// <summary>The next promise follows another: settled as it is settled.</summary>
        internal static void Follow(Promise next, Promise inner)
        {
            if (inner == null) next.Settle(PromiseState.Resolved, null);
            else inner.OnSettled(() => next.Settle(inner.State, inner.RawValue));
        }

        internal Promise Chain(Promise next, Action<Promise> onResolved)
        {
            OnSettled(() =>
            {
                if (State == PromiseState.Rejected) next.Settle(PromiseState.Rejected, null);
                else Guard(next, () => onResolved(next));
            });
            return next;
        }

        public Promise Then(Action onResolved)
        {
            return Chain(new Promise(), next => { onResolved(); next.Settle(PromiseState.Resolved, null); });
        }

        public Promise Then(Func<Promise> onResolved)
        {
            return Chain(new Promise(), next => Follow(next, onResolved()));
        }

        public Promise Fail(Action onRejected)
        {
            OnSettled(() => { if (State == PromiseState.Rejected) onRejected(); });
            return this;
        }

        public Promise Finally(Action always)
        {
            OnSettled(always);
            return this;
        }
    }

    public class Promise<T> : Promise
    {
        public T Value
        {
            get { return RawValue is T ? (T)RawValue : default(T); }
        }

        public Promise<T> Then(Action<T> onResolved)
        {
            return (Promise<T>)Chain(new Promise<T>(), next => { onResolved(Value); next.Settle(PromiseState.Resolved, Value); });
        }

        public Promise Then(Func<T, Promise> onResolved)
        {
            return Chain(new Promise(), next => Follow(next, onResolved(Value)));
        }

        public Promise<U> Then<U>(Func<T, Promise<U>> onResolved)
        {
            return (Promise<U>)Chain(new Promise<U>(), next => Follow(next, onResolved(Value)));
        }

        public new Promise<T> Fail(Action onRejected)
        {
            base.Fail(onRejected);
            return this;
        }

        public new Promise<T> Finally(Action always)
        {
            base.Finally(always);
            return this;
        }
    }

    /// <summary>The settling side of a promise. Settling a settled promise does nothing.</summary>
    public class Deferred
    {
        public Promise Promise { get; protected set; }

        public Deferred()
        {
            Promise = new Promise();
        }

        protected Deferred(Promise promise)
        {
            Promise = promise;
        }

        public void Resolve()
        {
            Promise.Settle(PromiseState.Resolved, null);
        }

        public void Reject()
        {
            Promise.Settle(PromiseState.Rejected, null);
        }
    }

    public class Deferred<T> : Deferred
    {
        public Deferred() : base(new Promise<T>())
        {
        }

        public new Promise<T> Promise
        {
            get { return (Promise<T>)base.Promise; }
        }

        public void Resolve(T value)
        {
            base.Promise.Settle(PromiseState.Resolved, value);
        }
    }
}
