namespace WeldaVoWork.Extension.CoAuthor
{
    /// <summary>A library (database) of a server.</summary>
    public interface IfVelveMexLibrary
    {
        string Name { get; }

        string ServerName { get; }
    }
}
