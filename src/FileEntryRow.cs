using System.ComponentModel;
using System.IO;
using System.Windows.Media;

namespace TaskViewer
{
    /// <summary>
    /// One row of the process list or the module list.
    /// </summary>
    public class FileEntryRow : INotifyPropertyChanged
    {
        private string _signedBy;

        public event PropertyChangedEventHandler PropertyChanged;

        public int ProcessId { get; set; }

        public ImageSource Icon { get; set; }

        public string Product { get; set; }

        public string Company { get; set; }

        public string Description { get; set; }

        public string FileName { get; set; }

        public string Version { get; set; }

        public string Name => Path.GetFileName(FileName);

        /// <summary>
        /// Compares the version numbers one by one, so 10.0.1 sorts after 9.5; an empty or
        /// unreadable version is null and sorts first.
        /// </summary>
        public System.Version SortableVersion => System.Version.TryParse(Version, out var version) ? version : null;

        /// <summary>
        /// Notifies because the signer is filled in after the row is already shown.
        /// </summary>
        public string SignedBy
        {
            get => _signedBy;
            set
            {
                _signedBy = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SignedBy)));
            }
        }
    }
}
