/*
 * Detects that timer ticks were held up or the clock jumped by comparing UTC time between ticks. A
 * timer created on first use of the class ticks at once and then every 60 seconds. Each tick
 * measures the time since the previous tick, and when that reaches 90 seconds it raises
 * SystemDefrosted with the current time.
 */
using System;
using System.Threading;

namespace AlphaControlAgent.Classes.SystemFreezeEvents
{
	public static class SystemFreezeListener
	{
		public static event SystemDefrostEventHandler SystemDefrosted;
		private static readonly TimeSpan _loopTime;
		private static readonly TimeSpan _maxDeltaTime;
		private static DateTime _lastDateTime;
		private static readonly Timer _timer;


        static SystemFreezeListener()
		{
			_loopTime = TimeSpan.FromSeconds(60);
			_maxDeltaTime = TimeSpan.FromSeconds(90);
			_lastDateTime = DateTime.UtcNow;

			_timer = new Timer(CompareTimes, null, TimeSpan.Zero, _loopTime);
		}


		private static void CompareTimes(object state)
		{
			var now = DateTime.UtcNow;
			var deltaTime = now - _lastDateTime;
			_lastDateTime = now;

            // A ten-minute suspend gives a delta near 600 seconds and raises the event; the first
            // tick at startup gives nearly zero and does not.
            if (deltaTime < _maxDeltaTime)
				return;

            SystemDefrosted?.Invoke(null, new DefrostEventArgs(now));
		}
	}
}
