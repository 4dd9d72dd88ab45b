namespace Com.weldaVo.WorkOfficeAddIn.Interfaces
{
    /// <summary>
    /// A document the add-in keeps track of until it is closed: its name and what to do with it
    /// after the close.
    /// </summary>
    public interface IPendingFile
    {
        string FullName { get; set; }

        bool ReadOnly { get; set; }

        bool SyncFileModifyTime { get; set; }

        bool ForceAutoversionAfterClose { get; set; }

        bool NewVersionOrDocument { get; set; }

        bool ResetClipboard { get; set; }
    }
}
