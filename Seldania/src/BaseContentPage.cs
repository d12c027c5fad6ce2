/*
 * Base page that gives its subclasses shared services and passes the page's appear and disappear
 * events on to a view model bound as its context. Each service property asks the dependency
 * service again on every access, so nothing is cached on the page.
 */
using System;

namespace Seldania
{
	public class BaseContentPage : Xamarin.Forms.ContentPage
	{
		protected AnimationHelper Animations;

		protected IPopupService Popup =>
			Xamarin.Forms.DependencyService.Get<IPopupService>();

		protected IApi Api =>
			Xamarin.Forms.DependencyService.Get<IApi>();

		protected ILogger Logger =>
			Xamarin.Forms.DependencyService.Get<ILogger>();

		protected ILocalize Localize =>
			Xamarin.Forms.DependencyService.Get<ILocalize>();

		protected IState State =>
			Xamarin.Forms.DependencyService.Get<IState>();

		protected IConfiguration Configuration =>
			Xamarin.Forms.DependencyService.Get<IConfiguration>();

		protected IRepository Repository =>
			Xamarin.Forms.DependencyService.Get<IRepository>();

		protected IInAppService InApp =>
			Xamarin.Forms.DependencyService.Get<IInAppService>();

		public BaseContentPage()
		{
			Animations = new AnimationHelper();
		}

		public bool IsAppeared { get; private set; }

		/// <summary>
		/// IsAppeared is set before the view model's appearing work is awaited, so that work
		/// already sees the page as shown. Being async void, this override returns to the framework
		/// before that work finishes.
		/// </summary>
		protected override async void OnAppearing()
		{
			base.OnAppearing();

			Helper.TRACE($"{this.GetType().Name}.OnAppearing");

			IsAppeared = true;

			if (BindingContext is BaseViewModel viewmodel)
			{
				await viewmodel.OnAppearing();
			}
		}

		/// <summary>
		/// The flag is cleared only after the view model's disappearing work completes, so it still
		/// reads true during that work.
		/// </summary>
		protected override async void OnDisappearing()
		{
			base.OnDisappearing();

			Helper.TRACE($"{this.GetType().Name}.OnDisappearing");

			if (BindingContext is BaseViewModel viewmodel)
			{
				await viewmodel.OnDisappearing();
			}

			IsAppeared = false;
		}
	}
}
