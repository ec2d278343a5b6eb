/*
 * Holds one timer wait: its predicate, start time, promise to settle and the time data given to
 * the predicate.
 */
using System;

namespace VelteVio.Foundation.Async
{
    internal class PredicateWait
    {
        public Func<TimeData, bool> predicate;
        public float timeStarted;
        public PromiseResolutionSource pendingPromise;
        public TimeData timeData;
    }
}
