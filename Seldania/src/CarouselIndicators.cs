/*
 * The dots under a carousel: one for each item of ItemsSource, the one at Position marked in the
 * primary colour.
 */
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Seldania
{
    public class CarouselIndicators : StackLayout
    {
        /// <summary>
        /// Setting Position rebuilds every dot through Refresh; a Position outside 0 to count-1
        /// leaves every dot in the separator colour.
        /// </summary>
        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselIndicators), 0,
                propertyChanged: (bindable, oldValue, newValue) => ((CarouselIndicators)bindable).Refresh());

        /// <summary>
        /// Refresh runs when this property is set to a different value; adding items to the same
        /// collection does not re-run it here.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselIndicators), null,
                propertyChanged: (bindable, oldValue, newValue) => ((CarouselIndicators)bindable).Refresh());

        public CarouselIndicators()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.Center;
            Spacing = 8;
        }

        public int Position
        {
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Refresh clears and recreates all dots. For example, 3 items with Position 1 give
        /// separator, primary and separator dots.
        /// </summary>
        void Refresh()
        {
            Children.Clear();
            // Count enumerates the whole source; a null source gives no dots.
            var count = ItemsSource == null ? 0 : ItemsSource.Cast<object>().Count();
            for (var i = 0; i < count; i++)
            {
                // An 8 by 8 box with corner radius 4 draws a circle.
                Children.Add(new BoxView
                {
                    WidthRequest = 8,
                    HeightRequest = 8,
                    CornerRadius = 4,
                    Color = i == Position ? App.PrimaryColor : App.SeparatorColor
                });
            }
        }
    }
}
