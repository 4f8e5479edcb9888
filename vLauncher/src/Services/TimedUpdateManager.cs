/*
 * A static timer raises GlobalTimedUpdate at the next 09:00 local time and then every 24 hours.
 * The static constructor runs on first use of the class, so the timer is created and started then,
 * with its first interval set to the time remaining until 09:00.
 */
using System;
using System.Timers;
using Timer = System.Timers.Timer;

namespace vLauncher.Services;

/// <summary>
/// Execute actions daily on 9am.
/// </summary>
public static class TimedUpdateManager
{
    private static Timer updateTimer;

    static TimedUpdateManager()
    {
        // Milliseconds until the next 09:00; at 08:30 this is 1,800,000.
        updateTimer = new Timer((int)((nextUpdate - DateTime.Now).Ticks / TimeSpan.TicksPerMillisecond));
        updateTimer.AutoReset = true;
        updateTimer.Elapsed += (sender, e) =>
        {
            // After the first firing the interval becomes one day (86,400,000 ms); AutoReset keeps
            // it repeating.
            updateTimer.Interval = 86400000;
            GlobalTimedUpdate?.Invoke(sender, e);
        };
        updateTimer.Start();
    }

    private static DateTime nextUpdate
    {
        get
        {
            DateTime dateTime;
            // At 09:00 or later today's slot has passed, so tomorrow's is used.
            if (DateTime.Now.ToLocalTime().Hour >= 9)
            {
                var tomorrow = DateTime.Now.ToLocalTime().AddDays(1);
                dateTime = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, 9, 0, 0);
            }
            else
            {
                dateTime = new DateTime(DateTime.Now.ToLocalTime().Year, DateTime.Now.ToLocalTime().Month,
                    DateTime.Now.ToLocalTime().Day, 9, 0, 0);
            }

            return dateTime;
        }
    }

    public delegate void GlobalTimeUpdateEventHandler(object sender, ElapsedEventArgs e);

    public static event GlobalTimeUpdateEventHandler? GlobalTimedUpdate;
}
