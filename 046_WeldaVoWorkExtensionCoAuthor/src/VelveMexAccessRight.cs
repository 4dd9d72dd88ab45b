namespace WeldaVoWork.Extension.CoAuthor
{
    /// <summary>The access a user is given in a co-authoring session.</summary>
    public enum VelveMexAccessRight
    {
        CO_NONE,
        CO_NO_ACCESS,
        CO_READ,
        CO_READ_WRITE
    }
}
