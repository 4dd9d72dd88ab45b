namespace weldaVo.iwObjects
{
    /// <summary>Shows the agent's notifications.</summary>
    public class WNotificationManager
    {
    }
}
