namespace weldaVo.iwObjects
{
    /// <summary>The cost-recovery (billing codes) settings of the add-ins.</summary>
    public class WCostRecovery
    {
    }
}
