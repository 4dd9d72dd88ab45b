/*
 * Groups the eleven REST agents, one get-only property per area, so callers reach every area's
 * server calls through a single agency object and cannot swap an agent out.
 */
namespace weldaVo.IWInterfaces
{
    /// <summary>The REST agents of a server, one per area.</summary>
    public interface IWRestAgency
    {
        IWRestAnalyticsAgent AnalyticsAgent { get; }
        IWRestDocumentAgent DocumentAgent { get; }
        IWRestEmailAgent EmailAgent { get; }
        IWRestFolderAgent FolderAgent { get; }
        IWRestFormAgent FormAgent { get; }
        IWRestGroupAgent GroupAgent { get; }
        IWRestMiscAgent MiscAgent { get; }
        IWRestSearchAgent SearchAgent { get; }
        IWRestSettingAgent SettingAgent { get; }
        IWRestUserAgent UserAgent { get; }
        IWRestWorkspaceAgent WorkspaceAgent { get; }
    }
}
