namespace weldaVo.iwObjects
{
    /// <summary>Asks the background link service to restart its loopback HTTP server.</summary>
    public class WIPCRestartHttpServerRequest : WIPCMessageBase
    {
    }
}
