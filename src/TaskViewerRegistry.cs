using System;
using System.Windows;
using Microsoft.Win32;

namespace TaskViewer
{
    /// <summary>
    /// Task Viewer's settings under HKEY_CURRENT_USER\Software\Ixsavik\ and the name given.
    /// </summary>
    public sealed class TaskViewerRegistry : IDisposable
    {
        private const int ColumnCount = 9;

        private readonly RegistryKey _key;

        public TaskViewerRegistry(string name)
        {
            _key = Registry.CurrentUser.CreateSubKey(@"Software\Ixsavik\" + name);
        }

        public int[] ColumnWidths { get; } = new int[ColumnCount];

        public bool[] ColumnVisible { get; } = new bool[ColumnCount];

        public void LoadFromRegistry()
        {
            for (var i = 0; i < ColumnCount; i++)
            {
                ColumnWidths[i] = (int)_key.GetValue("ColumnWidth" + i, 0);
                ColumnVisible[i] = (int)_key.GetValue("ColumnVisible" + i, 1) != 0;
            }
        }

        public void LoadWindowPosition(Window window)
        {
            if (_key.GetValue("WindowLeft") is not int left || _key.GetValue("WindowTop") is not int top || _key.GetValue("WindowWidth") is not int width || _key.GetValue("WindowHeight") is not int height) return;
            window.Left = left;
            window.Top = top;
            window.Width = width;
            window.Height = height;
            if ((int)_key.GetValue("WindowMaximized", 0) != 0) window.WindowState = WindowState.Maximized;
        }

        public void SaveWindowPosition(Window window)
        {
            var bounds = window.WindowState == WindowState.Normal ? new Rect(window.Left, window.Top, window.Width, window.Height) : window.RestoreBounds;
            _key.SetValue("WindowLeft", (int)bounds.Left);
            _key.SetValue("WindowTop", (int)bounds.Top);
            _key.SetValue("WindowWidth", (int)bounds.Width);
            _key.SetValue("WindowHeight", (int)bounds.Height);
            _key.SetValue("WindowMaximized", window.WindowState == WindowState.Maximized ? 1 : 0);
        }

        public void Dispose()
        {
            for (var i = 0; i < ColumnCount; i++)
            {
                _key.SetValue("ColumnWidth" + i, ColumnWidths[i]);
                _key.SetValue("ColumnVisible" + i, ColumnVisible[i] ? 1 : 0);
            }
            _key.Dispose();
        }
    }
}
