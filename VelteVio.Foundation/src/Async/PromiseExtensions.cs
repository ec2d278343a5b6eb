using System;
using System.Collections.Generic;
using System.Linq;

namespace VelteVio.Foundation.Async
{
    public static class PromiseExtensions
    {
        /// <summary>
        /// 컬렉션의 각 항목에 대해서 주어진 Promise를 실행합니다.
        /// </summary>
        /// <param name="asyncAction">
        /// 항목 별로 처리할 비동기 작업입니다.
        /// </param>
        /// <returns>
        /// 만들어진 프로미스를 반환합니다.
        /// </returns>
        public static Promise ForEachAsync<T>(this IEnumerable<T> source, Func<T, Promise> asyncAction)
        {
            // Each action is wrapped in a factory, so an item's promise starts only once the
            // previous one completes.
            return Promise.Sequence(source.Select(item => new Func<Promise>(() => asyncAction(item))));
        }
    }
}
