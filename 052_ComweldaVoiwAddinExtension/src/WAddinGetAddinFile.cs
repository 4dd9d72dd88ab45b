using Com.weldaVo.iwAddinObjects;
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// What the add-in knows of an open file ("weldaVo.GetAddinFile"): given the file's name, its
    /// read-only state and the host's document, ActiveFile is the file with its server document
    /// (from the local copy's record), its cloud co-authoring copy or drive document, and its type.
    /// </summary>
    public class WAddinGetAddinFile : WAddinCommand, IWAddinGetAddinFile
    {
        private IWAddinFile _activeFile;

        public string FileName { get; set; }

        public bool ReadOnly { get; set; }

        public IWIntegratedDocument IntegratedDocument { get; set; }

        public IWAddinFile ActiveFile
        {
            get => _activeFile ?? (_activeFile = Inspect());
            set => _activeFile = value;
        }

        private IWAddinFile Inspect()
        {
            var file = new WAddinFile { FullName = FileName, ReadOnly = ReadOnly, CachedOfficeDocument = IntegratedDocument as IWOfficeDocument };
            IWDocument document = WDocProfileManager.GetWDocumentFromPath(FileName);
            if (document != null)
            {
                file.WDocument = document;
                file.FileType = EnumFileType.Online;
            }
            else if (NgcUtility.IsNgcFile(FileName, out IWNgcFile ngcFile))
            {
                file.NgcFile = ngcFile;
                file.FileType = EnumFileType.NgcFile;
            }
            else if (WGlobals.DriveDocumentFactory.CreateDocumentByFilePath(FileName) is IWDriveDocument drive)
            {
                file.DriveDocument = drive;
                file.FileType = EnumFileType.Drive;
            }
            else
            {
                file.FileType = EnumFileType.File;
            }
            return file;
        }

        protected override int ExecuteCommand()
        {
            _activeFile = Inspect();
            return 0;
        }
    }
}
