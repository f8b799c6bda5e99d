/*
 * Records whether the user has pressed keys, typed text, clicked, scrolled, touched or used a
 * stylus since the last check. Subscribe hooks the input manager's pre-notify event for the
 * current thread, and each matching input sets a flag. Take reads and clears that flag atomically,
 * so a burst of input is reported once. Unsubscribe removes the handler on the dispatcher captured
 * at subscription.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Services
{
	internal sealed class UserInputActivityTracker
	{
		private readonly Func<ILogAlcoholMarkingPlugin> log;

		private int hasUserActivity;

		private bool isSubscribed;

		private Dispatcher uiDispatcher;

		public UserInputActivityTracker(Func<ILogAlcoholMarkingPlugin> log)
		{
			this.log = log;
		}

		public void Subscribe()
		{
			try
			{
				// The dispatcher is kept so that Unsubscribe can reach the same thread's
				// InputManager from any thread.
				uiDispatcher = Dispatcher.CurrentDispatcher;
				// Removing before adding keeps a repeated Subscribe from attaching the handler
				// twice.
				InputManager.Current.PreNotifyInput -= OnPreNotifyInput;
				InputManager.Current.PreNotifyInput += OnPreNotifyInput;
				isSubscribed = true;
			}
			catch (Exception ex)
			{
				log().Error("Failed to subscribe to user input in the inventarisation window. User actions (except scanning and draft saves) will not be reported to other terminals.", ex);
			}
		}

		public void Unsubscribe()
		{
			if (isSubscribed)
			{
				UnsubscribeOnUiThread();
			}
		}

		private void UnsubscribeOnUiThread()
		{
			try
			{
				// The flag is cleared first, so later Unsubscribe calls do nothing even if this
				// removal fails.
				isSubscribed = false;
				Dispatcher dispatcher = uiDispatcher;
				if (dispatcher != null)
				{
					if (dispatcher.CheckAccess())
					{
						InputManager.Current.PreNotifyInput -= OnPreNotifyInput;
					}
					else
					{
						// From another thread the removal is queued and runs later on the UI
						// thread; this call does not wait for it.
						uiDispatcher.BeginInvoke(new Action(delegate
						{
							InputManager.Current.PreNotifyInput -= OnPreNotifyInput;
						}));
					}
				}
			}
			catch (Exception ex)
			{
				log().Error("Failed to unsubscribe from user input in the inventarisation window.", ex);
			}
		}

		public void Register()
		{
			Interlocked.Exchange(ref hasUserActivity, 1);
		}

		public bool Take()
		{
			// Any number of Register calls make the next Take return true once; later calls return
			// false until new input arrives.
			return Interlocked.Exchange(ref hasUserActivity, 0) == 1;
		}

		public static bool IsUserInput(InputEventArgs input)
		{
			// Plain mouse moves and null input match none of these types and do not count as
			// activity.
			if (!(input is KeyEventArgs) && !(input is TextCompositionEventArgs) && !(input is MouseButtonEventArgs) && !(input is MouseWheelEventArgs) && !(input is TouchEventArgs))
			{
				return input is StylusDownEventArgs;
			}
			return true;
		}

		private void OnPreNotifyInput(object sender, NotifyInputEventArgs e)
		{
			if (IsUserInput(e.StagingItem?.Input))
			{
				Register();
			}
		}
	}
}
