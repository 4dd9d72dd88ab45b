using weldaVo.IWInterfaces;

namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// A command that saves the active file locally and synchronises it to the repository.
    /// </summary>
    public interface IWAddinSavenSync : IWAddinBaseInterface3
    {
        IWAddinFile ActiveFile { get; set; }

        string FileName { get; set; }

        /// <summary>The synchronised file.</summary>
        IWAddinFile ReturnWDocument { get; set; }

        /// <summary>False when the file must not be synchronised.</summary>
        bool IsSyncToServerAllowed { get; }

        /// <summary>How the file is to be saved to the repository.</summary>
        IWEnumSaveDisposition GetSaveDisposition();
    }
}
