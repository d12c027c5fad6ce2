/*
 * Scales a picked picture down so its longer side is at most maxSide and returns it as JPEG.
 */
using System;
using System.IO;
using Android.Graphics;
using Plugin.Media.Abstractions;

[assembly: Xamarin.Forms.Dependency(typeof(Seldania.ImageProcessor))]
namespace Seldania
{
	public class ImageProcessor : IImageProcessor
	{
		const int JpegQuality = 90;

		/// <summary>
		/// A picture already small enough keeps its size; it is still re-encoded as JPEG. Returns
		/// null when the file is no picture.
		/// </summary>
		public byte[] ResizeImage(MediaFile file, int maxSide)
		{
			using (var original = BitmapFactory.DecodeFile(file.Path))
			{
				if (original == null)
				{
					return null;
				}
				var scale = Math.Min(1.0, (double)maxSide / Math.Max(original.Width, original.Height));
				var width = Math.Max(1, (int)Math.Round(original.Width * scale));
				var height = Math.Max(1, (int)Math.Round(original.Height * scale));
				using (var scaled = Bitmap.CreateScaledBitmap(original, width, height, true))
				using (var stream = new MemoryStream())
				{
					scaled.Compress(Bitmap.CompressFormat.Jpeg, JpegQuality, stream);
					return stream.ToArray();
				}
			}
		}
	}
}
