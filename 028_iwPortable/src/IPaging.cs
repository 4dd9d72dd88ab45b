namespace iwPortable
{
    /// <summary>
    /// The page of results a query asks for.
    /// </summary>
    public interface IPaging
    {
        int offset { get; }
        int limit { get; }
    }
}
