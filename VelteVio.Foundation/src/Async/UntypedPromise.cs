using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Object = System.Object;

namespace VelteVio.Foundation.Async {
	/// <summary>
	/// A promise is an object that may produce a single value some time in the future: either a resolved value if it is fulfilled,
	/// or an error in case of rejection. A promise is in one of these states:
	/// pending: initial state, neither fulfilled nor rejected.
	/// fulfilled: meaning that the operation completed successfully.
	/// rejected: meaning that the operation failed.
	/// A pending promise can be fulfilled with a value, or rejected with a exception.
	/// When either of these options happens, the associated callbacks attached to that promise are called.
	/// When a promise is in any of these settled states, its fulfillment value or rejection reason (respectively) cannot be changed.
	/// </summary>
	public partial class Promise : Promise<Unit> {

		/// <summary>
		/// Creates an already fulfilled promise
		/// </summary>
		public static Promise Fulfilled(PromiseCallbackRunner runner = null) {
			return new Promise((a, r) => a(), runner);
		}

		/// <summary>
		/// Creates an already rejected promise
		/// </summary>
		public static Promise Rejected(Exception e, PromiseCallbackRunner runner = null) {
			return new Promise((a, r) => r(e), runner);
		}

		/// <summary>
		/// Executes each promise sequentially, one after another, fulfils once all are complete
		/// </summary>
		public static Promise Sequence(IEnumerable<Func<Promise>> promises) {
			// Argument checks run inside Validate, so a bad argument becomes a rejected promise
			// instead of an exception thrown at the caller.
			return Validate(() => {
					if (promises == null) {
						throw new ArgumentNullException("promises");
					}
				})
				.Then(() => Sequence(promises.ToArray()));
		}

		/// <summary>
		/// Executes each promise sequentially, one after another, fulfils once all are complete
		/// </summary>
		public static Promise Sequence(params Func<Promise>[] promises) {
			return Validate(() => {
					if (promises == null) {
						throw new ArgumentNullException("promises");
					}
				})
				.Then(() => {
					if (promises.Length == 0) {
						return Fulfilled();
					}

					// Queue up each promise in the chain
					var p = promises[0]();
					// The first factory is called right away; each later one is passed to Then, so
					// it is only called after the previous promise fulfils, and a rejection skips
					// every factory after it.
					for (var i = 1; i < promises.Length; i++) {
						p = p.Then(promises[i]);
					}

					return p;
				});
		}

		/// <summary>
		/// Executes each promise in parallel, fulfils once all are complete
		/// </summary>
		public static Promise Parallel(IEnumerable<Func<Promise>> promises) {
			return Validate(() => {
					if (promises == null) {
						throw new ArgumentNullException("promises");
					}
				})
				.Then(() => Parallel(promises.ToArray()));
		}

		/// <summary>
		/// Executes each promise in parallel, fulfils once all are complete
		/// </summary>
		public static Promise Parallel(params Func<Promise>[] promises) {
			return Validate(() => {
					if (promises == null) {
						throw new ArgumentNullException("promises");
					}
				})
				.Then(() => {
					if (promises.Length == 0) {
						return Fulfilled();
					}

					// Counts down once per fulfilled child. Example: three factories start at 3,
					// and only the third fulfilment brings it to 0 and resolves. The decrement is
					// not atomic, so children must complete on one thread.
					var remaining = promises.Length;

					return new Promise((resolve, reject) => {
						foreach (var promise in promises) {
							// All factories are invoked before any completion is awaited. The
							// first rejection rejects the whole promise, and the others still run.
							promise()
								.Then(() => {
									if (--remaining == 0) {
										resolve();
									}
								})
								.Catch(reject);
						}
					});
				});
		}

		/// <summary>
		/// Executes a function, it may return a promise or throw an exception.
		/// Returns an already rejected promise if an exception is thrown, or the result in a promise if it is.
		/// This function can be used to guarantee that any returned Promise is re-joined into the Promise pipeline
		/// instead of re-throwing an exception late into the processing.
		/// </summary>
		public static Promise Do(Func<Promise> block) {
			try {
				// Only a synchronous throw from block is caught; a promise that block returns
				// already rejected is passed through unchanged.
				return block();
			} catch (Exception e) {
				return Rejected(e);
			}
		}

