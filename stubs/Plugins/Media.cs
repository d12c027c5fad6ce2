// Stand-in for the Plugin.Media package (Xam.Plugin.Media): the device's camera and gallery. Both
// hand back the picture file named by SELDANIA_PICTURE, read at call time; when it is unset the
// user cancelled and the result is null, as with the real plugin. The camera copies the picture
// to a new file, as a camera writes a new photo.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
	public enum CameraDevice
	{
		Front
	}

	public class StoreCameraMediaOptions
	{
		public string Directory { get; set; }
		public string Name { get; set; }
		public CameraDevice DefaultCamera { get; set; }
	}

	public sealed class MediaFile : IDisposable
	{
		readonly string _path;
		Func<Stream> _streamGetter;

		public MediaFile(string path, Func<Stream> streamGetter)
		{
			_path = path;
			_streamGetter = streamGetter;
		}

		public string Path
		{
			get
			{
				if (_streamGetter == null)
					throw new ObjectDisposedException(null);
				return _path;
			}
		}

		public void Dispose()
		{
			_streamGetter = null;
		}
	}

	public interface IMedia
	{
		bool IsCameraAvailable { get; }
		bool IsTakePhotoSupported { get; }
		bool IsPickPhotoSupported { get; }
		Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
		Task<MediaFile> PickPhotoAsync();
	}
}

namespace Plugin.Media
{
	public static class CrossMedia
	{
		static readonly IMedia _current = new MediaImplementation();

		public static IMedia Current
		{
			get { return _current; }
		}
	}

	public class MediaImplementation : IMedia
	{
		public bool IsCameraAvailable
		{
			get { return true; }
		}

		public bool IsTakePhotoSupported
		{
			get { return true; }
		}

		public bool IsPickPhotoSupported
		{
			get { return true; }
		}

		// The picture the user takes or picks; null when the user cancels.
		static string Picture()
		{
			var picture = Environment.GetEnvironmentVariable("SELDANIA_PICTURE");
			if (string.IsNullOrEmpty(picture))
				return null;
			if (!File.Exists(picture))
				throw new FileNotFoundException("The picture file does not exist", picture);
			return picture;
		}

		static MediaFile Open(string path)
		{
			return new MediaFile(path, () => File.OpenRead(path));
		}

		public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
		{
			if (options == null)
				throw new ArgumentNullException(nameof(options));
			var picture = Picture();
			if (picture == null)
				return Task.FromResult<MediaFile>(null);

			// Like the real plugin: Pictures/<Directory>/<Name>, numbered when the name is taken.
			var dir = Path.Combine(Path.GetTempPath(), "seldania-pictures", options.Directory ?? "");
			Directory.CreateDirectory(dir);
			var name = string.IsNullOrEmpty(options.Name) ? "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".jpg" : options.Name;
			var baseName = Path.GetFileNameWithoutExtension(name);
			var ext = Path.GetExtension(name);
			var path = Path.Combine(dir, name);
			for (int i = 1; File.Exists(path); i++)
				path = Path.Combine(dir, baseName + "_" + i + ext);
			File.Copy(picture, path);
			return Task.FromResult(Open(path));
		}

		public Task<MediaFile> PickPhotoAsync()
		{
			var picture = Picture();
			return Task.FromResult(picture == null ? null : Open(picture));
		}
	}
}
