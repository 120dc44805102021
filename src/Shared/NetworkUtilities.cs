using System;

namespace Ixsavik.Shared
{
    public static class NetworkUtilities
    {
        public static string GetComputerName() => Environment.MachineName;
    }
}
