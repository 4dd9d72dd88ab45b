namespace weldaVo.Work.Tools
{
    /// <summary>The e-mail upload notification made from the saved message file and its name.</summary>
    public class WEMailUploadNotification2Args : WEMailUploadNotificationArgs
    {
        public WEMailUploadNotification2Args(string filePath, string fileName)
        {
            FilePath = filePath;
            FileName = fileName;
        }
    }
}
