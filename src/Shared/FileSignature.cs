using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Ixsavik.Shared
{
    /// <summary>
    /// Reads who signed a file. It touches nothing of the UI, so it may run on any thread.
    /// </summary>
    public static class FileSignature
    {
        private const uint WTD_UI_NONE = 2;
        private const uint WTD_REVOKE_NONE = 0x00000000;
        private const uint WTD_CHOICE_FILE = 1;
        private const uint WTD_STATEACTION_VERIFY = 0x00000001;
        private const uint WTD_STATEACTION_CLOSE = 0x00000002;
        private const uint WTD_REVOCATION_CHECK_NONE = 0x00000010;

        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// The simple name of the signer of the file's embedded Authenticode signature, or
        /// string.Empty when the file is unsigned, the signature is not valid or the file can't
        /// be read.
        /// </summary>
        public static string GetSigner(string fileName)
        {
            try
            {
                if (!IsSignatureValid(fileName)) return string.Empty;
                // X509CertificateLoader can't read a signed file, so the obsolete call stays.
#pragma warning disable SYSLIB0057
                using var signer = X509Certificate.CreateFromSignedFile(fileName);
#pragma warning restore SYSLIB0057
                using var certificate = new X509Certificate2(signer);
                return certificate.GetNameInfo(X509NameType.SimpleName, false);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static bool IsSignatureValid(string fileName)
        {
            var filePath = Marshal.StringToHGlobalUni(fileName);
            var fileInfo = IntPtr.Zero;
            try
            {
                fileInfo = Marshal.AllocHGlobal(Marshal.SizeOf<WINTRUST_FILE_INFO>());
                Marshal.StructureToPtr(new WINTRUST_FILE_INFO { cbStruct = (uint)Marshal.SizeOf<WINTRUST_FILE_INFO>(), pcwszFilePath = filePath }, fileInfo, false);
                var data = new WINTRUST_DATA
                {
                    cbStruct = (uint)Marshal.SizeOf<WINTRUST_DATA>(),
                    dwUIChoice = WTD_UI_NONE,
                    fdwRevocationChecks = WTD_REVOKE_NONE,
                    dwUnionChoice = WTD_CHOICE_FILE,
                    pFile = fileInfo,
                    dwStateAction = WTD_STATEACTION_VERIFY,
                    dwProvFlags = WTD_REVOCATION_CHECK_NONE
                };
                var action = WINTRUST_ACTION_GENERIC_VERIFY_V2;
                var result = WinVerifyTrust(IntPtr.Zero, ref action, ref data);
                // The verify call leaves state data behind that only a close call frees.
                data.dwStateAction = WTD_STATEACTION_CLOSE;
                WinVerifyTrust(IntPtr.Zero, ref action, ref data);
                return result == 0;
            }
            finally
            {
                Marshal.FreeHGlobal(fileInfo);
                Marshal.FreeHGlobal(filePath);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public IntPtr pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        [DllImport("wintrust.dll", ExactSpelling = true)]
        private static extern int WinVerifyTrust(IntPtr hwnd, ref Guid pgActionID, ref WINTRUST_DATA pWVTData);
    }
}
