/*
 * A navigation bar view whose back tap pops the current page. Taps are ignored while the binding
 * context, either a view model or a page, reports itself busy, and while an earlier pop is still
 * being awaited. The guard flag is cleared when the pop ends, even if it throws, and again on
 * every size allocation.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Seldania
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AndroidNavigationBar : ContentView
    {
        private bool _executing;

        public AndroidNavigationBar(bool transparent = false)
        {
            InitializeComponent();

            // A transparent bar hides its title label.
            if (transparent)
            {
                this.lblTitle.IsVisible = false;
            }
        }

        async void HandleBackTapped(object sender, EventArgs e)
        {
            var viewModel = this.BindingContext as BaseViewModel;

            if (viewModel != null && viewModel.IsBusy)
                return;

            var content = this.BindingContext as ContentPage;

            if (content != null && content.IsBusy)
            {
                return;
            }

            if (this._executing)
                return;

            this._executing = true;

            try
            {
                await this.Navigation.PopAsync();
            }
            finally
            {
                this._executing = false;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            this._executing = false;
        }
    }
}
