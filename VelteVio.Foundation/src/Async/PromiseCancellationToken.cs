/*
 * Cancellation signal for promise-based work. Only a Source can create and cancel a token, since
 * the constructor and setter are private. Cancel sets the flag and fulfills the Canceled promise.
 * Work can then either poll ThrowIfCancellationRequested or chain onto Canceled.
 */
using System;
using System.Diagnostics;

namespace VelteVio.Foundation.Async
{
    public class PromiseCancellationToken
    {
        private readonly PromiseResolutionSource canceled = new PromiseResolutionSource();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_isCancellationRequested;

        private PromiseCancellationToken()
        {
        }

        public bool IsCancellationRequested
        {
            get { return m_isCancellationRequested; }
            private set { m_isCancellationRequested = value; }
        }

        public Promise Canceled
        {
            get { return canceled.Promise; }
        }

        public void ThrowIfCancellationRequested()
        {
            // 중지 신호가 있으면 예외를 방출해서 작업 전체를 중지한다.
            if (this.IsCancellationRequested)
                throw new OperationCanceledException();
        }

        public class Source
        {
            readonly PromiseCancellationToken token = new PromiseCancellationToken();

            public PromiseCancellationToken Token
            {
                get
                {
                    return this.token;
                }
            }

            public void Cancel()
            {
                // The flag is set before the promise fulfills, so continuations on Canceled
                // already see IsCancellationRequested as true.
                token.IsCancellationRequested = true;
                token.canceled.Fulfill();
            }
        }
    }
}
