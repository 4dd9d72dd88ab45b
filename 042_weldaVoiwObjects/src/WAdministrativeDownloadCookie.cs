using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>What the agent's download jobs share: the signed-in server they download from.</summary>
    public class WAdministrativeDownloadCookie
    {
        public IWWeldaVoServer Server { get; set; }
    }
}
