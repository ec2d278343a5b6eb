/*
 * Exercises the Promise library through its public API: Then, Catch and Finally chains, the
 * resolution sources that settle promises, the combinators, callback adapters, LINQ query syntax,
 * cancellation, the PromiseTimer and waitable values. Outcomes are read through Result, which
 * throws InvalidOperationException, with the rejection reason as InnerException, when the promise
 * was rejected or is still pending. ResultOrDefault and ResultOrVDefault are also used; in these
 * tests they give null or a default where Result would throw. Apart from the promises built with
 * AsyncPromiseCallbackRunner, callbacks here have run by the time the next assert checks them, so
 * the asserts follow the calls directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelteVio.Foundation;
using VelteVio.Foundation.Async;
using VelteVio.Foundation.Async.LinqToPromise;
using VelteVio.Foundation.Async.Waitables;
using VelteVio.Foundation.CallbackExtensions;
using Xunit;

namespace Tests.Foundation
{
    public class PromiseTests
    {
        [Fact]
        public void F1_ChainsOfThenCatchFinallyAndTheResolutionSource()
        {
            var log = new List<string>();
            var source = new PromiseResolutionSource<int>();
            var chain = source.Promise
                .Then(x => x * 2)
                .Then(x => Promise<string>.Fulfilled("v" + x))
                .Finally(() => log.Add("finally"));
            // Nothing is settled before Fulfill, so there is no value yet.
            Assert.Null(chain.ResultOrDefault());
            source.Fulfill(21);
            // Only the first settlement counts, and the later Fulfill(5) and Reject are ignored,
            // so the chain yields 21 * 2 = 42 as "v42".
            source.Fulfill(5);
            source.Reject(new Exception("late"));
            Assert.Equal("v42", chain.Result());
            Assert.Equal(new[] { "finally" }, log);

            // A rejection skips every Then up to the next Catch, and a typed Catch passes other
            // exceptions on.
            var skipped = false;
            var caught = Promise<int>.Rejected(new InvalidOperationException("boom"))
                .Then(x => { skipped = true; return x; })
                .Catch<ArgumentException>(ex => -1)
                .Catch(ex => ex.Message.Length);
            Assert.False(skipped);
            // InvalidOperationException is not an ArgumentException, so it passes the typed Catch
            // and reaches the untyped one, which returns "boom".Length = 4.
            Assert.Equal(4, caught.Result());
            var typed = Promise<int>.Rejected(new ArgumentException("a")).Catch<ArgumentException>(ex => 7);
            Assert.Equal(7, typed.Result());

            // A throwing block rejects the next promise; Finally runs and passes the rejection on.
            Exception reason = null;
            Promise.Fulfilled().Then(() => { throw new FormatException(); })
                .Finally(() => log.Add("finally2"))
                .Catch(ex => reason = ex);
            Assert.IsType<FormatException>(reason);
            Assert.Equal("finally2", log.Last());
            // The outer exception from Result is InvalidOperationException, and the original
            // rejection is its InnerException; a promise that never settles also makes Result
            // throw.
            Assert.IsType<InvalidOperationException>(Assert.Throws<InvalidOperationException>(() => Promise<int>.Rejected(new InvalidOperationException("x")).Result()).InnerException);
            Assert.Throws<InvalidOperationException>(() => new PromiseResolutionSource<int>().Promise.Result());

            var untyped = new PromiseResolutionSource();
            var ran = 0;
            // The middle Then returns a promise, and the last Then runs only after it fulfills.
            // ran reaches 2, and the second Fulfill adds nothing.
            untyped.Promise.Then(() => ran++).Then(() => Promise.Fulfilled()).Then(() => ran++);
            untyped.Fulfill();
            untyped.Fulfill();
            Assert.Equal(2, ran);
            // An executor that throws after calling resolve keeps the resolved value 3, while one
            // that throws before settling rejects its promise.
            Assert.Equal(3, new Promise<int>((resolve, reject) => { resolve(3); throw new Exception(); }).Result());
            Assert.Throws<InvalidOperationException>(() => new Promise((resolve, reject) => { throw new Exception(); }).Result());
            // OfType<Exception> on a string value rejects with InvalidCastException instead of
            // filtering the value out.
            Assert.IsType<InvalidCastException>(Assert.Throws<InvalidOperationException>(() => Promise<object>.Fulfilled("s").OfType<Exception>().Result()).InnerException);

            // Settled on another thread while Thens are being attached, every Then still runs once.
            for (var round = 0; round < 100; round++)
            {
                var shared = new PromiseResolutionSource<int>();
                int attached = 0, runs = 0;
                var settled = false;
                // The settler spins until 100 Thens are attached, then fulfills, while the main
                // loop keeps attaching until it sees settled. Thens attached before, during and
                // after the settle must each run exactly once, so runs must equal attached.
                var settler = new System.Threading.Thread(() => { while (System.Threading.Volatile.Read(ref attached) < 100) { } shared.Fulfill(1); System.Threading.Volatile.Write(ref settled, true); });
                settler.Start();
                for (; !System.Threading.Volatile.Read(ref settled); attached++)
                    shared.Promise.Then(x => { System.Threading.Interlocked.Increment(ref runs); });
                settler.Join();
                Assert.Equal(attached, runs);
            }
        }

        [Fact]
        public void F1_QueuedRunnerRunsCallbacksOnlyOnTick()
        {
            // Callbacks of a promise created with this runner are queued rather than run until
            // Tick is called.
            var runner = new AsyncPromiseCallbackRunner();
            var log = new List<int>();
            var p = Promise<int>.Fulfilled(1, runner).Then(x => { log.Add(x); return x + 1; }).Then(x => log.Add(x));
            Assert.Empty(log);
            // One Tick runs both chained Thens, so the callback queued by the first callback also
            // runs within that Tick.
            runner.Tick();
            Assert.Equal(new[] { 1, 2 }, log);
            var rejected = Promise.Rejected(new Exception("r"), runner).Catch(ex => log.Add(3));
            Assert.Equal(2, log.Count);
            runner.Tick();
            Assert.Equal(3, log.Last());
        }

        [Fact]
        public void F2_Combinators()
        {
            var order = new List<int>();
            var gates = Enumerable.Range(0, 3).Select(_ => new PromiseResolutionSource()).ToArray();
            // Sequence calls each factory only after the previous promise fulfills, so at first
            // only factory 0 has run.
            var sequence = Promise.Sequence(Enumerable.Range(0, 3).Select(i => new Func<Promise>(() => { order.Add(i); return gates[i].Promise; })));
            Assert.Equal(new[] { 0 }, order);
            gates[0].Fulfill();
            gates[1].Fulfill();
            Assert.Equal(new[] { 0, 1, 2 }, order);
            // All three factories have run, but the sequence stays pending until the last gate is
            // fulfilled.
            Assert.Null(sequence.ResultOrVDefault());
            gates[2].Fulfill();
            Assert.NotNull(sequence.ResultOrVDefault());
            // A null list rejects the returned promise rather than throwing at the call.
            Assert.Throws<InvalidOperationException>(() => Promise.Sequence((IEnumerable<Func<Promise>>)null).Result());

            order.Clear();
            // Parallel calls every factory at once. It reuses the gates above, which are already
            // fulfilled, so the result fulfills at once.
            var parallel = Promise.Parallel(Enumerable.Range(0, 3).Select(i => new Func<Promise>(() => { order.Add(i); return gates[i].Promise; })));
            Assert.Equal(new[] { 0, 1, 2 }, order);
            Assert.NotNull(parallel.ResultOrVDefault());
            // One rejected member rejects the whole, with that member's exception as the inner
            // reason.
            Assert.IsType<FormatException>(Assert.Throws<InvalidOperationException>(() =>
                Promise.Parallel(() => Promise.Fulfilled(), () => Promise.Rejected(new FormatException())).Result()).InnerException);

            var late = new PromiseResolutionSource<int>();
            // All keeps input order in its result, giving {1, 2} even though the second input was
            // fulfilled first; with no inputs it fulfills with an empty array.
            var all = Promise.All(late.Promise, Promise<int>.Fulfilled(2));
            late.Fulfill(1);
            Assert.Equal(new[] { 1, 2 }, all.Result());
            Assert.Empty(Promise.All<int>().Result());
            Assert.Throws<InvalidOperationException>(() => Promise.All(Promise<int>.Fulfilled(1), Promise<int>.Rejected(new Exception())).Result());

            var slow = new PromiseResolutionSource<int>();
            var fast = Promise<int>.Fulfilled(9);
            // Any yields the first input promise that fulfills, the promise itself and not its
            // value. With no inputs it gives no value, and a rejected input rejects it even while
            // another input is pending.
            Assert.Same(fast, Promise.Any(slow.Promise, fast).Result());
            Assert.Null(Promise.Any<int>().ResultOrDefault());
            Assert.Throws<InvalidOperationException>(() => Promise.Any(slow.Promise, Promise<int>.Rejected(new Exception())).Result());

            var attempts = 0;
            var failures = new List<Exception>();
            // Attempts 1 and 2 reject and attempt 3 fulfills with 3. Each failure before the
            // success goes to failures.Add, giving 2 entries.
            var retried = Promise.Retry(() => ++attempts < 3 ? Promise<int>.Rejected(new Exception("try " + attempts)) : Promise<int>.Fulfilled(attempts), 5, failures.Add);
            Assert.Equal(3, retried.Result());
            Assert.Equal(2, failures.Count);
            attempts = 0;
            // With 2 attempts and both failing, the rejection carries the last failure, "try 2".
            Assert.Equal("try 2", Assert.Throws<InvalidOperationException>(() => Promise.Retry(() => Promise.Rejected(new Exception("try " + ++attempts)), 2).Result()).InnerException.Message);
            // A count of 0 or a null factory rejects with ArgumentException or
            // ArgumentNullException rather than throwing at the call.
            Assert.IsType<ArgumentException>(Assert.Throws<InvalidOperationException>(() => Promise.Retry(() => Promise.Fulfilled(), 0).Result()).InnerException);
            Assert.IsType<ArgumentNullException>(Assert.Throws<InvalidOperationException>(() => Promise.Retry((Func<Promise>)null, 1).Result()).InnerException);

            var delays = new List<int>();
            var delay = new PromiseResolutionSource();
            attempts = 0;
            // After the first failure the delay function gets 2, the attempts left out of 3, and
            // the next attempt waits for the promise it returns. attempts therefore stays at 1
            // until delay is fulfilled.
            var delayed = Promise.Retry(() => ++attempts < 2 ? Promise.Rejected(new Exception()) : Promise.Fulfilled(), 3, (left, ex) => { delays.Add(left); return delay.Promise; });
            Assert.Equal(1, attempts);
            delay.Fulfill();
            Assert.Equal(2, attempts);
            Assert.Equal(new[] { 2 }, delays);
            Assert.NotNull(delayed.ResultOrVDefault());
            attempts = 0;
            // With a null delay function the retries still happen: attempts 1 to 3 reject and the
            // fourth fulfills with 4.
            Assert.Equal(4, Promise.Retry(() => ++attempts < 4 ? Promise<int>.Rejected(new Exception()) : Promise<int>.Fulfilled(attempts), 4, (Func<int, Exception, Promise>)null).Result());

            // Do turns a throwing block into a rejection and unwraps a returned promise; Validate
            // does the same for a block that returns a plain value.
            Assert.IsType<FormatException>(Assert.Throws<InvalidOperationException>(() => Promise.Do(() => { throw new FormatException(); }).Result()).InnerException);
            Assert.Equal(5, Promise.Do(() => Promise<int>.Fulfilled(5)).Result());
            Assert.Equal(6, Promise.Validate(() => 6).Result());
            Assert.Throws<InvalidOperationException>(() => Promise.Validate(() => { throw new Exception(); }).Result());

            var seen = new List<int>();
            var item = new PromiseResolutionSource();
            // ForEachAsync starts the next item only after the previous item's promise fulfills.
            var each = new[] { 1, 2 }.ForEachAsync(i => { seen.Add(i); return item.Promise; });
            Assert.Equal(new[] { 1 }, seen);
            item.Fulfill();
            Assert.Equal(new[] { 1, 2 }, seen);
            Assert.NotNull(each.ResultOrVDefault());
        }

        [Fact]
        public void F3_CallbacksToPromisesAndSafeInvoke()
        {
            // The adapters pass their arguments through and settle with what the callback
            // receives: 1 + 2 = 3, "a" + "b" = "ab", and 1 + 2 + 3 = 6.
            Assert.Equal(3, Callback.ToPromise<int, int>((x, cb) => cb(x + 2), 1).Result());
            Assert.Equal("ab", Callback.ToPromise<string, string, string>((a, b, cb) => cb(a + b), "a", "b").Result());
            Assert.Equal(6, Callback.ToPromise<int, int, int, int>((a, b, c, cb) => cb(new CallbackResult<int>(a + b + c)), 1, 2, 3).Result());
            // A CallbackResult that carries an exception rejects the promise, even though it also
            // carries the value 5.
            var failed = Callback.ToPromise<int>(cb => cb(new CallbackResult<int>(5, new FormatException())));
            Assert.IsType<FormatException>(Assert.Throws<InvalidOperationException>(() => failed.Result()).InnerException);

            CallbackResult<int> got = null;
            Callback<int> callback = r => got = r;
            callback.SafeInvoke(4);
            Assert.Equal(4, got.Result);
            Assert.Null(got.Exception);
            // SafeInvoke with an exception hands over a result whose Exception is set and whose
            // Result is the default, 0.
            callback.SafeInvoke(new ArgumentException());
            Assert.IsType<ArgumentException>(got.Exception);
            Assert.Equal(0, got.Result);
            callback.SafeInvoke(new CallbackResult<int>(8));
            Assert.Equal(8, got.Result);
            ((Callback<int>)null).SafeInvoke(1);
        }

        [Fact]
        public void F4_LinqQueriesAndResults()
        {
            // C# turns this query syntax into calls to the promise's SelectMany, Where and Select;
            // 2 < 3 holds, so the result is 2 + 3 = 5.
            var sum = from a in Promise<int>.Fulfilled(2)
                      from b in Promise<int>.Fulfilled(3)
                      where a < b
                      select a + b;
            Assert.Equal(5, sum.Result());
            // A where that fails rejects with OperationCanceledException. ResultOrDefault then
            // gives 0 for int, and ResultOrVDefault gives null.
            var filtered = from a in Promise<int>.Fulfilled(2) where a > 2 select a;
            Assert.IsType<OperationCanceledException>(Assert.Throws<InvalidOperationException>(() => filtered.Result()).InnerException);
            Assert.Equal(0, filtered.ResultOrDefault());
            Assert.Null(filtered.ResultOrVDefault());
            Assert.Equal(2, Promise<int>.Fulfilled(2).ResultOrVDefault());
            Assert.Throws<InvalidOperationException>(() => Promise.Fulfilled().Where(u => false).Result());
            // A query selecting Unit.Value is assigned straight to an untyped Promise.
            Promise done = from a in Promise<int>.Fulfilled(1) select Unit.Value;
            Assert.NotNull(done.ResultOrVDefault());
        }

        [Fact]
        public void F5_Cancellation()
        {
            var source = new PromiseCancellationToken.Source();
            var token = source.Token;
            var seen = false;
            // The Then on Canceled runs only when Cancel is called, and by then
            // IsCancellationRequested is already true. ThrowIfCancellationRequested throws only
            // after Cancel.
            token.Canceled.Then(() => seen = token.IsCancellationRequested);
            token.ThrowIfCancellationRequested();
            Assert.False(seen);
            source.Cancel();
            Assert.True(seen);
            Assert.Throws<OperationCanceledException>(() => token.ThrowIfCancellationRequested());
        }

        [Fact]
        public void F6_TimerWaitsAndTimeout()
        {
            var timer = new PromiseTimer();
            // Waits move only when Update is called, and each Update adds its seconds to the
            // running elapsed time.
            var waitFor = timer.WaitFor(1f);
            var flag = false;
            var until = timer.WaitUntil(t => flag);
            var whileElapsed = timer.WaitWhile(t => t.elapsedTime < 0.5f);
            var throwing = timer.WaitUntil(t => { throw new FormatException(); });
            // Even a zero-length wait stays pending until the next Update.
            Assert.Null(timer.WaitFor(0).ResultOrVDefault());
            // At 0.6 s the condition elapsed < 0.5 is false, so whileElapsed fulfills. waitFor,
            // which needs 1 s, is still pending, and the throwing predicate rejects with its own
            // exception.
            timer.Update(0.6f);
            Assert.NotNull(whileElapsed.ResultOrVDefault());
            Assert.Null(waitFor.ResultOrVDefault());
            Assert.IsType<FormatException>(Assert.Throws<InvalidOperationException>(() => throwing.Result()).InnerException);
            // The total is now 0.6 + 0.5 = 1.1 s, at least 1 s, so waitFor fulfills.
            timer.Update(0.5f);
            Assert.NotNull(waitFor.ResultOrVDefault());
            flag = true;
            // Setting flag alone changes nothing, because the predicate is checked only during
            // Update.
            Assert.Null(until.ResultOrVDefault());
            timer.Update(0.1f);
            Assert.NotNull(until.ResultOrVDefault());

            var work = new PromiseResolutionSource();
            // The timeout counts from this call. After 1 s and then 2.5 s it is past the 2 s
            // limit, so it rejects with OperationCanceledException while work is still pending.
            var timeout = timer.Timeout(work.Promise, TimeSpan.FromSeconds(2));
            timer.Update(1f);
            Assert.Null(timeout.ResultOrVDefault());
            timer.Update(1.5f);
            Assert.IsType<OperationCanceledException>(Assert.Throws<InvalidOperationException>(() => timeout.Result()).InnerException);
            var inTime = new PromiseResolutionSource();
            var ok = timer.Timeout(inTime.Promise, TimeSpan.FromSeconds(2));
            // Work that fulfills before the limit keeps the timeout fulfilled, even when time
            // later runs past 2 s.
            inTime.Fulfill();
            timer.Update(3f);
            Assert.NotNull(ok.ResultOrVDefault());
        }

        [Fact]
        public void F7_WaitablesAndTrigger()
        {
            var waitable = new Waitable<int>(1);
            // WaitFor on the current value fulfills at once. Otherwise it fulfills when the Value
            // setter reaches that value, and a wait for a value no longer held stays pending.
            Assert.NotNull(waitable.WaitFor(1).ResultOrVDefault());
            var two = waitable.WaitFor(2);
            Assert.Null(two.ResultOrVDefault());
            waitable.Value = 2;
            Assert.Equal(2, waitable.Value);
            Assert.NotNull(two.ResultOrVDefault());
            Assert.Null(waitable.WaitFor(1).ResultOrVDefault());

            // Waiting goes by the waitable's own comparer.
            var status = new Waitable<string>("Ready", StringComparer.OrdinalIgnoreCase);
            Assert.NotNull(status.WaitFor("READY").ResultOrVDefault());
            var busy = status.WaitFor("busy");
            status.Value = "BUSY";
            Assert.NotNull(busy.ResultOrVDefault());

            var trigger = new WaitableTrigger();
            // A Wait taken before Trigger fulfills on Trigger; taken afterwards, Wait is a new
            // pending promise.
            var first = trigger.Wait;
            trigger.Trigger();
            Assert.NotNull(first.ResultOrVDefault());
            Assert.Null(trigger.Wait.ResultOrVDefault());
        }
    }
}
