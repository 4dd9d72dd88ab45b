namespace weldaVo.iwCommands
{
    /// <summary>Saves the local copies of documents back to the server, as WFileCheckinCmd does.</summary>
    public class WFileSaveCmd : WFileCheckinCmd
    {
    }
}
