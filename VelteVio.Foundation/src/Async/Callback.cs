/*
 * Adapts callback-style operations, which report through a Callback<TResult> receiving a
 * CallbackResult, into promises. The overloads with arguments capture them in a closure and defer
 * to the one-argument form. That form hands the action a callback that settles the promise.
 */
using System;

namespace VelteVio.Foundation.Async
{
    public static class Callback
    {
        public static Promise<TResult> ToPromise<TResult>(Action<Callback<TResult>> action)
        {
            return new Promise<TResult>(
              (resolve, reject) => action(cr =>
              {
                  // A non-null Exception rejects the promise; otherwise Result fulfills it, even
                  // when Result is null or default.
                  if (cr.Exception != null)
                      reject(cr.Exception);
                  else
                      resolve(cr.Result);
              }));
        }

        public static Promise<TResult> ToPromise<T, TResult>(Action<T, Callback<TResult>> action, T arg)
        {
            return ToPromise<TResult>(cr => action(arg, cr));
        }

        public static Promise<TResult> ToPromise<T1, T2, TResult>(Action<T1, T2, Callback<TResult>> action, T1 arg1, T2 arg2)
        {
            return ToPromise<TResult>(cr => action(arg1, arg2, cr));
        }

        public static Promise<TResult> ToPromise<T1, T2, T3, TResult>(Action<T1, T2, T3, Callback<TResult>> action, T1 arg1, T2 arg2, T3 arg3)
        {
            return ToPromise<TResult>(cr => action(arg1, arg2, arg3, cr));
        }
    }
}
