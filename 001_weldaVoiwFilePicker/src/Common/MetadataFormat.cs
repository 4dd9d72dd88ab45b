namespace weldaVo.iwFilePicker.Common
{
    /// <summary>How a lookup value (class, type, custom field) is shown: alias and description, or description only.</summary>
    public static class MetadataFormat
    {
        public const int ALIAS_DESCRIPTION = 0;
        public const int DESCRIPTION = 1;
    }
}
