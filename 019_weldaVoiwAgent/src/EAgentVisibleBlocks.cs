using System;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// Available IW Agent display block options.
    /// </summary>
    [Flags]
    public enum EAgentVisibleBlocks
    {
        /// <summary>
        /// Display the Status Report, when not using other options
        /// </summary>
        StatusReport            = 0x001,

        /// <summary>
        /// Display Updates Available (with options to install).
        /// </summary>
        InstallUpdate            = 0x002,

        /// <summary>
        /// Display the update success banner
        /// </summary>
        UpdateSucceeded         = 0x004,

        /// <summary>
        /// Display the download failed banner.
        /// </summary>
        UpdateDownloadFailed    = 0x008,

        /// <summary>
        /// Display the updates availabled banner
        /// </summary>
        UpdateAvailable         = 0x010,

        /// <summary>
        /// Display the on update privacy bubble
        /// </summary>
        AboutUpdate             = 0x020,

        /// <summary>
        /// Show auto update settings.
        /// </summary>
        UpdateSettings          = 0x040,

        /// <summary>
        /// Display the update in progress banner
        /// </summary>
        UpdateInProgress        = 0x080,
        
        /// <summary>
        /// Display you are up to data banner
        /// </summary>
        UpToDate = 0x100,

        /// <summary>
        /// Display the update failed banner.
        /// </summary>
        UpdateFailed            = 0x200,

        /// <summary>
        /// Display the restart required banner.
        /// </summary>
        RestartAfterUpdate      = 0x400,

        /// <summary>
        /// Display the failed to check for update banner.
        /// </summary>
        CheckUpdatesFailed      = 0x800,
        
        /// <summary>
        /// Display the wdw update success banner
        /// </summary>
        WdwUpdateSucceeded        = 0x1000
    };
}
