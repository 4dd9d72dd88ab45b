namespace weldaVo.Work.Integration.Objects
{
    /// <summary>Kind of an OLE link's source.</summary>
    public enum EnumOleLinkType
    {
        UNKNOWN,
        /// <summary>The source is a repository document.</summary>
        WELDAVO,
        /// <summary>The source is a file outside the repository.</summary>
        LOCAL
    }
}
