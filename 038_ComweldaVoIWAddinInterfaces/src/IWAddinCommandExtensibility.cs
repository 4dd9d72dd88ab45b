namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// The extensibility object the host add-in hands to the commands manager, which raises the
    /// command and document events to extensions.
    /// </summary>
    public interface IWAddinCommandExtensibility
    {
    }

    /// <summary>
    /// Raises the merge-documents event to extensions before a compare, combine or merge.
    /// </summary>
    public interface IWAddinCommandRaiseEventExtension
    {
        /// <summary>Extensions may set cancel to stop the operation.</summary>
        void Fire_MergeDocuments(object document, string fileName, int fileOperation, ref bool cancel);
    }

    /// <summary>
    /// File operations passed to Fire_MergeDocuments; 0 means none of these.
    /// </summary>
    public static class IWAddinEvent
    {
        public const int IW_ADDINEVENT_MERGEDOCUMENTS_COMPARE = 1;
        public const int IW_ADDINEVENT_MERGEDOCUMENTS_COMBINE = 2;
        public const int IW_ADDINEVENT_MERGEDOCUMENTS_MERGE_ORIGINAL = 3;
        public const int IW_ADDINEVENT_MERGEDOCUMENTS_MERGE_CURRENT = 4;
        public const int IW_ADDINEVENT_MERGEDOCUMENTS_MERGE_NEW = 5;
    }
}
