// Stand-in for the XamSvg package's Xamarin.Forms view (XamSvg.XamForms.SvgImage): a view that
// shows an SVG picture ("res:name") recoloured by a colour mapping ("from=to"); a tap on it raises
// Clicked.
using System;
using Xamarin.Forms;

namespace XamSvg.XamForms
{
	public class SvgImage : View
	{
		public static readonly BindableProperty SvgProperty =
			BindableProperty.Create(nameof(Svg), typeof(string), typeof(SvgImage), null);

		public static readonly BindableProperty ColorMappingProperty =
			BindableProperty.Create(nameof(ColorMapping), typeof(string), typeof(SvgImage), null);

		public static readonly BindableProperty ColorMappingSelectedProperty =
			BindableProperty.Create(nameof(ColorMappingSelected), typeof(string), typeof(SvgImage), null);

		public event EventHandler Clicked;

		public SvgImage()
		{
			var tap = new TapGestureRecognizer();
			tap.Tapped += (sender, e) => Clicked?.Invoke(this, EventArgs.Empty);
			GestureRecognizers.Add(tap);
		}

		public string Svg
		{
			get { return (string)GetValue(SvgProperty); }
			set { SetValue(SvgProperty, value); }
		}

		public string ColorMapping
		{
			get { return (string)GetValue(ColorMappingProperty); }
			set { SetValue(ColorMappingProperty, value); }
		}

		public string ColorMappingSelected
		{
			get { return (string)GetValue(ColorMappingSelectedProperty); }
			set { SetValue(ColorMappingSelectedProperty, value); }
		}
	}
}