		/// <summary>
		/// Executes a function, it may return a promise or throw an exception.
		/// Returns an already rejected promise if an exception is thrown, or the result in a promise if it is.
		/// This function can be used to guarantee that any returned Promise is re-joined into the Promise pipeline
		/// instead of re-throwing an exception late into the processing.
		/// </summary>
		public static Promise<T> Do<T>(Func<Promise<T>> block) {
			try {
				return block();
			} catch (Exception e) {
				return Promise<T>.Rejected(e);
			}
		}

		/// <summary>
		/// Executes the given action during promise resolution, suppressing any exceptions that would be thrown and converting them into a rejected promise instead
		/// </summary>
		public static Promise Validate(Action action) {
			// The resolver body is expected to run inside the Promise constructor, where a throw
			// from action becomes a rejection.
			return new Promise((resolve, reject) => {
				action();
				resolve();
			});
		}

		/// <summary>
		/// Executes the given function during promise resolution, suppressing any exceptions that would be thrown and converting them into a rejected promise instead
		/// </summary>
		public static Promise<T> Validate<T>(Func<T> action) {
			return new Promise<T>((resolve, reject) => resolve(action()));
		}

		/// <summary>
		/// Returns a promise that resolves when all of the promises in the enumerable argument have resolved.
		/// Returns a promise of a collection of the resolved results.
		/// </summary>
		public static Promise<T[]> All<T>(params Promise<T>[] promises) {
			return Validate(() => {
					if (promises == null) {
						throw new ArgumentNullException("promises");
					}
				})
				.Then(() => {
					if (promises.Length == 0) {
						// An empty input fulfils at once with an empty array rather than waiting
						// forever.
						return Promise<T[]>.Fulfilled(new T[0]);
					}
					// Each result is written at its own index, so results keep the input order
					// whatever order the promises fulfil in.
					var results = new T[promises.Length];
					return Parallel(
							Enumerable.Range(0, promises.Length)
								.Select(i => new Func<Promise>(() => promises[i].Then(r => { results[i] = r; })))
						)
						.Then(() => results);
				});
		}

		/// <summary>
		/// Returns a promise that resolves when any of the promises in the enumerable argument have resolved.
		/// Returns a promise of the resolved value.
		/// </summary>
		public static Promise<Promise<T>> Any<T>(params Promise<T>[] promises) {
			// Unlike the other helpers, the null check runs inside the resolver, so it relies on
			// the Promise constructor turning the throw into a rejection.
			return new Promise<Promise<T>>((resolve, reject) => {
				if (promises == null) {
					throw new ArgumentNullException("promises");
				}
				// The first promise to fulfil wins and the outer value is that promise itself, not
				// its value. With an empty array the result stays pending.
				Array.ForEach(promises, p => {
					p.Then(() => resolve(p))
						.Catch(reject);
				});
			});
		}

		/// <summary>
		/// Starts execution with retries, returns a Promise that will hold the result if it succeeds or reject with the retried value in the case of failure.
		/// </summary>
		public static Promise Retry(Func<Promise> action, int attempts, Action<Exception> onIntermediateFailure = null) {
			return Validate(() => {
					if (action == null) {
						throw new ArgumentNullException("action");
					}
					// Zero or negative attempts would mean the action is never called, so they are
					// rejected up front.
					if (attempts <= 0) {
						throw new ArgumentException("must be greter than 0", "attempts");
					}
				})
				.Then(() => Retry_Inner(action, attempts, onIntermediateFailure));
		}

		private static Promise Retry_Inner(Func<Promise> action, int attempts, Action<Exception> onIntermediateFailure = null) {
			// Recurses with one fewer attempt. Example: attempts = 3 makes up to three calls; the
			// first two failures go to onIntermediateFailure, and the third call's outcome is
			// returned as is.
			return (attempts > 1)
				? action().Catch(ex => {
					// intermediate failure
					if (onIntermediateFailure != null) {
						onIntermediateFailure(ex);
					}
					return Retry_Inner(action, attempts - 1, onIntermediateFailure);
				})
				: action();
		}

		/// <summary>
		/// Starts execution with retries, returns a Promise that will hold the result value if it succeeds or reject with the resulting exception in the case of failure.
		/// </summary>
		public static Promise<T> Retry<T>(Func<Promise<T>> action, int attempts, Action<Exception> onIntermediateFailure = null) {
			return Validate(() => {
					if (action == null) {
						throw new ArgumentNullException("action");
					}
					if (attempts <= 0) {
						throw new ArgumentException("must be greter than 0", "attempts");
					}
				})
				.Then(() => Retry_Inner(action, attempts, onIntermediateFailure));
		}

