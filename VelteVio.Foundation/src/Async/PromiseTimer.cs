#region Namespaces

using System;
using System.Collections.Generic;

#endregion

namespace VelteVio.Foundation.Async
{
    /// <summary>
    /// Given to wait predicates on each update; both fields are in seconds as a float.
    /// </summary>
    public struct TimeData
    {
        public float elapsedTime;
        public float deltaTime;
    }

    /// <summary>
    /// Nothing advances on its own: waits progress only when Update is called, typically once per
    /// frame.
    /// </summary>
    public interface IPromiseTimer
    {
        /// <summary>
        /// Returns a promise which will be resolved after the given number of seconds.
        /// </summary>
        Promise WaitFor(float seconds);

        /// <summary>
        /// Returns a promise which will be resolved as soon as the parameter predicate is true.
        /// </summary>
        Promise WaitUntil(Func<TimeData, bool> predicate);

        /// <summary>
        /// Returns a promise which will be resolved as soon as the parameter predicate is false.
        /// </summary>
        Promise WaitWhile(Func<TimeData, bool> predicate);

        /// <summary>
        /// Updates the timer causing all the timering promises to progress
        /// </summary>
        void Update(float deltaTime);
    }

    public class PromiseTimer : IPromiseTimer
    {
        readonly List<PredicateWait> waiting = new List<PredicateWait>();
        float currentTime;

        public Promise WaitFor(float seconds)
        {
            return WaitUntil(t => t.elapsedTime >= seconds);
        }

        public Promise WaitWhile(Func<TimeData, bool> predicate)
        {
            return WaitUntil(t => !predicate(t));
        }

        public Promise WaitUntil(Func<TimeData, bool> predicate)
        {
            var wait = new PredicateWait
            {
                predicate = predicate,
                timeStarted = currentTime,
                pendingPromise = new PromiseResolutionSource(),
            };
            waiting.Add(wait);
            return wait.pendingPromise.Promise;
        }

        public void Update(float deltaTime)
        {
            currentTime += deltaTime;
            // A copy is walked, so promises settled here may start new waits.
            foreach (var wait in waiting.ToArray())
            {
                wait.timeData.elapsedTime = currentTime - wait.timeStarted;
                wait.timeData.deltaTime = deltaTime;
                bool done;
                try
                {
                    done = wait.predicate(wait.timeData);
                }
                catch (Exception ex)
                {
                    waiting.Remove(wait);
                    wait.pendingPromise.Reject(ex);
                    continue;
                }
                if (done)
                {
                    waiting.Remove(wait);
                    wait.pendingPromise.Fulfill();
                }
            }
        }
    }
}
