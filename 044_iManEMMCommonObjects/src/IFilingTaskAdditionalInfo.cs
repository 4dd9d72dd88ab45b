using System;

namespace iManEMMCommonObjects
{
    /// <summary>
    /// What the filer knows of the mailbox a filing task came from: the store's type, whether it
    /// is an archive or an Exchange Online mailbox, and the window progress is shown over.
    /// </summary>
    public interface IFilingTaskAdditionalInfo
    {
        IntPtr Handle { get; }
        bool IsArchivedMailbox { get; }
        bool IsExchangeOnline { get; }
        int StoreType { get; }
    }
}
