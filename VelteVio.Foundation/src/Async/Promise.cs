/*
 * Implements a chainable promise that holds either a value or an exception, settling once from a
 * resolver that runs inside the constructor. Then and Catch each build a new promise whose
 * resolver registers a successor with AddSuccessor: while the source is pending the handlers are
 * queued under the lock, otherwise they run at once with the stored result. Wrap and Cast route
 * each handler through the shared PromiseCallbackRunner and feed its outcome into the successor's
 * resolve or reject. Overloads that return a promise flatten it by chaining its own Then and Catch
 * into the successor.
 */
using System;
using System.Diagnostics;

using VelteVio.Foundation.Async;

namespace VelteVio.Foundation.Async
{
    public class Promise<T>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        PromiseState state;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        T acceptedValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        Exception rejectedReason;

        /// <summary>
        /// Every successor built by Then or Catch reuses this runner, so a whole chain runs its
        /// handlers through the same PromiseCallbackRunner.
        /// </summary>
        readonly PromiseCallbackRunner Runner;

        /// <summary>
        /// Multicast delegates: each AddSuccessor while pending appends one handler, and settling
        /// invokes all of them in attachment order.
        /// </summary>
        Action<T> onFulfilled;
        Action<Exception> onRejected;

        static Action onSettled;

        // Guards the state and the stored callbacks, which a resolver may settle from another thread.
        readonly object sync = new object ();

        /// <summary>
        /// The resolver runs synchronously here, and only the first settle takes effect. For
        /// example, a resolver that calls resolve(5) and then throws leaves the promise fulfilled
        /// with 5, because SetRejected ignores a promise that is no longer pending.
        /// </summary>
        public Promise (Resolver resolver, PromiseCallbackRunner runner = null)
        {
            Runner = runner ?? PromiseCallbackRunner.DefaultRunner;

            // Set before the resolver runs so that a synchronous resolve or reject finds the
            // promise pending.
            State = PromiseState.Pending;

            try
            {
                resolver (SetAccepted, SetRejected);
            }
            catch (Exception ex)
            {
                SetRejected (ex);
            }
        }

        /// <summary>
        /// Readable from the rest of the assembly, but only SetAccepted and SetRejected change the
        /// state after construction.
        /// </summary>
        internal PromiseState State
        {
            get => state;
            private set => state = value;
        }

        internal T AcceptedValue
        {
            get => acceptedValue;
            private set => acceptedValue = value;
        }

        internal Exception RejectedReason
        {
            get => rejectedReason;
            private set => rejectedReason = value;
        }

        void SetAccepted (T value)
        {
            Action<T> fulfilled = null;
            lock (sync)
            {
                if (State == PromiseState.Pending)
                {
                    State = PromiseState.Fulfilled;
                    AcceptedValue = value;
                    // Stored callbacks are taken once and cleared under the lock, so successors
                    // attached after settling go through the fulfilled or rejected branch of
                    // AddSuccessor instead; they are invoked outside the lock.
                    fulfilled = onFulfilled;
                    onFulfilled = null;
                }
            }
            // Invoked outside the lock, so handlers that attach successors or settle other
            // promises do not run while sync is held.
            fulfilled?.Invoke (value);
        }

        void SetRejected (Exception reason)
        {
            Action<Exception> rejected = null;
            lock (sync)
            {
                if (State == PromiseState.Pending)
                {
                    State = PromiseState.Rejected;
                    RejectedReason = reason;
                    rejected = onRejected;
                    onRejected = null;
                }
            }
            rejected?.Invoke (reason);
        }

