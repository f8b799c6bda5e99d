/*
 * Keeps the scanning indicator visible for at least MinDuration. Show records the time and bumps a
 * version counter. Hide hides at once if that time has passed; otherwise it schedules a delayed
 * hide. The delayed hide is skipped if the window has closed or Show ran again in the meantime.
 * The clock and the scheduler are settable properties.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Services
{
	internal sealed class ScanningIndicator
	{
		internal static readonly TimeSpan MinDuration = TimeSpan.FromMilliseconds(300.0);

		private readonly Func<bool> isVisible;

		private readonly Action<bool> setVisible;

		private readonly Func<bool> isClosed;

		private readonly Func<ILogAlcoholMarkingPlugin> log;

		private DateTime shownAt;

		private int version;

		internal Func<DateTime> UtcNow { get; set; } = () => DateTime.UtcNow;


		internal Action<TimeSpan, Action> ScheduleDelayed { get; set; } = delegate(TimeSpan delay, Action action)
		{
			// The action runs on a thread-pool thread, so setVisible may be called away from the
			// caller's thread.
			Task.Delay(delay).ContinueWith(delegate
			{
				action();
			}, TaskScheduler.Default);
		};


		public ScanningIndicator(Func<bool> isVisible, Action<bool> setVisible, Func<bool> isClosed, Func<ILogAlcoholMarkingPlugin> log)
		{
			this.isVisible = isVisible;
			this.setVisible = setVisible;
			this.isClosed = isClosed;
			this.log = log;
		}

		public void Show()
		{
			shownAt = UtcNow();
			Interlocked.Increment(ref version);
			setVisible(obj: true);
		}

		public void Hide()
		{
			if (isVisible())
			{
				// If the indicator was shown 120 ms ago, the delay is 300 - 120 = 180 ms.
				TimeSpan delay = MinDuration - (UtcNow() - shownAt);
				if (delay <= TimeSpan.Zero)
				{
					setVisible(obj: false);
					return;
				}
				// Any Show before the delay ends changes the version, so this stale hide cannot
				// hide the new showing.
				int shownVersion = Volatile.Read(ref version);
				ScheduleDelayed(delay, delegate
				{
					try
					{
						if (!isClosed() && shownVersion == Volatile.Read(ref version))
						{
							setVisible(obj: false);
						}
					}
					catch (Exception ex)
					{
						log().Error("Failed to hide the scanning indicator.", ex);
					}
				});
			}
		}
	}
}
