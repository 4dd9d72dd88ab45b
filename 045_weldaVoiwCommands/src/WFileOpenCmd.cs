namespace weldaVo.iwCommands
{
    /// <summary>Opens documents from the server for editing, as WShellFileOpenCmd does.</summary>
    public class WFileOpenCmd : WShellFileOpenCmd
    {
    }
}
