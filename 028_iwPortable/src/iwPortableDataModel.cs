namespace iwPortable
{
    /// <summary>
    /// Rules shared by the offline data records.
    /// </summary>
    public static class iwPortableDataModel
    {
        /// <summary>
        /// Drops one leading '!' from an id ("!123" gives "123"); other ids come back unchanged.
        /// </summary>
        public static string StripLeadingBang(string id)
        {
            return (id != null && id.StartsWith("!")) ? id.Substring(1) : id;
        }
    }
}