		private static Promise<T> Retry_Inner<T>(Func<Promise<T>> action, int attempts, Action<Exception> onIntermediateFailure = null) {
			return (attempts > 1)
				? action().Catch(ex => {
					// intermediate failure
					if (onIntermediateFailure != null) {
						onIntermediateFailure(ex);
					}
					return Retry_Inner(action, attempts - 1, onIntermediateFailure);
				})
				: action();
		}

		/// <summary>
		/// Starts execution with retries, returns a Promise that will hold the result if it succeeds or reject with the retried value in the case of failure.
		/// </summary>
		public static Promise Retry(Func<Promise> action, int attempts, Func<int, Exception, Promise> retryDelay) {
			return Validate(() => {
				if (action == null) {
					throw new ArgumentNullException("action");
				}
				if (attempts <= 0) {
					throw new ArgumentException("must be greter than 0", "attempts");
				}
			})
				.Then(() => Retry_Inner(action, attempts, retryDelay ?? ((i, ex) => Fulfilled())));
		}

		private static Promise Retry_Inner(Func<Promise> action, int attempts, Func<int, Exception, Promise> retryDelay) {
			return (attempts > 1)
				? action().Catch(ex => retryDelay(attempts - 1, ex).Then(() => Retry_Inner(action, attempts - 1, retryDelay)))
				: action();
		}

		/// <summary>
		/// Starts execution with retries, returns a Promise that will hold the result value if it succeeds or reject with the resulting exception in the case of failure.
		/// </summary>
		public static Promise<T> Retry<T>(Func<Promise<T>> action, int attempts, Func<int, Exception, Promise> retryDelay) {
			return Validate(() => {
					if (action == null) {
						throw new ArgumentNullException("action");
					}
					if (attempts <= 0) {
						throw new ArgumentException("must be greter than 0", "attempts");
					}
				})
				.Then(() => Retry_Inner(action, attempts, retryDelay ?? ((i, ex) => Fulfilled())));
		}

		private static Promise<T> Retry_Inner<T>(Func<Promise<T>> action, int attempts, Func<int, Exception, Promise> retryDelay) {
			return (attempts > 1)
				? action()
					.Catch(ex => retryDelay(attempts - 1, ex).Then(() => Retry_Inner(action, attempts - 1, retryDelay)))
				: action();
		}

		public Promise Then(Action thenBlock) {
			// These overloads ignore the Unit value so callers can chain parameterless callbacks.
			return base.Then(x => thenBlock());
		}

		public Promise<T2> Then<T2>(Func<T2> thenBlock) {
			return this.Then(x => thenBlock());
		}

		public Promise Then(Func<Promise> thenBlock) {
			return base.Then(x => thenBlock());
		}

		public Promise<T2> Then<T2>(Func<Promise<T2>> thenBlock) {
			return this.Then(x => thenBlock());
		}

		public Promise Catch(Action catchBlock) {
			return Catch(x => catchBlock());
		}

		public Promise Catch(Func<Promise> catchBlock) {
			return Catch(x => catchBlock());
		}

		public Promise(Resolver resolver, PromiseCallbackRunner runner = null)
			: base((resolve, reject) => resolver(() => resolve(Unit.Value), reject), runner) {
		}

		/// <summary>
		/// Untyped counterpart of the resolver signature, with a parameterless resolve.
		/// </summary>
		public delegate void Resolver(Action resolve, Action<Exception> reject);
	}

	public class PromiseResolutionSource {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Promise promise;
		private Action FulfillPromise;
		private Action<Exception> RejectPromise;

		public PromiseResolutionSource() {
			// This relies on the constructor running the resolver at once, so the resolve and
			// reject delegates are captured before the constructor returns.
			this.promise = new Promise((accept, reject) => {
				this.FulfillPromise = accept;
				this.RejectPromise = reject;
			});
		}

		public Promise Promise {
			get { return this.promise; }
		}

		public void Fulfill() {
			// The null check only guards against the resolver never having run; settling twice is
			// left to the promise.
			if (FulfillPromise != null) FulfillPromise();
		}

		public void Reject(Exception e) {
			if (RejectPromise != null) RejectPromise(e);
		}
	}

