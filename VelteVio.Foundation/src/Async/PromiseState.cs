/*
 * Lifecycle of a promise; the Result helpers in PromiseLinq branch on these three states.
 */
namespace VelteVio.Foundation.Async
{
    internal enum PromiseState
    {
        Pending,
        Fulfilled,
        Rejected,
    }
}
