/*
 * Races a promise against a timer wait; when the timer wins, the result ends in
 * OperationCanceledException through the cancellation token.
 */
using System;

namespace VelteVio.Foundation.Async
{
    public static class PromiseTimerExtension
    {
        public static Promise Timeout(this IPromiseTimer timer, Promise src, TimeSpan timeout)
        {
            var cts = new PromiseCancellationToken.Source();

            // 타임아웃 타이머가 끝나면 중지 신호를 보낸다.
            timer.WaitFor((float)timeout.TotalSeconds).Then(cts.Cancel);

            return Promise.Any<Unit>(src, cts.Token.Canceled).Then(cts.Token.ThrowIfCancellationRequested);
        }
    }
}
