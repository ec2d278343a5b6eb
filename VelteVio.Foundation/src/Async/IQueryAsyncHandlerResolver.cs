/*
 * Query handling through promises: a resolver supplies the handler for a query type, whose result
 * type is fixed by IQuery<TResponse>.
 */
using JetBrains.Annotations;

namespace VelteVio.Foundation.Async
{
    public interface IQueryAsyncHandlerResolver
    {
        /// <summary>
        /// Marked NotNull, so callers need no null check on the handler.
        /// </summary>
        [NotNull]
        IQueryAsyncHandler<TRequest, TResponse> Get<TRequest, TResponse>()
            where TRequest : IQuery<TResponse>;
    }

    public interface IQueryAsyncHandler<in TQuery, TResult>
        where TQuery : IQuery<TResult>
    {
        Promise<TResult> Handle(TQuery query);
    }
}
