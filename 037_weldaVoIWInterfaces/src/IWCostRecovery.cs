namespace weldaVo.IWInterfaces
{
    /// <summary>Time spent on a document, for cost recovery.</summary>
    public interface IWCostRecovery
    {
        long GetCost(string key);
        void Remove(string key);
        void UpdateCost(string key, long cost);
    }
}
