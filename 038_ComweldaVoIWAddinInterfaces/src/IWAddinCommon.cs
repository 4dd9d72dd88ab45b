using weldaVo.IWInterfaces;

namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// The add-in's commands manager: runs ribbon, Office and task-pane actions through the
    /// commands and reports the ribbon state of their controls.
    /// </summary>
    public interface IWAddinCommon
    {
        string GetWControlSupertip(string ribbonID);

        string GetWControlDescription(string ribbonID);

        bool GetWControlEnabled(string ribbonID);

        bool GetWControlVisible(string ribbonID);

        /// <summary>Handles a built-in Office command (FileOpen, FileSave…); Cancel stops the built-in one.</summary>
        void OnMSOfficeAction(string id, bool uiVisible, ref IWEnumAttemptFileOperation op, out IWAddinFiles wFiles4Op, out object tag4Op, ref bool Cancel);

        void OnCommandAction(string rId, bool uiVisible, ref IWEnumAttemptFileOperation op, out IWAddinFiles wFiles, out object tag4Op);

        void OnCommandAction(string rId, string fileID, bool uiVisible, ref IWEnumAttemptFileOperation op, out IWAddinFiles wFiles, out object tag4Op);

        /// <summary>Handles a click on one of the add-in's own ribbon controls.</summary>
        void OnWorkSiteAction(string rId, bool isUIVisible, ref IWEnumAttemptFileOperation ops, out IWAddinFiles wFiles, out object tag4Op);

        string GetFileCaption(string fileName, object oFile, bool checkActiveFile);

        /// <summary>Records a print of the file in its history.</summary>
        long FilePrintOut(IWAddinFile wsFile, int printedPages);

        IWAddinFiles OpenFromWorkSite(IWContextItems contextItems, string fileID, bool uiVisible, ref IWEnumAttemptFileOperation enumOpenType, ref bool Cancel);

        /// <summary>Fetches the document from the server again and opens it.</summary>
        bool DownloadAndReopen(IWDocument wDoc, IWEnumAttemptFileOperation op);
    }
}
