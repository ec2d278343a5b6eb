/*
 * Reusable trigger: each Trigger call fulfills the promise current waiters hold, then swaps in a
 * new pending one for later waiters.
 */
using VelteVio.Foundation.Async;

namespace VelteVio.Foundation.Async.Waitables
{
    public class WaitableTrigger
    {
        PromiseResolutionSource trigger = new PromiseResolutionSource();

        public Promise Wait
        {
            get { return trigger.Promise; }
        }

        public void Trigger()
        {
            trigger.Fulfill();
            trigger = new PromiseResolutionSource();
        }
    }
}
