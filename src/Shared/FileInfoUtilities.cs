using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ixsavik.Shared
{
    public static class FileInfoUtilities
    {
        private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
        private const uint SHGFI_SMALLICON = 0x00000001;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x00000010;
        private const uint SHGFI_ICON = 0x00000100;

        // Called from the UI thread only, so a plain dictionary is enough.
        private static readonly Dictionary<string, FileInformation> _cache = new Dictionary<string, FileInformation>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads a file's icon and version resource once for each file name and key; '|' can't
        /// stand in a path, so the two joined by it make one cache key.
        /// </summary>
        public static FileInformation GetFileInfo(string fileName, string key, FileIconKind iconKind)
        {
            var cacheKey = key + "|" + fileName;
            if (!_cache.TryGetValue(cacheKey, out var fileInfo)) _cache[cacheKey] = fileInfo = ReadFileInfo(fileName, iconKind);
            return fileInfo;
        }

        private static FileInformation ReadFileInfo(string fileName, FileIconKind iconKind)
        {
            var icon = GetSmallIcon(fileName, iconKind);
            try
            {
                var info = FileVersionInfo.GetVersionInfo(fileName);
                // All four numbers are 0 when the file has no version resource.
                var hasVersion = info.FileMajorPart != 0 || info.FileMinorPart != 0 || info.FileBuildPart != 0 || info.FilePrivatePart != 0;
                return new FileInformation
                {
                    Icon = icon,
                    Product = info.ProductName ?? string.Empty,
                    Company = info.CompanyName ?? string.Empty,
                    Description = info.FileDescription ?? string.Empty,
                    Version = hasVersion ? $"{info.FileMajorPart}.{info.FileMinorPart}.{info.FileBuildPart}.{info.FilePrivatePart}" : string.Empty
                };
            }
            catch (Exception)
            {
                // The file may be gone, unreadable, or the path empty.
                return new FileInformation { Icon = icon };
            }
        }

        private static ImageSource GetSmallIcon(string fileName, FileIconKind iconKind)
        {
            var flags = SHGFI_ICON | SHGFI_SMALLICON | (iconKind == FileIconKind.Extension ? SHGFI_USEFILEATTRIBUTES : 0);
            var shellInfo = new SHFILEINFO();
            if (SHGetFileInfo(fileName, FILE_ATTRIBUTE_NORMAL, ref shellInfo, (uint)Marshal.SizeOf<SHFILEINFO>(), flags) == IntPtr.Zero || shellInfo.hIcon == IntPtr.Zero) return null;
            try
            {
                var icon = Imaging.CreateBitmapSourceFromHIcon(shellInfo.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                icon.Freeze();
                return icon;
            }
            finally
            {
                DestroyIcon(shellInfo.hIcon);
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHGetFileInfoW", ExactSpelling = true)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);
    }
}
