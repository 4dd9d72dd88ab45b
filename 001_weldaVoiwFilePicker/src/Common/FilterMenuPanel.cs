namespace weldaVo.iwFilePicker.Common
{
    /// <summary>The names of the filter menu's filters as the server's search queries take them.</summary>
    public static class FilterMenuPanel
    {
        public const string ACTIVITY = "activity";
        public const string ACTIVITY_DATE = "activity_date";
        public const string AUTHOR = "author";
        public const string CLASS = "class";
        public const string CONTAINER_ID = "container_id";
        public const string EMAIL = "email";
        public const string EXCLUDE_EMAILS = "exclude_emails";
        public const string FILTER_ID_EXCLUDE_SUBTREE = "filter_id_exclude_subtree";
        public const string FILTER_ID_INCLUDE_SUBTREE = "filter_id_include_subtree";
        public const string FOLDERS = "folders";
        public const string HAS_ATTACHMENT = "has_attachment";
        public const string LIBRARIES = "libraries";
        public const string LIMIT = "limit";
        public const string NAME = "name";
        public const string PERSONALIZED = "personalized";

        /// <summary>The scope value of a search in the recent matters (the scope option's id).</summary>
        public const string RECENT_MATTER = nameof(FilterMenu.ScopeSearch.InRecentMatters);
        public const string SCOPE = "scope";
        public const string SENDER = "sender";
        public const string SUBJECT = "subject";
        public const string TYPE = "type";
    }
}
