// Stand-in for Mono.Android's Android.Graphics (+ .Drawables, .Drawables.Shapes), Android.Text
// (+ .Style) and Android.Database. Bitmap and BitmapFactory decode, scale and encode pictures with
// SkiaSharp; the drawing types (Canvas, Paint, layouts) keep their values and draw nothing, since
// no screen is rendered.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public struct Color
	{
		/// <summary>
		/// The channels are dropped, so every Color here is the same empty value and Transparent,
		/// Wheat and the result of ToAndroid can't be told apart, unlike Mono.Android's Color,
		/// which holds the ARGB value.
		/// </summary>
		public Color(int r, int g, int b, int a)
		{
		}

		public static Color Transparent
		{
			get { return new Color(0, 0, 0, 0); }
		}

		public static Color Wheat
		{
			get { return new Color(0xF5, 0xDE, 0xB3, 0xFF); }
		}

	}

	public class Rect : Java.Lang.Object
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		public int Width()
		{
			return Right - Left;
		}

		public int Height()
		{
			return Bottom - Top;
		}
	}

	public class Canvas : Java.Lang.Object
	{
		readonly Rect _clip = new Rect();

		public int Width
		{
			get { return _clip.Width(); }
		}

		public void DrawColor(Color color)
		{
		}

		public void DrawPaint(Paint paint)
		{
		}

		public int Save()
		{
			return 1;
		}

		public void Restore()
		{
		}

		/// <summary>
		/// The clip here is never set, so all four sides come out 0 and this gives false, where
		/// Android gives the canvas's clip and true when it isn't empty.
		/// </summary>
		public bool GetClipBounds(Rect bounds)
		{
			bounds.Left = _clip.Left;
			bounds.Top = _clip.Top;
			bounds.Right = _clip.Right;
			bounds.Bottom = _clip.Bottom;
			return !(bounds.Width() == 0 || bounds.Height() == 0);
		}

		public void Translate(float dx, float dy)
		{
		}
	}

	public class Shader : Java.Lang.Object
	{
		public enum TileMode
		{
			Clamp = 0
		}
	}

	public class LinearGradient : Shader
	{
		public LinearGradient(float x0, float y0, float x1, float y1, Color color0, Color color1, TileMode tile)
		{
		}
	}

	public enum TypefaceStyle
	{
		Normal = 0,
		Bold = 1
	}

	public class Typeface : Java.Lang.Object
	{
		public TypefaceStyle Style { get; set; }
	}

	public class Paint : Java.Lang.Object
	{
		public bool Dither { get; set; }
		public Color Color { get; set; }
		public float TextSize { get; set; }
		public float StrokeWidth { get; set; }
		public Typeface Typeface { get; private set; }

		/// <summary>
		/// The shader is handed back but not kept on the Paint, unlike Android, where the Paint
		/// draws with it.
		/// </summary>
		public Shader SetShader(Shader shader)
		{
			return shader;
		}

		public Typeface SetTypeface(Typeface typeface)
		{
			Typeface = typeface;
			return typeface;
		}
	}

	// A decoded picture, held as a SkiaSharp bitmap.
	public sealed class Bitmap : Java.Lang.Object
	{
		internal Bitmap(SKBitmap bitmap)
		{
			Native = bitmap;
		}

		internal SKBitmap Native { get; }

		public int Width
		{
			get { return Native.Width; }
		}

		public int Height
		{
			get { return Native.Height; }
		}

		public enum CompressFormat
		{
			Jpeg = 0
		}

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest);
			return new Bitmap(src.Native.Resize(new SKImageInfo(dstWidth, dstHeight, src.Native.ColorType, src.Native.AlphaType), sampling));
		}

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			return Native.Encode(stream, SKEncodedImageFormat.Jpeg, quality);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Native.Dispose();
			base.Dispose(disposing);
		}
	}

	public static class BitmapFactory
	{
		// Null when the file is missing or is no picture, as on Android.
		public static Bitmap DecodeFile(string pathName)
		{
			var bitmap = File.Exists(pathName) ? SKBitmap.Decode(pathName) : null;
			return bitmap == null ? null : new Bitmap(bitmap);
		}
	}
}

namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object
	{

		public interface ICallback
		{
			void InvalidateDrawable(Drawable who);
		}

		public Rect Bounds { get; } = new Rect();
		public virtual bool IsStateful
		{
			get { return false; }
		}

		public virtual int IntrinsicWidth
		{
			get { return -1; }
		}

		public virtual int IntrinsicHeight
		{
			get { return -1; }
		}

		public void SetCallback(ICallback callback)
		{
		}

		public bool SetState(int[] stateSet)
		{
			return false;
		}

		public void SetBounds(int left, int top, int right, int bottom)
		{
			Bounds.Left = left;
			Bounds.Top = top;
			Bounds.Right = right;
			Bounds.Bottom = bottom;
		}

		public abstract void Draw(Canvas canvas);
	}
}


namespace Android.Graphics.Drawables.Shapes
{
	public abstract class Shape : Java.Lang.Object
	{
	}
}

namespace Android.Database
{
	public abstract class DataSetObserver : Java.Lang.Object
	{
	}
}

namespace Android.Text
{
	using Android.Graphics;


	public class TextPaint : Paint
	{
	}

	public abstract class Layout : Java.Lang.Object
	{
		public enum Alignment
		{
			AlignNormal = 0
		}

		public void Draw(Canvas canvas)
		{
		}
	}

	public class StaticLayout : Layout
	{
		public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingmult, float spacingadd, bool includepad)
		{
		}

	}
}

namespace Android.Text.Style
{
	public class TypefaceSpan : Java.Lang.Object
	{
		public TypefaceSpan(string family)
		{
		}


		public virtual void UpdateDrawState(TextPaint ds)
		{
		}

		public virtual void UpdateMeasureState(TextPaint paint)
		{
		}
	}
}
