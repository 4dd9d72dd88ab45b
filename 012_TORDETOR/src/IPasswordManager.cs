namespace TORDETOR
{
    /// <summary>
    /// A place that keeps a database's password.
    /// </summary>
    public interface IPasswordManager
    {
        /// <summary>The stored password, or an empty string when none is stored.</summary>
        string Password { get; }

        string RetrievePassword();

        bool StorePassword(string password);
    }
}
