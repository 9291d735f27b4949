// Stands in for the Plugin.Permissions package, which no registry serves: written from its callers in this repository.
// The platform half is Plugin.Permissions.PermissionsImplementation.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Location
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
    using Plugin.Permissions.Abstractions;

    public static class CrossPermissions
    {
        static readonly Lazy<IPermissions> Implementation =
            new Lazy<IPermissions>(() => PlatformImplementation.Get<IPermissions>("Plugin.Permissions.PermissionsImplementation"));

        public static IPermissions Current => Implementation.Value;
    }
}
