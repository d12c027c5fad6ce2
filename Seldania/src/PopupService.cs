/*
 * Shows alerts, yes/no questions, action sheets, interstitial ads and a rating dialog sequence,
 * one at a time, using the _isPopupShowing flag. Each Async method checks the flag and sets it
 * before switching to the main thread. It then checks that the owner is visible, shows the dialog
 * on MainPage and completes a TaskCompletionSource. In every branch it clears the flag. A request
 * made while the flag is set is skipped with a completed default result: a plain task, false,
 * null, or a null bool?. The callback variants wrap the Async methods and run their callbacks on
 * the synchronization context captured at call time. DisplayRatingRequestAsync holds the flag
 * itself and passes ignoreLock so its own questions are not skipped.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Seldania
{	
	public class PopupService : IPopupService
	{
		/// <summary>
		/// The one gate shared by every popup kind; it is volatile so reads on other threads see
		/// the latest write.
		/// </summary>
		private volatile bool _isPopupShowing;

		protected ILogger Logger => DependencyService.Get <ILogger>();
		protected IRating Rating => DependencyService.Get <IRating>();
		public bool IsPopupShowing => _isPopupShowing;

		public void DisplayAlert (object owner, string title, string message, string close, Action onClose = null)
		{
			Helper.TRACE_START ("DisplayAlert", title);

			// TaskScheduler.FromCurrentSynchronizationContext throws InvalidOperationException
			// when the calling thread has no synchronization context.
			DisplayAlertAsync(owner, title, message, close)
			.ContinueWith ( 
				t => 
				{
					// A skipped alert returns Task.FromResult, which ran to completion, so onClose
					// runs even when nothing was shown; a faulted alert skips it.
					if (t.Status == TaskStatus.RanToCompletion)
					{	
						onClose?.Invoke();
					}	
					Helper.TRACE_END ("DisplayAlert", title);
				},
				TaskScheduler.FromCurrentSynchronizationContext ());
		}
		public Task DisplayAlertAsync (object owner, string title, string message, string close)
		{
			Helper.TRACE_START ("DisplayAlertAsync", title);

			var promise = new TaskCompletionSource<object> ();

			if (_isPopupShowing)
			{
				Helper.TRACE ("DisplayAlertAsync SKIPPED", title);
				// The caller cannot tell a skipped alert from one that was shown and closed.
				return Task.FromResult(0);
			}

			// The flag is set before switching to the main thread, so a second request arriving
			// before this dialog appears is already skipped.
			_isPopupShowing = true;
			ThreadHelper.BeginInvokeOnMainThread (() =>
			{
				if (IsVisible(owner))
				{
					var task = Application.Current.MainPage.DisplayAlert (title, message, close);
					task.ContinueWith(
							t=> 
							{
								if (t.IsFaulted)
								{	
									// Flatten().InnerException passes on the first underlying
									// exception instead of the AggregateException wrapper.
									promise.SetException (t.Exception.Flatten().InnerException);
									_isPopupShowing = false;
								}
								else if (t.Status == TaskStatus.RanToCompletion)
								{
									promise.SetResult (0);
									_isPopupShowing = false;
								}
								else	
								{
									promise.SetResult (0);
									_isPopupShowing = false;
								}

								Helper.TRACE_END ("DisplayAlertAsync", title);
							},
							TaskScheduler.FromCurrentSynchronizationContext());
				}
				else
				{
					_isPopupShowing = false;
					Helper.TRACE ("DisplayAlertAsync NOT VISIBLE", title);
					promise.SetResult (0);
				}
			}, silent: false);

			return  promise.Task;
		}			
	
		public void DisplayQuestion (object owner, string title, string message, string accept, string cancel, Action onAccept, Action onCancel = null, bool invertOniOS = false)
		{
			Helper.TRACE_START ("DisplayQuestion", title);
			
			DisplayQuestionAsync(owner, title, message, accept, cancel)
			.ContinueWith ( 
				t => 
				{
					// A false answer, a fault, or a skip (which yields false) all lead to
					// onCancel.
					if (t.Status == TaskStatus.RanToCompletion)
					{
						if (t.Result)
							onAccept?.Invoke();
						else	
							onCancel?.Invoke();	
					}	
					else
						onCancel?.Invoke();	

					Helper.TRACE_END ("DisplayQuestion", title);
				},
				TaskScheduler.FromCurrentSynchronizationContext ());
		}
		public Task<bool> DisplayQuestionAsync (object owner, string title, string message, string accept, string cancel, bool ignoreLock = false)
		{
			Helper.TRACE_START ("DisplayQuestionAsync", title);

			var promise = new TaskCompletionSource<bool> ();

			// With ignoreLock the flag is neither checked nor changed, so a caller that already
			// holds it keeps it.
			if (_isPopupShowing && !ignoreLock)
			{
				Helper.TRACE ("DisplayQuestionAsync SKIPPED", title);
				return Task.FromResult(false);
			}

			if (!ignoreLock)
			{
				_isPopupShowing = true;
			}

			ThreadHelper.BeginInvokeOnMainThread (() =>
			{
				if (IsVisible(owner))
				{
					var task = Application.Current.MainPage.DisplayAlert (title, message, accept, cancel);
					task.ContinueWith(
							t=> 
							{
								// The flag is cleared before the promise completes, so
								// continuations of the returned task see it cleared.
								if (!ignoreLock)
								{
									_isPopupShowing = false;
								}

								if (t.IsFaulted)
								{	
									promise.SetException (t.Exception.Flatten().InnerException);
								}
								else if (t.Status == TaskStatus.RanToCompletion)
								{
									promise.SetResult (t.Result);
								}
								else	
								{
									promise.SetResult (false);
								}

								Helper.TRACE_END ("DisplayQuestionAsync", title);
							},
							TaskScheduler.FromCurrentSynchronizationContext());
				}
				else
				{
					if (!ignoreLock)
					{
						_isPopupShowing = false;
					}
					Helper.TRACE ("DisplayQuestionAsync NOT VISIBLE", title);
					promise.SetResult (false);
				}
			}, silent: false);

			return  promise.Task;
		}

		public void DisplayActionSheet (object owner, string title, string[] items, string cancel, Action<string> onSuccess, Action onCancel = null, string destruction = null)
		{
			Helper.TRACE_START ("DisplayActionSheet", title);
			
			DisplayActionSheetAsync (owner, title, items, cancel, destruction)
			.ContinueWith ( 
				t => 
				{
					if (t.Status == TaskStatus.RanToCompletion)
					{
						var option = t.Result;
						// Example with cancel "Cancel": tapping "Cancel" arrives as null and calls
						// onCancel, while tapping "B" calls onSuccess("B"); with a null cancel, a
						// null result calls neither callback, and onSuccess must be non-null when
						// a real option is chosen.
						var isCancel = (option == null) || object.Equals(option, cancel);
						if (cancel != null && isCancel)
						{
							onCancel?.Invoke ();
						}
						else if (!isCancel)
						{
							onSuccess.Invoke (option);
						}
					}	
					else if (cancel != null)
						onCancel?.Invoke();	

					Helper.TRACE_END ("DisplayActionSheet", title);
				},
				TaskScheduler.FromCurrentSynchronizationContext ());
		}
		public Task<string> DisplayActionSheetAsync (object owner, string title, string[] items, string cancel, string destruction = null)
		{
			Helper.TRACE_START ("DisplayActionSheetAsync", title);
			if (_isPopupShowing) 
			{
				Helper.TRACE_START ("DisplayActionSheetAsync SKIPPED", title);
				// A skipped sheet returns null, the same value as a cancelled one.
				return Task.FromResult (default(string));
			}
		
			_isPopupShowing = true;

			var promise = new TaskCompletionSource<string> ();

			ThreadHelper.BeginInvokeOnMainThread (() =>
			{
				if (IsVisible(owner))
				{
					var task = Application.Current.MainPage.DisplayActionSheet (title, cancel, destruction, items);

					task.ContinueWith(
							t=> 
							{
								if (t.IsFaulted)
								{	
									promise.SetException (t.Exception.Flatten().InnerException);
									_isPopupShowing = false;
								}
								else if (t.Status == TaskStatus.RanToCompletion)
								{
									var option = t.Result;
									
									//Cancel Option may be null
									var isCancel = (option == null) || object.Equals(option, cancel);
									promise.SetResult (isCancel ? null : option);
									_isPopupShowing = false;
								}
								else	
								{
									promise.SetResult (null);
									_isPopupShowing = false;
								}

								Helper.TRACE_END ("DisplayActionSheetAsync", title);
							},
							TaskScheduler.FromCurrentSynchronizationContext());
				}
				else
				{
					_isPopupShowing = false;
					Helper.TRACE ("DisplayActionSheetAsync NOT VISIBLE", title);
					promise.SetResult (null);
				}
			}, silent: false);

			return promise.Task;
		}	

		public async Task<bool?> TryDisplayInterstitialAdAsync ()
		{
			Helper.TRACE_START ("DisplayInterstitialAd");

			if (_isPopupShowing)
			{
				Helper.TRACE ("DisplayInterstitialAd SKIPPED");
				// A null result means skipped, false means Show threw, and true means Show
				// returned normally.
				return default(bool?);
			}

			_isPopupShowing = true;

			var result = false;
			try
			{
				// Task.Yield makes the rest of the method run after the caller has received the
				// task.
				await Task.Yield();

				App.ServiceLocator.AdInterstitial.Show ();
				result = true;
					
				Helper.TRACE_END ("DisplayInterstitialAd");
			}
			catch (Exception e)
			{ 
				Logger.LogException(e);
			}
			finally
			{
				// The flag is released as soon as Show returns or throws.
				_isPopupShowing = false;
			}

			return result;
		}


		public async Task DisplayRatingRequestAsync()
		{
			Helper.TRACE_START ("DisplayRatingRequest");
			
			// Eligibility is checked before the flag, so an ineligible request never takes it.
			if (!Rating.CanRequestRating)
			{
				Helper.TRACE ("DisplayRatingRequest IGNORED");
				return;
			}

			if (_isPopupShowing)
			{
				Helper.TRACE ("DisplayRatingRequest SKIPPED");
				return;
			}

			_isPopupShowing = true;

			try
			{
				Rating.OnBeginRatingRequest ();

				// Saying yes asks for a rating and calls RateApp on acceptance; saying no asks for
				// feedback and calls LeaveFeedback on acceptance. A null owner makes IsVisible
				// fall back to App.IsRunning.
				if (await DisplayQuestionAsync(null, "", AppResources.TitleEnjoying, AppResources.Yess, AppResources.NotReally, ignoreLock: true))
				{
					if (await DisplayQuestionAsync(null, "", AppResources.MessageAskRating, AppResources.OkSure, AppResources.NoThanks, ignoreLock: true))
					{
						Rating.RateApp ();
					}
				}
				else if (await DisplayQuestionAsync(null, "", AppResources.TitleAskFeedback, AppResources.OkSure, AppResources.NoThanks, ignoreLock: true))
				{
					Rating.LeaveFeedback ();
				}

				Helper.TRACE_END ("DisplayRatingRequest");

			}
			catch (Exception e)
			{ 
				Logger.LogException(e);
			}
			finally
			{
				_isPopupShowing = false;
			}
		}

		/// <summary>
		/// Checks owner types in this order: BaseViewModel, BaseContentPage, BaseContentView, then
		/// any VisualElement. A BaseContentView uses its Page's IsAppeared when that Page is a
		/// BaseContentPage, and otherwise its own IsVisible; a null or other owner uses
		/// App.IsRunning.
		/// </summary>
		private bool IsVisible(object owner)
		{
			if (owner is BaseViewModel)
			{
				return (owner as BaseViewModel).IsVisible;
			}
			else if (owner is BaseContentPage)
			{
				return (owner as BaseContentPage).IsAppeared;
			}
			else if (owner is BaseContentView)
			{
				return ((owner as BaseContentView).Page as BaseContentPage)?.IsAppeared ?? (owner as BaseContentView).IsVisible;
			}
			else if (owner is VisualElement)
			{
				return ((VisualElement)owner).IsVisible;
			}

			Helper.TRACE ("[WARNING] Owner is not a ViewModel or BaseContentPage or VisualElement", owner);
			return App.IsRunning;
		}

	}
}
