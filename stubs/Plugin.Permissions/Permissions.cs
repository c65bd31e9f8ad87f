// Stand-in for Plugin.Permissions: the permissions are the device's, granted unless a test sets them.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions {
    public enum Permission { Camera }

    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }

    public interface IPermissions {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions {
    public static class CrossPermissions {
        public static IPermissions Current => PermissionsImplementation.Current;
    }

    public class PermissionsImplementation : IPermissions {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// <summary>The device's answers; a permission not set here is granted.</summary>
        public Dictionary<Permission, PermissionStatus> Statuses { get; } = new Dictionary<Permission, PermissionStatus>();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) {
            return Task.FromResult(Statuses.TryGetValue(permission, out var status) ? status : PermissionStatus.Granted);
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) {
            return Task.FromResult(Statuses.TryGetValue(permission, out var status) && status == PermissionStatus.Denied);
        }

        /// <summary>No dialog: the device answers each request with its current state.</summary>
        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions) {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions.Distinct())
                results[permission] = await CheckPermissionStatusAsync(permission);
            return results;
        }

        /// <summary>Requests are answered at once (above), so no request waits for this result.</summary>
        public void OnRequestPermissionsResult<TGrant>(int requestCode, string[] permissions, TGrant[] grantResults) {
        }
    }
}
