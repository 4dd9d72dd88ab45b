/*
 * Declares one document server: its connection and reachability state, login user, databases,
 * configuration and REST access. REST calls go either through RestAgency's per-area agents or
 * through the lower-level RestService client. ServerStatusChanged lets listeners react to status
 * changes.
 */
using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>A document server: its connection, login user, settings and REST agents.</summary>
    public interface IWWeldaVoServer
    {
        IWCaptionInfos Captions { get; }
        bool CloudWeldaVo { get; }
        bool Connected { get; }
        string CustomerID { get; }
        string[] Databases { get; }
        string Display_name { get; }
        string Domain { get; }
        /// <summary>
        /// A second string array beside Databases; both are get-only.
        /// </summary>
        string[] FarDatabases { get; }
        IWEnumConnectionMode IsConnected { get; }
        bool IsReachable { get; }
        IWEnumLastReachableStatus LastReachableStatus { get; }
        IWUser LoginUser { get; }
        string LoginUserID { get; }
        IWRestAgency RestAgency { get; }
        string RestHostUrl { get; }
        IiClientV2 RestService { get; }
        string RestUrl { get; }
        /// <summary>
        /// Configuration is available both as the SysConfigurations property and through
        /// GetSysConfig; both return IWOptionKeys.
        /// </summary>
        IWOptionKeys SysConfigurations { get; }
        object Token { get; }
        IWAppTypes TypesMapping { get; }
        string Url { get; }
        event EventHandler ServerStatusChanged;
        /// <summary>
        /// Returns an int and also hands back a return code and an error message through out
        /// parameters. The silent flag is passed by the caller.
        /// </summary>
        int AutoLogin(out int returnCode, out string errorMessage, bool silent);
        bool DatabaseExists(string database);
        IWOptionKeys GetSysConfig();
        void Logout();
        void RecheckConnection();
    }
}
