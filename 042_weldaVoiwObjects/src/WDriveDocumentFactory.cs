using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Finds the server document a file in a cloud drive's synced folder stands for. This client
    /// syncs no cloud drive, so a file is never a drive document here.
    /// </summary>
    public class WDriveDocumentFactory
    {
        public virtual IWDriveDocument CreateDocumentByFilePath(string filePath)
        {
            return null;
        }
    }
}
