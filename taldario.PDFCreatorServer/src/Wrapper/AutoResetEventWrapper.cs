/*
 * Exposes an AutoResetEvent through virtual methods that a subclass can override. Set wakes a
 * single waiting thread; with none waiting, the event stays signaled until the next WaitOne
 * consumes it.
 */
#region

using System.Threading;

#endregion

namespace taldario.PDFCreator.Server.Wrapper
{
    public class AutoResetEventWrapper
    {
        private readonly AutoResetEvent _resetEvent;

        public AutoResetEventWrapper(bool initialState)
        {
            _resetEvent = new AutoResetEvent(initialState);
        }

        public virtual bool WaitOne()
        {
            return _resetEvent.WaitOne();
        }

        public virtual void Set()
        {
            _resetEvent.Set();
        }

        public virtual void Reset()
        {
            _resetEvent.Reset();
        }
    }
}
