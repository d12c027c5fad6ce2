/*
 * Shared helpers of the pages and view models: age, device permissions, position and its name,
 * and the photo upload.
 */
using System;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace Seldania
{
	public static class Helper
	{
		public static readonly Random Random = new Random();

		/// <summary>
		/// Writes the values, space separated, to the device's console.
		/// </summary>
		public static void TRACE(params object[] values)
		{
			App.ServiceLocator?.Platform?.WriteConsole(String.Join(" ", values));
		}

		public static void TRACE_START(params object[] values)
		{
			TRACE("START " + String.Join(" ", values));
		}

		public static void TRACE_END(params object[] values)
		{
			TRACE("END " + String.Join(" ", values));
		}

		/// <summary>
		/// Whole years from birthDate to today: a birthday later this year does not count yet.
		/// </summary>
		public static int GetAge(DateTime today, DateTime birthDate)
		{
			var age = today.Year - birthDate.Year;
			if (birthDate.Date > today.AddYears(-age))
				age--;
			return age;
		}

		/// <summary>
		/// The culture's long date pattern without the weekday and the separators next to it:
		/// "dddd, MMMM d, yyyy" gives "MMMM d, yyyy", "dddd, d. MMMM yyyy" gives "d. MMMM yyyy".
		/// </summary>
		public static string GetLongDatePatternWithoutWeekday(System.Globalization.CultureInfo culture)
		{
			var pattern = (culture ?? System.Globalization.CultureInfo.CurrentCulture).DateTimeFormat.LongDatePattern;
			return System.Text.RegularExpressions.Regex.Replace(pattern, @"[\s,]*d{3,}[\s,]*", " ").Trim();
		}

		/// <summary>
		/// Asks the user for the permission when it is not granted yet, and returns the result.
		/// </summary>
		public static async Task<PermissionStatus> GetPermissionStatus(Permission permission)
		{
			var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
			if (status == PermissionStatus.Granted)
				return status;
			var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);
			return results.TryGetValue(permission, out status) ? status : PermissionStatus.Unknown;
		}

		public static Task<Position> GetPosition()
		{
			return CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(15));
		}

		/// <summary>
		/// The place name of the position from the device's geocoder, or null when it has none.
		/// </summary>
		public static async Task<string> GetPositionName(Position position)
		{
			var geo = DependencyService.Get<IGeoProvider>();
			if (position == null || geo == null)
				return null;
			return await geo.ReverseGeocodeAsync(position);
		}

		public static Task<string> GetPositionName(double latitude, double longitude)
		{
			return GetPositionName(new Position { Latitude = latitude, Longitude = longitude });
		}

		/// <summary>
		/// Sends the picture resized to MAX_SIZE_PHOTO_UPLOAD on its longer side, as base64. A file
		/// the processor cannot read is sent as it is, and the server refuses it (412).
		/// </summary>
		public static async Task UploadFile(MediaFile file)
		{
			var bytes = App.ServiceLocator.ImageProcessor.ResizeImage(file, Globals.MAX_SIZE_PHOTO_UPLOAD) ?? System.IO.File.ReadAllBytes(file.Path);
			await App.ServiceLocator.Api.UpdateMyUserPhoto(Convert.ToBase64String(bytes));
		}

		/// <summary>
		/// Uploads the picture that takePhoto gives (UploadFile resizes it) and returns its path;
		/// null when none was given or the upload failed, which is told to the user on the page.
		/// </summary>
		public static async Task<string> ResizeAndUploadFile(Page page, Func<Task<MediaFile>> takePhoto)
		{
			try
			{
				var file = await takePhoto();
				if (file == null)
					return null;
				await UploadFile(file);
				return file.Path;
			}
			catch (Exception ex)
			{
				App.ServiceLocator.Logger.LogException(ex, "Helper.ResizeAndUploadFile");
				await DependencyService.Get<IPopupService>().DisplayAlertAsync(page, AppResources.Error, AppResources.ErrorUploadPhoto, AppResources.Ok);
				return null;
			}
		}
	}
}
