namespace weldaVo.iwObjects
{
    /// <summary>Downloads the server's Office integration configuration.</summary>
    public class WOfficeIntegrationConfigDownload
    {
    }
}
