namespace Com.weldaVo.Common
{
    //This class contains the string constants that can be used for AdvancedSearchCriteria
    //No constructor for this class is intentionally added.
    internal static class AdvancedSearchCriteriaTypes
    {
        /// <summary>
        /// Lowercase values; compare them exactly, since nothing here normalizes case.
        /// </summary>
        public const string WORKSPACES = "workspaces";
        public const string DOCUMENTS = "documents";
        public const string EMAILS = "emails";
        public const string FOLDERS = "folders";
        public const string DOCS_AND_EMAILS = "docsandemails";//shim for these asked is like docs+emails; will be resolved to the object classes configured
        public const string CUSTOM_TAB_METADATA = "customtabmetadata";
    }
}
