// Stand-in for Xamarin.Essentials.Permissions and PermissionStatus: the phone's runtime permissions.
// Test hook: Permissions.UserAnswer is the status the phone's user has given every permission
// (Granted unless a test sets another value).
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        public static PermissionStatus UserAnswer { get; set; } = PermissionStatus.Granted;

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return new TPermission().CheckStatusAsync();
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return new TPermission().RequestAsync();
        }

        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync()
            {
                return Task.FromResult(UserAnswer);
            }

            public virtual Task<PermissionStatus> RequestAsync()
            {
                return Task.FromResult(UserAnswer);
            }
        }

        public class Camera : BasePermission
        {
        }

        public class StorageRead : BasePermission
        {
        }
    }
}
