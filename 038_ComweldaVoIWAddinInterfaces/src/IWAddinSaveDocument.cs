using weldaVo.IWInterfaces;

namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// A command that saves the active file to the repository (new document, new version,
    /// replace).
    /// </summary>
    public interface IWAddinSaveDocument : IWAddinBaseInterface3
    {
        IWAddinFile ActiveFile { get; set; }

        /// <summary>How the file is saved; the command may change it.</summary>
        IWEnumSaveDisposition FileSaveDisposition { get; set; }

        /// <summary>Check-out state the saved document is left in.</summary>
        IWEnumFileLockOption FileLockOption { get; set; }

        /// <summary>The profile the document is saved under, before it is uploaded.</summary>
        IWDocument VirtualDocument { get; set; }

        /// <summary>The saved file, with the profile the server returned.</summary>
        IWAddinFile ReturnWDocument { get; }

        /// <summary>False when the save must not go ahead.</summary>
        bool IsSaveAllowed { get; }

        /// <summary>Native save-as types offered in the save dialog.</summary>
        string[] NativeSaveAsTypes { get; set; }

        /// <summary>Extensions of the native save-as types, in the same order.</summary>
        string[] NativeSaveAsTypeExtensions { get; set; }

        /// <summary>Index of the selected native save-as type.</summary>
        int NativeSaveAsTypeIndex { get; set; }

        string NativeFileType { get; set; }

        bool EnableSaveAsTypeSelection { get; set; }

        bool UseFileNameAsDescription { get; set; }
    }
}