        /// <summary>
        /// Called from the resolver of each successor promise, so registration happens during that
        /// successor's constructor.
        /// </summary>
        void AddSuccessor (Action<T> fulfill, Action<Exception> reject)
        {
            lock (sync)
            {
                if (State == PromiseState.Pending)
                {
                    onFulfilled += fulfill;
                    onRejected += reject;
                    return;
                }
            }
            // Once settled the state no longer changes, so the stored result is read outside the lock.
            switch (State)
            {
                case PromiseState.Fulfilled:
                    fulfill(AcceptedValue);
                    break;
                case PromiseState.Rejected:
                    reject(RejectedReason);
                    break;
                default:
                    // Guards against any PromiseState value other than the two settled ones.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The result resolves with no value after thenBlock finishes and rejects if thenBlock
        /// throws. A source rejection is passed straight to reject, so thenBlock is skipped and the
        /// reason is forwarded without going through Runner.
        /// </summary>
        public Promise Then (Action<T> thenBlock)
        {
            var resolver = new Promise.Resolver ((resolve, reject) =>
            {
                AddSuccessor (Wrap (thenBlock, resolve, reject), reject);
            });
            return new Promise(resolver, Runner);
        }

        /// <summary>
        /// Maps the value: a source fulfilled with 2 and Then(x =&gt; x * 10) gives a
        /// Promise&lt;int&gt; fulfilled with 20 once the runner has run the block.
        /// </summary>
        public Promise<T2> Then<T2> (Func<T, T2> thenBlock)
        {
            var resolver = new Promise<T2>.Resolver ((resolve, reject) =>
            {
                AddSuccessor (Wrap (thenBlock, resolve, reject), reject);
            });
            return new Promise<T2>(resolver, Runner);
        }

        /// <summary>
        /// The block's returned promise is flattened by Wrap, so the result settles only when that
        /// inner promise settles.
        /// </summary>
        public Promise Then (Func<T, Promise> thenBlock)
        {
            var resolver = new Promise.Resolver ((resolve, reject) =>
            {
                AddSuccessor (Wrap (thenBlock, resolve, reject), reject);
            });
            return new Promise(resolver, Runner);
        }

        public Promise<T2> Then<T2> (Func<T, Promise<T2>> thenBlock)
        {
            var resolver = new Promise<T2>.Resolver ((resolve, reject) =>
            {
                AddSuccessor (Wrap (thenBlock, resolve, reject), reject);
            });
            return new Promise<T2>(resolver, Runner);
        }

        /// <summary>
        /// A fulfilled value is discarded and the result resolves empty; on rejection, catchBlock
        /// runs and its normal return resolves the result, while a throw from it rejects the
        /// result.
        /// </summary>
        public Promise Catch (Action<Exception> catchBlock)
        {
            var resolver = new Promise.Resolver ((resolve, reject) =>
            {
                AddSuccessor (_ => resolve (), Wrap (catchBlock, resolve, reject));
            });
            return new Promise(resolver, Runner);
        }

        /// <summary>
        /// A fulfilled value passes through unchanged; a rejection is replaced by the value
        /// catchBlock returns.
        /// </summary>
        public Promise<T> Catch (Func<Exception, T> catchBlock)
        {
            var resolver = new Promise<T>.Resolver ((resolve, reject) =>
            {
                AddSuccessor (resolve, Wrap (catchBlock, resolve, reject));
            });
            return new Promise<T>(resolver, Runner);
        }

        public Promise Catch (Func<Exception, Promise> catchBlock)
        {
            var resolver = new Promise.Resolver ((resolve, reject) =>
            {
                AddSuccessor (_ => resolve (), Wrap (catchBlock, resolve, reject));
            });
            return new Promise(resolver, Runner);
        }

        public Promise<T> Catch (Func<Exception, Promise<T>> catchBlock)
        {
            var resolver = new Promise<T>.Resolver ((resolve, reject) =>
            {
                AddSuccessor (resolve, Wrap (catchBlock, resolve, reject));
            });
            return new Promise<T>(resolver, Runner);
        }

        /// <summary>
        /// Only exceptions of type TException reach catchBlock. For example,
        /// Catch&lt;ArgumentException&gt; on an InvalidOperationException forwards that exception
        /// to reject without running the block.
        /// </summary>
        public Promise Catch<TException> (Action<TException> catchBlock)
            where TException : Exception
        {
            var resolver = new Promise.Resolver ((resolve, reject) =>
            {
                AddSuccessor (_ => resolve (),
                    Cast (Wrap (catchBlock, resolve, reject), reject));
            });
            return new Promise(resolver, Runner);
        }

        public Promise<T> Catch<TException> (Func<TException, T> catchBlock)
            where TException : Exception
        {
            var resolver = new Promise<T>.Resolver ((resolve, reject) =>
            {
                AddSuccessor (resolve,
                    Cast (Wrap (catchBlock, resolve, reject), reject));
            });
            return new Promise<T>(resolver, Runner);
        }

        public Promise Catch<TException> (Func<TException, Promise> catchBlock)
            where TException : Exception
        {
            var resolver = new Promise.Resolver ((resolve, reject) =>
            {
                AddSuccessor (_ => resolve (),
                    Cast (Wrap (catchBlock, resolve, reject), reject));
            });
            return new Promise(resolver, Runner);
        }

        public Promise<T> Catch<TException> (Func<TException, Promise<T>> catchBlock)
            where TException : Exception
        {
            var resolver = new Promise<T>.Resolver ((resolve, reject) =>
            {
                AddSuccessor (resolve,
                    Cast (Wrap (catchBlock, resolve, reject), reject));
            });
            return new Promise<T>(resolver, Runner);
        }

        // Wrap the catch block so that it is only executed if the Exception
        // thrown is of type TException
        Action<Exception> Cast<TException> (
            Action<TException> wrap,
            Action<Exception> reject)
            where TException : Exception
        {
            // The type test itself is scheduled through Runner, and a matching exception is then
            // scheduled again by the Wrap it was given.
            return ex =>
            {
                Runner.Run(() =>
                {
                    if (ex is TException exAsE)
                        wrap(exAsE);
                    else
                        reject(ex);
                });
            };
        }

        /// <summary>
        /// Runs baseBlock on the runner and resolves only if it returns without throwing; any
        /// exception becomes the successor's rejection.
        /// </summary>
        Action<T1> Wrap<T1> (Action<T1> baseBlock, Action resolve,
            Action<Exception> reject)
        {
            return arg =>
            {
                Runner.Run(() =>
                {
                    try
                    {
                        baseBlock(arg);
                        resolve();
                    }
                    catch (Exception ex)
                    {
                        reject(ex);
                    }
                });
            };
        }

        Action<T1> Wrap<T1, T2> (Func<T1, T2> baseBlock, Action<T2> resolve,
            Action<Exception> reject)
        {
            return arg =>
            {
                Runner.Run(() =>
                {
                    try
                    {
                        // If baseBlock throws, resolve is never reached, so the successor is
                        // rejected instead of fulfilled.
                        resolve(baseBlock(arg));
                    }
                    catch (Exception ex)
                    {
                        reject(ex);
                    }
                });
            };
        }

        /// <summary>
        /// The inner promise's value feeds resolve and its rejection feeds reject. A null returned
        /// by baseBlock throws a NullReferenceException here, which the catch turns into a
        /// rejection.
        /// </summary>
        Action<T1> Wrap<T1, T2> (Func<T1, Promise<T2>> baseBlock, Action<T2> resolve,
            Action<Exception> reject)
        {
            return arg =>
            {
                Runner.Run(() =>
                {
                    try
                    {
                        baseBlock(arg)
                            .Then(resolve)
                            .Catch(reject);
                    }
                    catch (Exception ex)
                    {
                        reject(ex);
                    }
                });
            };
        }

        /// <summary>
        /// The same flattening as above, for blocks that return a promise without a value.
        /// </summary>
        Action<T1> Wrap<T1> (Func<T1, Promise> baseBlock, Action resolve,
            Action<Exception> reject)
        {
            return arg =>
            {
                Runner.Run(() =>
                {
                    try
                    {
                        baseBlock(arg)
                            .Then(resolve)
                            .Catch(reject);
                    }
                    catch (Exception ex)
                    {
                        reject(ex);
                    }
                });
            };
        }

        public static Promise<T> Fulfilled (T value, PromiseCallbackRunner runner = null)
        {
            // The resolver settles synchronously, so the returned promise is already fulfilled
            // when the constructor returns. A null runner falls back to the default in the
            // constructor.
            var resolver = new Promise<T>.Resolver ((a, r) => a(value));
            return new Promise<T>(resolver, runner);
        }

        public static Promise<T> Rejected (Exception e, PromiseCallbackRunner runner = null)
        {
            // Already rejected on return, so handlers attached later run through the settled
            // branch of AddSuccessor.
            var resolver = new Promise<T>.Resolver ((a, r) => r(e));
            return new Promise<T>(resolver, runner);
        }

        public Promise<T2> OfType<T2> ()
            where T2 : T
        {
            // The cast runs inside Wrap, so a value that is not a T2 rejects the result with an
            // InvalidCastException instead of throwing to the caller.
            return this.Then (x => (T2)x);
        }

        /// <summary>
        /// Receives this promise's SetAccepted and SetRejected; calls after the first settle have
        /// no effect.
        /// </summary>
        public delegate void Resolver (Action<T> resolve, Action<Exception> reject);

        public static implicit operator Promise (Promise<T> promise)
        {
            // Discards the value but keeps the rejection, since Then forwards a source rejection
            // unchanged.
            return promise.Then (_ => {});
        }
    }
}
