/*
 * Shows the running processes in one list and the modules loaded by the selected process in a
 * second list, with each file's product, company, version and signer. Column widths, visibility
 * and window position come from and go back to a settings object loaded at startup and disposed on
 * close. Five parallel arrays share one column index scheme: process columns, module columns, menu
 * items, saved widths and visibility flags. A one-second timer updates the status bar and rebuilds
 * the process list every ten minutes. The window can also find processes that hold given files
 * open, and can end processes, log out, reboot or shut down.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Ixsavik.Shared;
using Microsoft.Win32;

namespace TaskViewer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Passed to the About dialog as its version text.
        /// </summary>
        public const string CurrentVersion = "2026-10-14";

        /// <summary>
        /// Counted down once per timer tick, so 600 one-second ticks give a refresh every ten
        /// minutes.
        /// </summary>
        private const int RefreshListIntervalSeconds = 10 * 60;
        /// <summary>
        /// Positions in the parallel column arrays, the saved width and visibility lists, and the
        /// menu item Tags.
        /// </summary>
        private const int IconColumnIndex = 0;
        private const int PathColumnIndex = 4;
        private const int SignedByColumnIndex = 8;
        /// <summary>
        /// Smallest width the icon column may have when the window opens.
        /// </summary>
        private const int IconColumnWidth = 32;

        private readonly TaskViewerRegistry _registry = new TaskViewerRegistry("Task Viewer");
        /// <summary>
        /// Drives the status bar and the refresh countdown, and is stopped while the list is
        /// rebuilt.
        /// </summary>
        private readonly DispatcherTimer _updateTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        /// <summary>
        /// Bound as ItemsSource, so adding or removing rows updates the list views directly.
        /// </summary>
        private readonly ObservableCollection<FileEntryRow> _processRows = new ObservableCollection<FileEntryRow>();
        private readonly ObservableCollection<FileEntryRow> _moduleRows = new ObservableCollection<FileEntryRow>();
        private readonly GridViewColumn[] _processColumns;
        private readonly GridViewColumn[] _moduleColumns;
        private readonly MenuItem[] _columnMenuItems;
        /// <summary>
        /// Holds each column's original header text, so the sort arrow replaces the old arrow
        /// instead of piling up on the header.
        /// </summary>
        private readonly Dictionary<GridViewColumn, string> _columnHeaders = new Dictionary<GridViewColumn, string>();
        /// <summary>
        /// Maps each sortable column to the row property it sorts by; the icon column has no entry,
        /// so clicks on its header are ignored.
        /// </summary>
        private readonly Dictionary<GridViewColumn, string> _sortProperties;
        /// <summary>
        /// Seconds left until the next automatic refresh.
        /// </summary>
        private int _refreshCountdown = RefreshListIntervalSeconds;

        public MainWindow()
        {
            InitializeComponent();
            _processColumns = new[] { ProcessIconColumn, ProcessProductColumn, ProcessCompanyColumn, ProcessDescriptionColumn, ProcessPathColumn, ProcessVersionColumn, ProcessPidColumn, ProcessFileNameColumn, ProcessSignedByColumn };
            // Slot 6 is null because module rows have no process ID, so every loop over this array
            // checks for null.
            _moduleColumns = new[] { ModuleIconColumn, ModuleProductColumn, ModuleCompanyColumn, ModuleDescriptionColumn, ModulePathColumn, ModuleVersionColumn, null, ModuleFileNameColumn, ModuleSignedByColumn };
            _columnMenuItems = new[] { ColumnIconMenuItem, ColumnProductMenuItem, ColumnCompanyMenuItem, ColumnDescriptionMenuItem, ColumnPathMenuItem, ColumnVersionMenuItem, ColumnPidMenuItem, ColumnFileNameMenuItem, ColumnSignedByMenuItem };
            // The Path column sorts by FileName and the File name column by Name; the version
            // column sorts by SortableVersion rather than the displayed text.
            var sortProperties = new[] { string.Empty, nameof(FileEntryRow.Product), nameof(FileEntryRow.Company), nameof(FileEntryRow.Description), nameof(FileEntryRow.FileName), nameof(FileEntryRow.SortableVersion), nameof(FileEntryRow.ProcessId), nameof(FileEntryRow.Name), nameof(FileEntryRow.SignedBy) };
            _sortProperties = new Dictionary<GridViewColumn, string>();
            // Starts at 1 so that the icon column never gets a sort property.
            for (var i = 1; i < _processColumns.Length; i++)
            {
                _sortProperties[_processColumns[i]] = sortProperties[i];
                if (_moduleColumns[i] != null) _sortProperties[_moduleColumns[i]] = sortProperties[i];
            }

            // Settings must be loaded before the width and visibility lists are read below.
            _registry.LoadFromRegistry();
            _registry.LoadWindowPosition(this);
            ProcessListView.ItemsSource = _processRows;
            ModuleListView.ItemsSource = _moduleRows;
            // SortBy needs the default collection view, which exists only after ItemsSource has
            // been set.
            SortBy(ProcessListView, ProcessFileNameColumn, ListSortDirection.Ascending);
            for (var i = 0; i < _processColumns.Length; i++)
            {
                // A saved width of zero means none was stored, so the width from the markup
                // becomes the remembered value; otherwise the saved width is applied.
                if (_registry.ColumnWidths[i] == 0) _registry.ColumnWidths[i] = (int)_processColumns[i].Width;
                else _processColumns[i].Width = _registry.ColumnWidths[i];
            }
            // Keeps both the stored and the applied icon width at 32 or more, even if a smaller
            // value was saved.
            _registry.ColumnWidths[IconColumnIndex] = Math.Max(_registry.ColumnWidths[IconColumnIndex], IconColumnWidth);
            _processColumns[IconColumnIndex].Width = _registry.ColumnWidths[IconColumnIndex];

            // PreviewKeyDown sees the key before the focused control does. The exact Control check
            // means Ctrl+Shift+F does not open the search.
            PreviewKeyDown += (_, e) =>
            {
                if (e.Key == Key.F && Keyboard.Modifiers == ModifierKeys.Control)
                {
                    e.Handled = true;
                    FindProcessUsingFile();
                }
            };
            UserStatusText.Text = "User: " + Environment.UserName;
            ComputerStatusText.Text = "Computer: " + NetworkUtilities.GetComputerName();
            _updateTimer.Tick += UpdateTimer_Tick;
            Closing += MainWindow_Closing;
            // Fills the status bar at once instead of waiting for the first tick.
            UpdateStatusBar();
            // Also applies the column settings and starts the timer.
            RefreshProcessList();
        }

        /// <summary>
        /// Each visible column's current width is stored before it is set, so a user-resized column
        /// keeps its size. A hidden column has width 0, which is not stored, so its remembered
        /// width survives. Example: a 120-wide column that is unchecked stores 120 and is set to 0;
        /// when checked again, 0 is skipped and 120 is restored. The path column is skipped and
        /// sized last from the others.
        /// </summary>
        private void ApplyColumnSettings()
        {
            for (var i = 0; i < _processColumns.Length; i++)
            {
                if (i == PathColumnIndex) continue;
                if (_processColumns[i].Width > 0) _registry.ColumnWidths[i] = (int)_processColumns[i].Width;
                _processColumns[i].Width = _registry.ColumnVisible[i] ? _registry.ColumnWidths[i] : 0;
                // Module columns copy the process column widths, so both lists always share one
                // layout.
                if (_moduleColumns[i] != null) _moduleColumns[i].Width = _processColumns[i].Width;
            }
            for (var i = 0; i < _columnMenuItems.Length; i++) _columnMenuItems[i].IsChecked = _registry.ColumnVisible[i];
            AutoSizePathColumn();
        }

        private void ColumnVisibilityMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = (MenuItem)sender;
            // The menu item Tag must be a numeric string using the shared column index; any other
            // Tag makes int.Parse throw.
            var columnIndex = int.Parse((string)menuItem.Tag);
            _registry.ColumnVisible[columnIndex] = menuItem.IsChecked;
            // A full refresh applies the new visibility, and also loads signers if the signer
            // column has just been shown.
            RefreshProcessList();
        }

        private void RefreshMenuItem_Click(object sender, RoutedEventArgs e)
        {
            RefreshProcessList();
        }

        /// <summary>
        /// The timer is stopped so that a tick cannot start a second rebuild while this one runs.
        /// The selected process ID is read before clearing, because clearing also clears the
        /// selection.
        /// </summary>
        private void RefreshProcessList()
        {
            _updateTimer.Stop();
            var selectedProcessId = (ProcessListView.SelectedItem as FileEntryRow)?.ProcessId;
            ApplyColumnSettings();
            _processRows.Clear();
            _moduleRows.Clear();
            var rows = new List<FileEntryRow>();
            foreach (var process in Process.GetProcesses())
            {
                using (process)
                {
                    var fileName = NativeMethods.GetProcessImageFileName(process.Id);
                    // Processes whose image path cannot be read are left out of the list.
                    if (string.IsNullOrEmpty(fileName)) continue;
                    var fileInfo = FileInfoUtilities.GetFileInfo(fileName, process.Id.ToString("X4"), FileIconKind.File);
                    rows.Add(new FileEntryRow
                    {
                        ProcessId = process.Id,
                        Icon = fileInfo.Icon,
                        Product = string.IsNullOrEmpty(fileInfo.Product) ? Path.GetFileName(fileName) : fileInfo.Product,
                        Company = fileInfo.Company,
                        Description = fileInfo.Description,
                        FileName = fileName,
                        Version = fileInfo.Version
                    });
                }
            }
            // Rows are added in file-name order, but the sort descriptions on the view still
            // decide the displayed order.
            foreach (var row in rows.OrderBy(entry => Path.GetFileName(entry.FileName), StringComparer.OrdinalIgnoreCase)) _processRows.Add(row);
            // Not awaited: signer columns fill in later while the list is already shown.
            LoadSignersAsync(rows);
            if (selectedProcessId != null)
            {
                // The selection is matched by process ID. Setting it raises SelectionChanged,
                // which reloads that process's modules.
                var row = _processRows.FirstOrDefault(candidate => candidate.ProcessId == selectedProcessId);
                if (row != null) ProcessListView.SelectedItem = row;
            }
            // Any refresh, manual or automatic, restarts the ten-minute countdown.
            _refreshCountdown = RefreshListIntervalSeconds;
            _updateTimer.Start();
        }

        private void ProcessListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Cleared first, so an empty selection or a failed lookup leaves the module list
            // empty.
            _moduleRows.Clear();
            if (ProcessListView.SelectedItem is not FileEntryRow processRow) return;
            try
            {
                using (var process = Process.GetProcessById(processRow.ProcessId))
                {
                    var rows = new List<FileEntryRow>();
                    foreach (ProcessModule module in process.Modules)
                    {
                        using (module)
                        {
                            var moduleFileName = module.FileName ?? string.Empty;
                            // Module icons are looked up by extension, while process icons use the
                            // file itself.
                            var fileInfo = FileInfoUtilities.GetFileInfo(moduleFileName, string.Empty, FileIconKind.Extension);
                            var row = new FileEntryRow
                            {
                                Icon = fileInfo.Icon,
                                Product = string.IsNullOrEmpty(fileInfo.Product) ? Path.GetFileName(moduleFileName) : fileInfo.Product,
                                Company = fileInfo.Company,
                                Description = fileInfo.Description,
                                FileName = moduleFileName,
                                Version = fileInfo.Version
                            };
                            rows.Add(row);
                            // Rows appear as they are read. If enumeration throws partway, the
                            // rows already added stay and no signers are loaded.
                            _moduleRows.Add(row);
                        }
                    }
                    LoadSignersAsync(rows);
                }
            }
            catch (Exception)
            {
                // The process may have terminated or access may be denied.
            }
        }

        private void ProcessListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click on a row switches; clicks on headers or empty space are ignored.
            if (ItemsControl.ContainerFromElement(ProcessListView, e.OriginalSource as DependencyObject) is ListViewItem) SwitchToSelectedProcess();
        }

        private void ProcessListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AutoSizePathColumn();
        }

        private void AutoSizePathColumn()
        {
            ProcessPathColumn.Width = PathColumnWidth(_processColumns);
            ModulePathColumn.Width = PathColumnWidth(_moduleColumns);
        }

        /// <summary>
        /// Gives the path column whatever width the other columns leave, minus scrollbar width and
        /// 12 pixels of padding, with at least 80. Example: list width 900, other columns 500,
        /// scrollbar 17 gives 900 - 500 - 17 - 12 = 371. Both lists are measured against the
        /// process list's width.
        /// </summary>
        private double PathColumnWidth(GridViewColumn[] columns)
        {
            if (!_registry.ColumnVisible[PathColumnIndex]) return 0;
            // The null module slot counts as zero.
            var otherColumnsWidth = columns.Where((_, index) => index != PathColumnIndex).Select(column => column?.Width ?? 0).Sum();
            var availableWidth = ProcessListView.ActualWidth - otherColumnsWidth - SystemParameters.VerticalScrollBarWidth - 12;
            return Math.Max(80, availableWidth);
        }

        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            UpdateStatusBar();
            // Decrement comes first, so starting from 600 the refresh happens on the 600th tick.
            if (--_refreshCountdown < 1) RefreshProcessList();
        }

        private void UpdateStatusBar()
        {
            MemoryStatusText.Text = "Memory used: " + NativeMethods.GetMemoryLoadPercent() + "%";
            ProcessCountStatusText.Text = "Process count: " + _processRows.Count;
            UptimeStatusText.Text = "Uptime: " + FormatUptime();
        }

        /// <summary>
        /// Uses milliseconds since boot. Hours do not wrap at 24: 90061 seconds gives 25 hours, 61
        /// left over, so 1 minute and 1 second, which shows as 25:01:01.
        /// </summary>
        private static string FormatUptime()
        {
            var seconds = Environment.TickCount64 / 1000;
            var hours = seconds / 3600;
            var minutes = (seconds % 3600) / 60;
            var remainingSeconds = seconds % 60;
            return $"{hours:D2}:{minutes:D2}:{remainingSeconds:D2}";
        }

        private void SwitchToProcessMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SwitchToSelectedProcess();
        }

        private void SwitchToSelectedProcess()
        {
            if (ProcessListView.SelectedItem is not FileEntryRow row) return;
            try
            {
                using (var process = Process.GetProcessById(row.ProcessId))
                {
                    // A process without a main window handle is left alone without any message.
                    if (process.MainWindowHandle != IntPtr.Zero) NativeMethods.BringWindowToFront(process.MainWindowHandle);
                }
            }
            catch (Exception)
            {
                // The process may have terminated.
            }
        }

        private void EndProcessMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Uses the process list's selection even when the menu is opened elsewhere.
            if (ProcessListView.SelectedItem is not FileEntryRow row) return;
            if (MessageBox.Show("Do you want to terminate " + row.Product + "?\r\nPossible the system become instable or out of control.", "Task Viewer", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            try
            {
                using (var process = Process.GetProcessById(row.ProcessId))
                {
                    process.Kill();
                    // The row is removed only after Kill returns. Removing it clears the
                    // selection, and with it the module list.
                    _processRows.Remove(row);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Can not terminate " + row.Product + ".", "Task Viewer", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Does nothing while the signer column is hidden. Rows are grouped by file name without
        /// regard to case, so each distinct file is checked once. Checks run one after another on
        /// the thread pool, and each await resumes on the window's thread before SignedBy is set.
        /// </summary>
        private async void LoadSignersAsync(IReadOnlyList<FileEntryRow> rows)
        {
            if (!_registry.ColumnVisible[SignedByColumnIndex]) return;
            foreach (var group in rows.GroupBy(row => row.FileName, StringComparer.OrdinalIgnoreCase))
            {
                var signer = await Task.Run(() => FileSignature.GetSigner(group.Key));
                foreach (var row in group) row.SignedBy = signer;
            }
        }

        private void ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // Ignores clicks that do not come from a column header, the filler header that has no
            // column, and the icon column.
            if (e.OriginalSource is not GridViewColumnHeader header || header.Column == null || !_sortProperties.ContainsKey(header.Column)) return;
            var listView = (ListView)sender;
            // With no sort set, FirstOrDefault gives a default description with no property name,
            // so the first click sorts ascending.
            var sortDescription = CollectionViewSource.GetDefaultView(listView.ItemsSource).SortDescriptions.FirstOrDefault();
            // A second click on the column that is already sorted ascending sorts it descending;
            // any other click sorts ascending.
            var direction = sortDescription.PropertyName == _sortProperties[header.Column] && sortDescription.Direction == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            SortBy(listView, header.Column, direction);
        }

        private void SortBy(ListView listView, GridViewColumn column, ListSortDirection direction)
        {
            var defaultView = CollectionViewSource.GetDefaultView(listView.ItemsSource);
            defaultView.SortDescriptions.Clear();
            defaultView.SortDescriptions.Add(new SortDescription(_sortProperties[column], direction));
            // Rows that tie on the chosen column are ordered by name.
            if (_sortProperties[column] != nameof(FileEntryRow.Name)) defaultView.SortDescriptions.Add(new SortDescription(nameof(FileEntryRow.Name), ListSortDirection.Ascending));
            foreach (var headerColumn in ((GridView)listView.View).Columns)
            {
                // Caches the header text the first time a column is seen, before any arrow has
                // been added.
                if (!_columnHeaders.TryGetValue(headerColumn, out var headerText)) _columnHeaders[headerColumn] = headerText = (string)headerColumn.Header;
                // Example: sorting Company ascending shows "Company  ▲", while every other header
                // goes back to its cached text.
                headerColumn.Header = ReferenceEquals(headerColumn, column) ? headerText + (direction == ListSortDirection.Ascending ? "  ▲" : "  ▼") : headerText;
            }
        }

        /// <summary>
        /// Walks from the menu item to its context menu and then to the list the menu opened on, so
        /// one handler serves both lists. Returns null if any step does not match.
        /// </summary>
        private static FileEntryRow ContextMenuRow(object sender)
        {
            var listView = ((sender as MenuItem)?.Parent as ContextMenu)?.PlacementTarget as ListView;
            return listView?.SelectedItem as FileEntryRow;
        }

        private void OpenFileLocationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var row = ContextMenuRow(sender);
            // The quoted path goes after "/select," so Explorer opens the folder with the file
            // selected.
            if (!string.IsNullOrEmpty(row?.FileName)) Process.Start("explorer.exe", "/select,\"" + row.FileName + "\"");
        }

        private void CopyPathMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var row = ContextMenuRow(sender);
            if (!string.IsNullOrEmpty(row?.FileName)) Clipboard.SetText(row.FileName);
        }

        private void PropertiesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var row = ContextMenuRow(sender);
            if (!string.IsNullOrEmpty(row?.FileName)) NativeMethods.ShowFileProperties(new System.Windows.Interop.WindowInteropHelper(this).Handle, row.FileName);
        }

        private void FindProcessUsingFileMenuItem_Click(object sender, RoutedEventArgs e)
        {
            FindProcessUsingFile();
        }

        private void FindProcessUsingFile()
        {
            var dialog = new OpenFileDialog { Title = "Find process using a file", Multiselect = true };
            // ShowDialog returns a nullable bool, so only an explicit true continues.
            if (dialog.ShowDialog(this) == true) ShowProcessesUsingFiles(dialog.FileNames);
        }

        private void MainWindow_DragOver(object sender, DragEventArgs e)
        {
            // File drops show the link cursor, and all other data is refused.
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Link : DragDropEffects.None;
            e.Handled = true;
        }

        private void MainWindow_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(DataFormats.FileDrop) is not string[] paths) return;
            // Only existing files are kept, so a drop of folders alone reaches the method below as
            // an empty list.
            ShowProcessesUsingFiles(paths.Where(File.Exists).ToList());
        }

        private void ShowProcessesUsingFiles(IReadOnlyList<string> fileNames)
        {
            if (fileNames.Count == 0)
            {
                MessageBox.Show(this, "Only files can be checked, not folders.", "Task Viewer", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // One file is named; several are counted, for example "these 3 files".
            var subject = fileNames.Count == 1 ? Path.GetFileName(fileNames[0]) : $"these {fileNames.Count} files";
            IReadOnlyList<FileLocks.LockingProcess> processes;
            try
            {
                processes = FileLocks.GetLockingProcesses(fileNames);
            }
            catch (Exception ex)
            {
                // Any failure of the lock query is shown as its message, and nothing else happens.
                MessageBox.Show(this, ex.Message, "Task Viewer", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (processes.Count == 0)
            {
                // The administrator hint is added only when the process is not running elevated.
                MessageBox.Show(this, "No process is using " + subject + "." + (SystemUtilities.IsAdmin() ? string.Empty : "\r\n\r\nWithout administrator rights, processes of other users and of Windows may not be found."), "Task Viewer", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Rebuilds the list so that processes started since the last refresh can be selected.
            RefreshProcessList();
            // Selects the first locking process that appears in the list; processes missing from
            // it are still listed in the message.
            var firstRow = processes.Select(process => _processRows.FirstOrDefault(row => row.ProcessId == process.ProcessId)).FirstOrDefault(row => row != null);
            if (firstRow != null)
            {
                ProcessListView.SelectedItem = firstRow;
                ProcessListView.ScrollIntoView(firstRow);
            }
            // IDs are shown as hex with at least four digits, for example 4660 becomes 1234.
            var details = processes.Select(process => $"- {process.Name} (process ID {process.ProcessId:X4})");
            MessageBox.Show(this, subject + " is used by:\r\n\r\n" + string.Join("\r\n", details), "Task Viewer", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void ExitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void StartScreensaverMenuItem_Click(object sender, RoutedEventArgs e)
        {
            NativeMethods.StartScreensaver();
        }

        private void MinimizeAllWindowsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            NativeMethods.MinimizeAllWindows(new System.Windows.Interop.WindowInteropHelper(this).Handle);
        }

        private void LogoutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Each of the three shutdown actions passes one true flag in a different position. The
            // window then closes, so its settings are saved.
            if (ConfirmDataLoss("logout")) { NativeMethods.DoShutdown(true, false, false); Close(); }
        }

        private void RebootMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ConfirmDataLoss("reboot")) { NativeMethods.DoShutdown(false, true, false); Close(); }
        }

        private void ShutdownMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ConfirmDataLoss("shutdown")) { NativeMethods.DoShutdown(false, false, true); Close(); }
        }

        private static bool ConfirmDataLoss(string action)
        {
            return MessageBox.Show("All unsaved data will be lost.\r\nContinue to " + action + "?", "Task Viewer", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK;
        }

        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var window = new AboutWindow("Task Viewer", CurrentVersion, 2002, null);
            window.Owner = this;
            window.ShowDialog();
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Stops the timer so that no refresh runs during shutdown. Only visible columns save
            // their width, so hidden columns keep the width they had before.
            _updateTimer.Stop();
            for (var i = 0; i < _processColumns.Length; i++) if (_processColumns[i].Width > 0) _registry.ColumnWidths[i] = (int)_processColumns[i].Width;
            _registry.SaveWindowPosition(this);
            // Disposed last, after the final width and position writes.
            _registry.Dispose();
        }
    }
}
