using Com.weldaVo.IWAddinInterfaces;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// The base of the commands on one open file (the add-in hands it in as ActiveFile): they are
    /// enabled for a file that is a server document.
    /// </summary>
    public abstract class WAddinFileCommand : WAddinCommand, IWAddinFileHandler
    {
        public IWAddinFile ActiveFile { get; set; }

        public virtual IWEnumAttemptFileOperation AttemptFileOperation => IWEnumAttemptFileOperation.IW_ATTEMPT_OPERATION_NONE;

        /// <summary>The server document of the active file; null for another file.</summary>
        protected IWDocument ActiveDocument => ActiveFile?.WDocument ?? ActiveFile?.NgcFile?.GetWDocument();

        public override bool Enabled => ActiveDocument != null;
    }
}
