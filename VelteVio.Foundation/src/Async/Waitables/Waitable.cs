/*
 * Holds a value and hands out promises tied to particular values, keyed with the same comparer
 * that detects changes. Each value's source is looked up with Get, given a factory for a new one.
 * The source for the current value is fulfilled both at construction and on each change. Waiting
 * for the value held now therefore finds a fulfilled promise.
 */
using System;
using System.Collections.Generic;
using VelteVio.Foundation.DictionaryExtensions;

namespace VelteVio.Foundation.Async.Waitables
{
    public class Waitable<T>
    {
        readonly Dictionary<T, PromiseResolutionSource> resolutions;
        T m_value;
        readonly IEqualityComparer<T> EqualityComparer;

        public Waitable(T value, IEqualityComparer<T> equalityComparer = null)
        {
            EqualityComparer = equalityComparer ?? System.Collections.Generic.EqualityComparer<T>.Default;
            // Waiters are keyed with the same comparer that decides whether the value changed.
            resolutions = new Dictionary<T, PromiseResolutionSource>(EqualityComparer);
            resolutions.Get(m_value = value, () => new PromiseResolutionSource()).Fulfill();
        }

        public Promise WaitFor(T value)
        {
            return resolutions.Get(value, () => new PromiseResolutionSource()).Promise;
        }

        public T Value
        {
            get
            {
                return m_value;
            }
            set
            {
                if (!EqualityComparer.Equals(m_value, value))
                {
                    // The old value's fulfilled source is dropped, so later waits for that value
                    // no longer receive it.
                    resolutions.Remove(m_value);
                    resolutions.Get(m_value = value, () => new PromiseResolutionSource()).Fulfill();
                }
            }
        }
    }
}
