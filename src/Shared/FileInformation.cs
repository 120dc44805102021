using System.Windows.Media;

namespace Ixsavik.Shared
{
    /// <summary>
    /// What FileInfoUtilities.GetFileInfo reads of a file; the texts are empty where the file
    /// has no version resource.
    /// </summary>
    public class FileInformation
    {
        public ImageSource Icon { get; init; }

        public string Product { get; init; } = string.Empty;

        public string Company { get; init; } = string.Empty;

        public string Description { get; init; } = string.Empty;

        public string Version { get; init; } = string.Empty;
    }
}
