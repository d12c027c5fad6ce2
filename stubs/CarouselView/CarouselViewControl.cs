// Stand-in for the CarouselView.FormsPlugin package (cross-platform part): a carousel over its items
// and their template (nothing is drawn); a new Position raises PositionSelected with that position.
using System;
using System.Collections;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
	/// <summary>
	/// A two-way Position raises PositionSelected with the new index when set to a different value;
	/// setting the same value raises nothing.
	/// </summary>
	public class CarouselViewControl : View
	{
		public static readonly BindableProperty ItemsSourceProperty =
			BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null);

		public static readonly BindableProperty ItemTemplateProperty =
			BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselViewControl), null);

		public static readonly BindableProperty PositionProperty =
			BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay,
				propertyChanged: (bindable, oldValue, newValue) =>
					((CarouselViewControl)bindable).PositionSelected?.Invoke(bindable, (int)newValue));

		public event EventHandler<int> PositionSelected;

		public IEnumerable ItemsSource
		{
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		public DataTemplate ItemTemplate
		{
			get { return (DataTemplate)GetValue(ItemTemplateProperty); }
			set { SetValue(ItemTemplateProperty, value); }
		}

		public int Position
		{
			get { return (int)GetValue(PositionProperty); }
			set { SetValue(PositionProperty, value); }
		}
	}
}
