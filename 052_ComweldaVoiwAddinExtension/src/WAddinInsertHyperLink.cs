using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>Insert a link to a server document at the selection of the active file.</summary>
    public class WAddinInsertHyperLink : WAddinFilesCommand
    {
        public override IWEnumAttemptFileOperation AttemptFileOperation => IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTHYPERLINK;
    }
}
