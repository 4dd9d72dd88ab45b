using weldaVo.IWInterfaces;

namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// A command that picks repository files (compare, combine, insert file, picture or link) for
    /// the add-in to apply to the active file.
    /// </summary>
    public interface IWAddinFilesHandler : IWAddinBaseInterface3
    {
        /// <summary>The file the picked files are applied to.</summary>
        IWAddinFile ActiveFile { get; set; }

        /// <summary>The files the user picked.</summary>
        IWAddinFiles SelectedFiles { get; }

        /// <summary>The operation the add-in performs with the picked files.</summary>
        IWEnumAttemptFileOperation AttemptFileOperation { get; }
    }
}
