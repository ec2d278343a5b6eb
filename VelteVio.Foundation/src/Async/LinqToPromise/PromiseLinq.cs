/*
 * Extension methods that let C# query syntax (from, where, select) compose promises, plus helpers
 * that read a settled promise's outcome synchronously. Where turns a failed predicate into an
 * exception, Select maps the value, and SelectMany chains a dependent promise while keeping the
 * first result for the final projection. The non-generic overloads carry Unit.
 */
using System;

namespace VelteVio.Foundation.Async.LinqToPromise
{
    public static class PromiseLinq
    {
        public static Promise<T> Where<T>(this Promise<T> source, Func<T, bool> predicate)
        {
            return source.Then(result =>
            {
                // A false predicate throws OperationCanceledException inside the continuation
                // instead of passing the value on.
                if (!predicate(result))
                    throw new OperationCanceledException();
                return result;
            });
        }

        public static Promise<U> Select<T, U>(this Promise<T> source, Func<T, U> selector)
        {
            return source.Then(selector);
        }

        public static Promise<V> SelectMany<T, U, V>(this Promise<T> source, Func<T, Promise<U>> selector, Func<T, U, V> resultSelector)
        {
            // For from a in p from b in f(a) select a + b, once p fulfills with a, f(a) runs and
            // its value b is combined with a.
            return source.Then(result1 => selector(result1)
                .Then(result2 => resultSelector(result1, result2)));
        }

        public static Promise Where(this Promise source, Func<Unit, bool> predicate)
        {
            return source.Then(() =>
            {
                if (!predicate(Unit.Value))
                    throw new OperationCanceledException();
                return Unit.Value;
            });
        }

        public static Promise Select<T>(this Promise<T> source, Func<T, Unit> selector)
        {
            return source.Then(selector);
        }

        public static Promise SelectMany<T, U>(this Promise<T> source, Func<T, Promise<U>> selector, Func<T, U, Unit> resultSelector)
        {
            return source.Then(result1 => selector(result1)
                  .Then(result2 => resultSelector(result1, result2)));
        }

        public static T Result<T>(this Promise<T> source)
        {
            // Pending and rejected promises throw InvalidOperationException, and a rejection is
            // attached as the inner exception.
            switch (source.State)
            {
                case PromiseState.Pending:
                    throw new InvalidOperationException("cannot get result of pending promise.");
                case PromiseState.Fulfilled:
                    return source.AcceptedValue;
                case PromiseState.Rejected:
                    throw new InvalidOperationException("promise has been rejected", source.RejectedReason);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static T ResultOrDefault<T>(this Promise<T> source)
        {
            // Pending and rejected both give default(T), so a null or zero result cannot be told
            // apart from failure.
            return source.State == PromiseState.Fulfilled ? source.AcceptedValue : default(T);
        }

        public static T? ResultOrVDefault<T>(this Promise<T> source) where T : struct
        {
            // Gives null when not fulfilled, so a fulfilled 0 stays distinguishable.
            return source.State == PromiseState.Fulfilled ? source.AcceptedValue : default(T?);
        }
    }
}
