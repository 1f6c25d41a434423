using System;
using System.Threading;

namespace taldario.LicenseValidator.Wrapper
{
    /// <summary>
    /// One System.Threading.Timer that fires once; setting a new time replaces the old timer.
    /// </summary>
    internal class TimerWrapper : ITimer
    {
        private readonly object _lockObject = new object();
        private Timer _timer;

        public void SetTimer(TimerCallback timerCallback, TimeSpan time)
        {
            lock (_lockObject)
            {
                _timer?.Dispose();
                _timer = new Timer(timerCallback, null, time, Timeout.InfiniteTimeSpan);
            }
        }

        public void DisposeTimer()
        {
            lock (_lockObject)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        public void SetTimerForOneHour(TimerCallback timerCallback)
        {
            SetTimer(timerCallback, TimeSpan.FromHours(1));
        }

        public void SetTimerForNextMidnight(TimerCallback timerCallback)
        {
            SetTimer(timerCallback, DateTime.Today.AddDays(1) - DateTime.Now);
        }
    }
}
