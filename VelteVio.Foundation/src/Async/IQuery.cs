namespace VelteVio.Foundation.Async
{
    /// <summary>
    /// Marks a query whose handler answers with a TResult.
    /// </summary>
    public interface IQuery<TResult>
    {
    }
}
