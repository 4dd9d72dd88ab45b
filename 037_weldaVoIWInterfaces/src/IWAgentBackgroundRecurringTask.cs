namespace weldaVo.IWInterfaces
{
    /// <summary>A task the agent runs again and again in the background.</summary>
    public interface IWAgentBackgroundRecurringTask
    {
        string Name { get; }
        int RecurrenceInSeconds { get; set; }
        bool ShouldContinue { get; }
        void Execute();
    }
}
