using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>Insert a server document into the active file (its content at the selection).</summary>
    public class WAddinInsertFile : WAddinFilesCommand
    {
        public override IWEnumAttemptFileOperation AttemptFileOperation => IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTFILE;
    }
}
