using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>Insert a server document (an image) into the active file as a picture.</summary>
    public class WAddinInsertPicture : WAddinFilesCommand
    {
        public override IWEnumAttemptFileOperation AttemptFileOperation => IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTPICTURE_ASNORMAL;
    }
}