	public class PromiseResolutionSource<T> {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Promise<T> promise;
		private Action<T> FulfillPromise;
		private Action<Exception> RejectPromise;

		public PromiseResolutionSource() {
			this.promise = new Promise<T>((accept, reject) => {
				this.FulfillPromise = accept;
				this.RejectPromise = reject;
			});
		}

		public Promise<T> Promise {
			get { return this.promise; }
		}

		public void Fulfill(T value) {
			if (FulfillPromise != null) FulfillPromise(value);
		}

		public void Reject(Exception e) {
			if (RejectPromise != null) RejectPromise(e);
		}
	}

	/// <summary>
	/// Non-async abstraction that determines how Promise callbacks are executed
	/// </summary>
	public abstract class PromiseCallbackRunner {
		/// <summary>
		/// Delegates Action execution to this runner
		/// </summary>
		public abstract void Run(Action action);

		protected PromiseCallbackRunner() { }

		private static PromiseCallbackRunner defaultRunner = new SyncPromiseCallbackRunner();

		/// <summary>
		/// The runner to use if no other is specified
		/// </summary>
		public static PromiseCallbackRunner DefaultRunner {
			get { return defaultRunner; }
			// Assigning null restores a synchronous runner, so DefaultRunner is never null.
			set { defaultRunner = value ?? new SyncPromiseCallbackRunner(); }
		}
	}

	/// <summary>
	/// Calls each delegate synchronously
	/// </summary>
	public class SyncPromiseCallbackRunner : PromiseCallbackRunner {
		public SyncPromiseCallbackRunner() { }

		public override void Run(Action action) {
			action();
		}
	}

	/// <summary>
	/// Queues up each delegate, and exposes a Tick method for demarcating when to allow execution
	/// </summary>
	public class AsyncPromiseCallbackRunner : PromiseCallbackRunner {
		/// <summary>
		/// Callbacks pile up here until Tick is called; nothing runs them in the meantime.
		/// </summary>
		public readonly Queue<Action> actions = new Queue<Action>();

		public AsyncPromiseCallbackRunner() { }

		public override void Run(Action action) {
			// A null action is dropped, so Tick never invokes a null delegate.
			if (action != null) {
				actions.Enqueue(action);
			}
		}

		public void Tick() {
			// This loops until the queue is empty, so callbacks queued during a tick also run in
			// that same Tick call.
			while (actions.Count > 0) {
				actions.Dequeue()();
			}
		}
	}

	/// <summary>
	/// Promise.Then and Promise.Catch implementation
	/// </summary>
	public static class PromiseCallbackExtension {
		public static Promise Then<T>(this Promise<T> promise, Action thenBlock) {
			return promise.Then(x => thenBlock());
		}

		public static Promise<T2> Then<T, T2>(this Promise<T> promise, Func<T2> thenBlock) {
			return promise.Then(x => thenBlock());
		}

		public static Promise Then<T>(this Promise<T> promise, Func<Promise> thenBlock) {
			return promise.Then(x => thenBlock());
		}

		public static Promise<T2> Then<T, T2>(this Promise<T> promise, Func<Promise<T2>> thenBlock) {
			return promise.Then(x => thenBlock());
		}

		public static Promise Catch<T>(this Promise<T> promise, Action catchBlock) {
			return promise.Catch(x => catchBlock());
		}

		public static Promise<T> Catch<T>(this Promise<T> promise, Func<T> catchBlock) {
			return promise.Catch(x => catchBlock());
		}

		public static Promise Catch<T>(this Promise<T> promise, Func<Promise> catchBlock) {
			return promise.Catch(x => catchBlock());
		}

		public static Promise<T> Catch<T>(this Promise<T> promise, Func<Promise<T>> catchBlock) {
			return promise.Catch(x => catchBlock());
		}

		public static Promise<T> Finally<T>(this Promise<T> promise, Action finallyBlock) {
			return promise
				.Then(x => {
					finallyBlock();
					return x;
				})
				.Catch(ex => {
					finallyBlock();
					// Re-rejects with the same exception so the failure still reaches callers
					// after the cleanup.
					return Promise<T>.Rejected(ex);
				});
		}

		public static Promise Finally(this Promise promise, Action finallyBlock) {
			return promise
				.Then(x => {
					finallyBlock();
					return x;
				})
				.Catch(ex => {
					finallyBlock();
					return Promise.Rejected(ex);
				});
		}
	}
}
