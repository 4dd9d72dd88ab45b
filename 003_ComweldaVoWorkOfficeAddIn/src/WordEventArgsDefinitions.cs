/*
 * Declares ribbon command property kinds and handler delegates for document save-as, before-close
 * and deletion events, each carrying its own event-args type.
 */
using Com.weldaVo.Common;

namespace Com.weldaVo.WorkOfficeAddIn
{
    public enum CommandProperties { Supertip, Screentip, Label, Description };

    public delegate void DocumentAfterSaveAsEventHandler(object sender, PostFileSaveEventArgs args);
    public delegate void DocumentBeforeCloseEventHandler(object sender, FileBeforeCloseEventArgs args);
    public delegate void DocumentDeletedEventHandler(object sender, FileDeletedEventArgs args);
}
