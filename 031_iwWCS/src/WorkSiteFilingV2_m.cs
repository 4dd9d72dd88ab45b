namespace IManExServer
{
    /// <summary>
    /// The filing server's filing constants that the mapped-folder filer reads.
    /// </summary>
    public static class WorkSiteFilingV2_m
    {
        /// <summary>Bits of a filing folder's filing_option.</summary>
        public static class FilingOption
        {
            /// <summary>Delete the message from the mailbox once it is filed.</summary>
            public const int FILING_OPTION_DELETE = 0x01;
        }
    }
}
