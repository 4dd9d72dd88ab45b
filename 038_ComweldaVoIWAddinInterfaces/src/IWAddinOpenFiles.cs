using weldaVo.IWInterfaces;

namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// A command that picks repository documents and fetches them for the host to open.
    /// </summary>
    public interface IWAddinOpenFiles : IWAddinBaseInterface3
    {
        /// <summary>How the files are to be opened (edit, read-only, view…); the command may change it.</summary>
        IWEnumAttemptFileOperation FileOpenType { get; set; }

        /// <summary>The fetched files the host is to open.</summary>
        IWAddinFiles FilesToOpen { get; }

        /// <summary>Documents to close and open again after they were fetched anew.</summary>
        IWDocuments FilesToReopen { get; }
    }
}
