/*
 * Base for slide-over menu pages, with the same service properties as the content page base, each
 * resolved from the dependency service on every access. It forwards the appear and disappear
 * events to a view model bound as the page's context.
 */
using System;
using SlideOverKit;
using Xamarin.Forms;

namespace Seldania
{
	public class MenuContainerPage : SlideOverKit.MenuContainerPage
	{
		protected AnimationHelper Animations;

		protected IPopupService Popup =>
			DependencyService.Get<IPopupService>();

		protected IApi Api =>
			DependencyService.Get<IApi>();

		protected ILogger Logger =>
			DependencyService.Get<ILogger>();

		protected ILocalize Localize =>
			DependencyService.Get<ILocalize>();

		protected IState State =>
			DependencyService.Get<IState>();

		protected IConfiguration Configuration =>
			DependencyService.Get<IConfiguration>();

		protected IRepository Repository =>
			DependencyService.Get<IRepository>();

		public MenuContainerPage()
		{
			Animations = new AnimationHelper();
		}

		public bool IsAppeared { get; private set; }

		/// <summary>
		/// IsAppeared turns true before the view model's appearing work is awaited, and the
		/// framework gets control back before that work ends.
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
		/// The flag turns false only once the view model's disappearing work has finished, so that
		/// work still sees it as true.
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
