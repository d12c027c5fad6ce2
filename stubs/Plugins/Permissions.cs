// Stand-in for the Plugin.Permissions package (cross-platform part): a permission is granted
// unless its name is listed in SELDANIA_DENIED_PERMISSIONS (comma separated, e.g. "Photos,Camera"),
// read at call time. Asking the user again does not change the answer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
	public enum Permission
	{
		Camera,
		Location,
		Photos
	}

	public enum PermissionStatus
	{
		Denied,
		Granted,
		Unknown

	}

	public interface IPermissions
	{
		Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
		Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
	}
}

namespace Plugin.Permissions
{
	public static class CrossPermissions
	{
		static readonly IPermissions _current = new DevicePermissions();

		public static IPermissions Current
		{
			get { return _current; }
		}
	}

	public class DevicePermissions : IPermissions
	{
		static PermissionStatus Status(Permission permission)
		{
			var denied = (Environment.GetEnvironmentVariable("SELDANIA_DENIED_PERMISSIONS") ?? "")
				.Split(',')
				.Select(p => p.Trim());
			return denied.Contains(permission.ToString(), StringComparer.OrdinalIgnoreCase) ? PermissionStatus.Denied : PermissionStatus.Granted;
		}

		public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
		{
			return Task.FromResult(Status(permission));
		}

		public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
		{
			var results = new Dictionary<Permission, PermissionStatus>();
			foreach (var permission in permissions)
				results[permission] = Status(permission);
			return Task.FromResult(results);
		}
	}
}
