namespace weldaVo.iwObjects
{
    /// <summary>Downloads the server's e-mail templates.</summary>
    public class WEmailTemplateDownload
    {
    }
}
