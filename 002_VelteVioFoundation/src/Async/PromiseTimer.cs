#region Namespaces

using System;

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
}
