/*
 * Publishes the time left on the current chat, refreshed once a second by a timer started in the
 * constructor. The two fields back LeftTime and IsFinalCountdown.
 */
using System;
using Xamarin.Forms;

namespace Seldania
{
	public class CountdownViewModel : BaseViewModel
	{
		TimeSpan? _leftTime;
		bool _isFinalCountdown;

		public CountdownViewModel()
		{
			// The timer holds the view model weakly and stops once it is collected.
			var self = new WeakReference<CountdownViewModel>(this);
			Device.StartTimer(TimeSpan.FromSeconds(1), () =>
			{
				CountdownViewModel viewModel;
				if (!self.TryGetTarget(out viewModel))
					return false;
				viewModel.RefreshLeftTime();
				return true;
			});
		}

		public TimeSpan? LeftTime
		{
			get { return _leftTime; }
			set { SetProperty(ref _leftTime, value); }
		}

		public bool IsFinalCountdown
		{
			get { return _isFinalCountdown; }
			set { SetProperty(ref _isFinalCountdown, value); }
		}

		protected virtual Chat MonitoredChat => State.CurrentChat;

		protected void RefreshLeftTime()
		{
			TimeSpan? leftTime = default(TimeSpan?);

			// LeftTime is null unless the monitored chat is the current chat, which matters for
			// subclasses that override MonitoredChat.
			if (MonitoredChat != null && MonitoredChat.Equals(State.CurrentChat))
			{
				leftTime = MonitoredChat.EndTimeUtc - DateTime.UtcNow;
				if (leftTime.Value.TotalMinutes < 0)
					leftTime = TimeSpan.Zero;
			}

			LeftTime = leftTime;
			// For example, 45 minutes left gives true, while an ended chat, clamped to zero, gives
			// false.
			IsFinalCountdown = LeftTime.HasValue
							   && LeftTime.Value.TotalMinutes < 60
							   && LeftTime.Value.TotalMinutes > 0;
		}
	}
}
