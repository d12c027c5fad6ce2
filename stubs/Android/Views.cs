// Stand-in for Mono.Android's Android.Views, Android.Widget and Android.Util: views that keep
// their state (padding, focus, text and selection of an EditText), the window, and the device log
// (printed through the screen printer).
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	public interface IViewParent
	{
	}

	public enum StatusBarVisibility
	{
		Visible = 0
	}

	public enum LayerType
	{
		Software = 1

	}

	public enum MeasureSpecMode
	{
		Unspecified = 0,
		Exactly = 0x40000000,
		AtMost = unchecked((int)0x80000000)
	}

	public class MotionEvent : Java.Lang.Object
	{
	}

	public class View : Java.Lang.Object, Drawable.ICallback
	{
		public View(Context context)
		{
			Context = context;
		}

		public View(Context context, IAttributeSet attrs)
			: this(context)
		{
		}

		public View(Context context, IAttributeSet attrs, int defStyleAttr)
			: this(context)
		{
		}

		public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
			: this(context)
		{
		}

		public View(IntPtr javaReference, JniHandleOwnership transfer)
		{
		}

		public Context Context { get; }
		public IViewParent Parent { get; internal set; }

		// Null while the view is not attached to a window.
		public Handler Handler
		{
			// Always null in this stub, even for an attached view, unlike Android, which gives the
			// attached window's handler.
			get { return null; }
		}

		/// <summary>
		/// Width and Height stay 0 here, since nothing in this stub sets them; Android sets them
		/// after layout.
		/// </summary>
		public int Width { get; private set; }
		public int Height { get; private set; }

		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }
		public Drawable Background { get; private set; }
		public StatusBarVisibility SystemUiVisibility { get; set; }
		public bool IsHardwareAccelerated
		{
			get { return false; }
		}

		protected int SuggestedMinimumWidth
		{
			get { return 0; }
		}

		protected int SuggestedMinimumHeight
		{
			get { return 0; }
		}

		public virtual bool Pressed { get; set; }
		public virtual bool Activated { get; set; }
		public virtual bool Selected { get; set; }
		public virtual int Baseline
		{
			get { return -1; }
		}

		public bool IsFocused
		{
			get { return (Context as Activity)?.CurrentFocus == this; }
		}

		public bool RequestFocus()
		{
			(Context as Activity)?.SetFocus(this);
			return true;
		}

		public void Invalidate()
		{
		}

		public void RequestLayout()
		{
		}

		public void SetPadding(int left, int top, int right, int bottom)
		{
			PaddingLeft = left;
			PaddingTop = top;
			PaddingRight = right;
			PaddingBottom = bottom;
		}


		public bool LongClickable { get; set; }

		// Nothing presses a view long on this device; the handlers are kept.
		public event EventHandler<LongClickEventArgs> LongClick;

		public class LongClickEventArgs : EventArgs
		{
			public bool Handled { get; set; }
		}

		public void SetBackgroundDrawable(Drawable background)
		{
			Background = background;
		}

		public void SetLayerType(LayerType layerType, Paint paint)
		{
		}

		public int[] GetDrawableState()
		{
			return new int[0];
		}

		public void UnscheduleDrawable(Drawable who)
		{
		}

		public virtual void InvalidateDrawable(Drawable drawable)
		{
			if (VerifyDrawable(drawable))
				Invalidate();
		}

		protected virtual bool VerifyDrawable(Drawable who)
		{
			return who != null && who == Background;
		}

		public static int ResolveSize(int size, int measureSpec)
		{
			var specSize = MeasureSpec.GetSize(measureSpec);
			switch (MeasureSpec.GetMode(measureSpec))
			{
				case MeasureSpecMode.AtMost:
					return Math.Min(size, specSize);
				case MeasureSpecMode.Exactly:
					return specSize;
				default:
					return size;
			}
		}

		/// <summary>
		/// Stores nothing in this stub, unlike Android, which records the measured size that
		/// onMeasure must set.
		/// </summary>
		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
		{
		}

		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			SetMeasuredDimension(ResolveSize(SuggestedMinimumWidth, widthMeasureSpec), ResolveSize(SuggestedMinimumHeight, heightMeasureSpec));
		}

		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
		}

		protected virtual void OnAttachedToWindow()
		{
		}

		protected virtual void OnDraw(Canvas canvas)
		{
		}

		protected virtual void DispatchDraw(Canvas canvas)
		{
		}

		public static class MeasureSpec
		{
			public static MeasureSpecMode GetMode(int measureSpec)
			{
				return (MeasureSpecMode)(measureSpec & unchecked((int)0xC0000000));
			}

			public static int GetSize(int measureSpec)
			{
				return measureSpec & 0x3FFFFFFF;
			}
		}
	}

	public class ViewGroup : View, IViewParent
	{
		public ViewGroup(Context context)
			: base(context)
		{
		}

		public void AddView(View child)
		{
			// Only sets Parent; Android also adds the child to the group and throws if it already
			// has a parent.
			child.Parent = this;
		}
	}

	public class Window : Java.Lang.Object
	{
		internal Window(Activity activity)
		{
			DecorView = new ViewGroup(activity);
		}

		public View DecorView { get; }

		public void SetStatusBarColor(Color color)
		{
		}
	}
}

namespace Android.Widget
{
	using Android.Text;
	using Android.Views;

	public class TextView : View
	{
		string _text = "";

		public TextView(Context context)
			: base(context)
		{
		}

		public event EventHandler<TextChangedEventArgs> TextChanged;


		public string Text
		{
			get { return _text; }
			set
			{
				_text = value ?? "";
				OnTextSet();
				TextChanged?.Invoke(this, new TextChangedEventArgs());
			}
		}

		protected virtual void OnTextSet()
		{
		}

		public void SetCursorVisible(bool visible)
		{
		}
	}

	// Setting the text puts the cursor at its start, as Android's EditText does.
	public class EditText : TextView
	{
		public EditText(Context context)
			: base(context)
		{
		}

		public int SelectionStart { get; private set; }
		public int SelectionEnd { get; private set; }

		protected override void OnTextSet()
		{
			SelectionStart = SelectionEnd = 0;
		}

		public void SetSelection(int index)
		{
			SetSelection(index, index);
		}

		public void SetSelection(int start, int stop)
		{
			// Android throws Java's IndexOutOfBoundsException here; this stub throws .NET's
			// IndexOutOfRangeException instead.
			if (start < 0 || stop < 0 || start > Text.Length || stop > Text.Length)
				throw new IndexOutOfRangeException("setSelection " + start + ", " + stop + " out of bounds (length " + Text.Length + ")");
			SelectionStart = start;
			SelectionEnd = stop;
		}
	}


}

namespace Android.Text
{
	public class TextChangedEventArgs : EventArgs
	{
	}

}

namespace Android.Util
{
	public interface IAttributeSet
	{
	}

	public static class Log
	{
		static int Print(string level, string tag, string msg)
		{
			Xamarin.Forms.Platform.Android.Screen.Print("log " + level + "/" + tag + ": " + msg);
			// Always 0 here; Android's Log returns the number of bytes written.
			return 0;
		}

		public static int Debug(string tag, string msg)
		{
			return Print("D", tag, msg);
		}

		public static int Info(string tag, string msg)
		{
			return Print("I", tag, msg);
		}

		public static int Error(string tag, string msg)
		{
			return Print("E", tag, msg);
		}
	}
}
