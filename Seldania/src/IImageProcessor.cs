/*
 * Resizes a picked media file to fit maxSide and returns the image bytes.
 */
namespace Seldania
{
	public interface IImageProcessor
	{
		byte[] ResizeImage(Plugin.Media.Abstractions.MediaFile file, int maxSide);
	}
}
