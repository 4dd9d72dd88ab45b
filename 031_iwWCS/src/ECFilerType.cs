namespace iwWCS
{
    /// <summary>
    /// The filers whose messages the inbox search folder transposes headers for (bits of the
    /// search criteria's transpose flag): send-and-file and the inbox filer.
    /// </summary>
    public enum ECFilerType
    {
        SF = 1,
        IB = 2
    }
}
