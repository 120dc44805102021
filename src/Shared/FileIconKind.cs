namespace Ixsavik.Shared
{
    public enum FileIconKind
    {
        /// <summary>The icon that the file itself holds.</summary>
        File,

        /// <summary>The shell's icon for the file's type, found without opening the file.</summary>
        Extension
    }
}
