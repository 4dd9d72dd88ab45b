using weldaVo.IWInterfaces;

namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// A file open in the host application: its name parts, its type and the repository
    /// document behind it.
    /// </summary>
    public interface IWAddinFile
    {
        /// <summary>File name with extension, without the folder.</summary>
        string Name { get; set; }

        /// <summary>Description offered when the file is first saved to the repository.</summary>
        string DefaultDescription { get; set; }

        /// <summary>Extension, with its leading dot.</summary>
        string Extension { get; set; }

        /// <summary>Folder and name.</summary>
        string FullName { get; set; }

        /// <summary>Folder of the file.</summary>
        string Path { get; }

        /// <summary>Kind of the file (local, online, drive, NGC…).</summary>
        EnumFileType FileType { get; set; }

        /// <summary>The host's document object, or null.</summary>
        object Object { get; }

        /// <summary>Link target used when the file is inserted as a hyperlink.</summary>
        string LinkedTarget { get; }

        /// <summary>Text shown for the file when it is inserted as a link.</summary>
        string LinkDisplayText { get; set; }

        bool ReadOnly { get; set; }

        /// <summary>Repository profile of the file, or null for a file not in the repository.</summary>
        IWDocument WDocument { get; set; }

        /// <summary>Drive document behind the file, or null.</summary>
        IWDriveDocument DriveDocument { get; set; }

        /// <summary>Cloud co-authoring file behind the file, or null.</summary>
        IWNgcFile NgcFile { get; set; }

        /// <summary>Writes the profile (the current one when null) into the file.</summary>
        void WriteDocumentProfile(IWDocument wDocument);
    }
}
