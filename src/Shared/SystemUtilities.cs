using System.Security.Principal;

namespace Ixsavik.Shared
{
    public static class SystemUtilities
    {
        public static bool IsAdmin()
        {
            using var identity = WindowsIdentity.GetCurrent();
            return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
