/*
 * Contract for a command-line request that can run without UI and return an integer result.
 */
namespace telveTo
{
    public interface IWHandleCmdlineRequest
    {
        EStatus Status { get; }

        imInstallerInterface.IWAppInfoManager AppInfoManager { get; set; }

        bool IsCommandNoUI { get; }

        int PerformSilentAction();
    }
}
