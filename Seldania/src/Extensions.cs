/*
 * Extension helpers for Xamarin.Forms pages and views: a color is formatted as six hex digits,
 * Android pages get their content placed under a fixed-height navigation bar, and pages or views
 * get an activity indicator that takes the place of their content while a binding source reports
 * IsBusy. Each layout helper takes the current content, places it in a new zero-spacing grid and
 * sets that grid as the content.
 */
using System;
using Xamarin.Forms;

namespace Seldania
{
    public static class Extensions
    {
        /// <summary>
        /// Each channel, from 0 to 1, is scaled to 0-255 and rounded, and alpha is dropped; for
        /// example R 1, G 0.5, B 0 gives 255, 128, 0 and "FF8000".
        /// </summary>
        public static string ToHexString(this Color color)
        {
            int red = Convert.ToInt32(color.R * 255);
            int green = Convert.ToInt32(color.G * 255);
            int blue = Convert.ToInt32(color.B * 255);

            return string.Format("{0:X2}{1:X2}{2:X2}", red, green, blue);
        }

        public static void AddNavigationBarOnAndroid(this ContentPage page, object bindingContext, bool transparent = false)
        {

            // On any other platform the page is left unchanged.
            if (Device.OS == TargetPlatform.Android)
            {
                var grid = new Grid { RowSpacing = 0, ColumnSpacing = 0, Padding = 0 };

                // Row 0 is a fixed 56-unit bar row; the star row below it gives the original
                // content all remaining height.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(56, GridUnitType.Absolute) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                grid.Children.Add(new AndroidNavigationBar(transparent) { BindingContext = bindingContext }, 0, 0);
                grid.Children.Add(page.Content, 0, 1);

                page.Content = grid;
            }
        }


        /// <summary>
        /// The bar of a page that is its own binding context: it shows the page's title.
        /// </summary>
        public static void AddNavigationBarOnAndroid(this ContentPage page, bool transparent = false)
        {
            page.AddNavigationBarOnAndroid(page, transparent);
        }

        public static void AddActivityIndicator(this ContentPage page, object bindingContext, Color color)
        {
            var oldContent = page.Content;

            var activityIndicator = new ContentView
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Content = new ActivityIndicator { Color = color, IsRunning = true }
            };

            // The old content is detached from the page before it is added to the grid.
            page.Content = null;

            var grid = new Grid { RowSpacing = 0, ColumnSpacing = 0, Padding = 0, Margin = 0 };

            // The indicator is visible while IsBusy is true, and the old content, through the
            // inverted binding, while it is false, so the two can share cell 0,0.
            activityIndicator.SetBinding(ContentPage.IsVisibleProperty, new Binding("IsBusy", source: bindingContext));

            if (oldContent != null)
            {
                oldContent.SetBinding(ContentPage.IsVisibleProperty, new Binding("IsBusy", source: bindingContext, converter: new InverseBooleanConverter()));
            }

            grid.Children.Add(activityIndicator, 0, 0);

            if (oldContent != null)
            {
                grid.Children.Add(oldContent, 0, 0);
            }
            page.Content = grid;
        }

        /// <summary>
        /// Works like the page overload, but on a ContentView's content.
        /// </summary>
        public static void AddActivityIndicator(this ContentView view, object bindingContext, Color color)
        {
            var oldContent = view.Content;

            var activityIndicator = new ContentView
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Content = new ActivityIndicator { Color = color, IsRunning = true }
            };

            view.Content = null;

            var grid = new Grid { RowSpacing = 0, ColumnSpacing = 0, Padding = 0, Margin = 0 };

            activityIndicator.SetBinding(ContentPage.IsVisibleProperty, new Binding("IsBusy", source: bindingContext));

            if (oldContent != null)
            {
                oldContent.SetBinding(ContentPage.IsVisibleProperty, new Binding("IsBusy", source: bindingContext, converter: new InverseBooleanConverter()));
            }

            grid.Children.Add(activityIndicator, 0, 0);

            if (oldContent != null)
            {
                grid.Children.Add(oldContent, 0, 0);
            }

            view.Content = grid;
        }


    }
}
