namespace TORDETOR
{
    /// <summary>
    /// What the database says about itself.
    /// </summary>
    public interface IDatabaseInfo
    {
        /// <summary>The GUID stamped into DATABASE_VERSION when the schema was made.</summary>
        string GUID { get; }
    }
}
