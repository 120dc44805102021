using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace TaskViewer
{
    /// <summary>
    /// Asks the Restart Manager which processes use a set of files.
    /// </summary>
    public static class FileLocks
    {
        private const int ERROR_SUCCESS = 0;
        private const int ERROR_MORE_DATA = 234;
        private const int CCH_RM_SESSION_KEY = 32;
        private const int CCH_RM_MAX_APP_NAME = 255;
        private const int CCH_RM_MAX_SVC_NAME = 63;

        public sealed record LockingProcess(string Name, int ProcessId);

        /// <summary>
        /// The processes that use any of the files; throws a Win32Exception when a Restart
        /// Manager call fails.
        /// </summary>
        public static IReadOnlyList<LockingProcess> GetLockingProcesses(IReadOnlyList<string> fileNames)
        {
            var result = RmStartSession(out var session, 0, new StringBuilder(CCH_RM_SESSION_KEY + 1));
            if (result != ERROR_SUCCESS) throw new Win32Exception(result);
            try
            {
                result = RmRegisterResources(session, (uint)fileNames.Count, fileNames.ToArray(), 0, null, 0, null);
                if (result != ERROR_SUCCESS) throw new Win32Exception(result);
                RM_PROCESS_INFO[] processInfo = null;
                uint count = 0;
                // The list can grow between two calls, so it is asked again until the array is
                // large enough.
                while ((result = RmGetList(session, out var needed, ref count, processInfo, out _)) == ERROR_MORE_DATA)
                {
                    processInfo = new RM_PROCESS_INFO[needed];
                    count = needed;
                }
                if (result != ERROR_SUCCESS) throw new Win32Exception(result);
                if (processInfo == null) return Array.Empty<LockingProcess>();
                return processInfo.Take((int)count).Select(info => new LockingProcess(info.strAppName, (int)info.Process.dwProcessId)).ToList();
            }
            finally
            {
                RmEndSession(session);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct FILETIME
        {
            public uint dwLowDateTime;
            public uint dwHighDateTime;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RM_UNIQUE_PROCESS
        {
            public uint dwProcessId;
            public FILETIME ProcessStartTime;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RM_PROCESS_INFO
        {
            public RM_UNIQUE_PROCESS Process;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_APP_NAME + 1)]
            public string strAppName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_SVC_NAME + 1)]
            public string strServiceShortName;
            public int ApplicationType;
            public uint AppStatus;
            public uint TSSessionId;
            [MarshalAs(UnmanagedType.Bool)]
            public bool bRestartable;
        }

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int RmStartSession(out uint pSessionHandle, uint dwSessionFlags, StringBuilder strSessionKey);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int RmRegisterResources(uint dwSessionHandle, uint nFiles, string[] rgsFileNames, uint nApplications, RM_UNIQUE_PROCESS[] rgApplications, uint nServices, string[] rgsServiceNames);

        [DllImport("rstrtmgr.dll", ExactSpelling = true)]
        private static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo, [In, Out] RM_PROCESS_INFO[] rgAffectedApps, out uint lpdwRebootReasons);

        [DllImport("rstrtmgr.dll", ExactSpelling = true)]
        private static extern int RmEndSession(uint dwSessionHandle);
    }
}
