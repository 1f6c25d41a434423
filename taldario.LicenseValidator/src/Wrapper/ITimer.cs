/*
 * Schedules a callback after a given time span, after one hour or at the next midnight, and
 * disposes the timer.
 */
using System;
using System.Threading;

namespace taldario.LicenseValidator.Wrapper
{
    internal interface ITimer
    {
        void SetTimer(TimerCallback timerCallback, TimeSpan time);
        void DisposeTimer();
        void SetTimerForOneHour(TimerCallback timerCallback);
        void SetTimerForNextMidnight(TimerCallback timerCallback);
    }
}
