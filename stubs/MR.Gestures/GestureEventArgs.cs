// Stand-in for the MR.Gestures package (cross-platform part): the arguments its gesture commands
// pass, with the members the app reads.
using System;
using Xamarin.Forms;

namespace MR.Gestures
{
	public class DownUpEventArgs : EventArgs
	{
	}

	public class TapEventArgs : EventArgs
	{
	}

	public class LongPressEventArgs : EventArgs
	{
	}

	public class PinchEventArgs : EventArgs
	{
		// The scale change since the last pinch event.
		public double DeltaScale { get; set; }

		// The view's bounds on the screen.
		public Rectangle ViewPosition { get; set; }
	}

	public class PanEventArgs : EventArgs
	{
		// The distance moved since the last pan event.
		public Point DeltaDistance { get; set; }

		// The view's bounds on the screen.
		public Rectangle ViewPosition { get; set; }
	}

	public class SwipeEventArgs : EventArgs
	{
	}

	public class RotateEventArgs : EventArgs
	{
	}
}
