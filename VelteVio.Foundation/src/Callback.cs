/*
 * Continuation signature consumed by Callback.ToPromise, carrying either a result or an exception.
 */
namespace VelteVio.Foundation
{
    public delegate void Callback<T>(CallbackResult<T> result);
}
