namespace weldaVo.iwObjects
{
    /// <summary>Watches the downloaded options files and reloads them when they change.</summary>
    public class WOptionsFileWatcher
    {
    }
}
