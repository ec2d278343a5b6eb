/*
 * Access to a context that may not be ready: Wait yields it later, Available reports readiness,
 * and Execute runs actions against it.
 */
using System;
using System.Diagnostics.Contracts;
using VelteVio.Foundation.Async;

namespace VelteVio.CloudOps
{
    public interface ISafeContext<TContext>
    {
        Promise<TContext> Wait { get; }
        bool Available { get; }

        void Execute(Action<TContext> action);
        TResult Execute<TResult>(Func<TContext, TResult> action, TResult defaultValue);
    }
}
