// Stand-in for the MR.Gestures package (cross-platform part): a ContentView with commands for the
// pan and pinch gestures on its content (the stand-in device makes no gestures, so none is run).
using System.Windows.Input;
using Xamarin.Forms;

namespace MR.Gestures
{
	public class ContentView : Xamarin.Forms.ContentView
	{
		public static readonly BindableProperty PanningCommandProperty =
			BindableProperty.Create(nameof(PanningCommand), typeof(ICommand), typeof(ContentView), null);

		public static readonly BindableProperty PinchingCommandProperty =
			BindableProperty.Create(nameof(PinchingCommand), typeof(ICommand), typeof(ContentView), null);

		// Takes a PanEventArgs while the content is panned.
		public ICommand PanningCommand
		{
			get { return (ICommand)GetValue(PanningCommandProperty); }
			set { SetValue(PanningCommandProperty, value); }
		}

		// Takes a PinchEventArgs while the content is pinched.
		public ICommand PinchingCommand
		{
			get { return (ICommand)GetValue(PinchingCommandProperty); }
			set { SetValue(PinchingCommandProperty, value); }
		}
	}
}
