namespace iwZipHttpServer
{
    /// <summary>
    /// The processes started for iwl links in shell-launch mode, by task cookie (iwIWLProcessCache).
    /// </summary>
    public interface IIWLProcessCache
    {
        string Start(string iwl);
        bool IsProcessRunning(string cookie);
        bool ContainsProcess(string cookie);
    }
}
