/*
 * A horizontal scroll view that shows one view per item of ItemsSource, made from ItemTemplate
 * (a ViewCell's view or a view).
 */
using System.Collections;
using Xamarin.Forms;

namespace Seldania
{
	public class XScrollView : ScrollView
	{
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
			nameof(ItemsSource), typeof(IEnumerable), typeof(XScrollView), null, propertyChanged: (b, o, n) => ((XScrollView)b).Render());

		public XScrollView()
		{
			Orientation = ScrollOrientation.Horizontal;
		}

		public IEnumerable ItemsSource
		{
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		public DataTemplate ItemTemplate { get; set; }

		void Render()
		{
			var stack = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
			foreach (var item in ItemsSource ?? new object[0])
			{
				var content = ItemTemplate.CreateContent();
				var view = content as View ?? ((ViewCell)content).View;
				view.BindingContext = item;
				stack.Children.Add(view);
			}
			Content = stack;
		}
	}
}
