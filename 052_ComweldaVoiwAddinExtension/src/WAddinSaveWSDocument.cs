namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>File > Save of a server document, when the "FileSave" option routes it here ("OnFileSave"): saved as the document's next version.</summary>
    public class WAddinSaveWSDocument : WAddinSaveFileMgr
    {
    }
}
