using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.Work.Tools.WPickerData;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// One document server: its address, its REST client and the session the client holds.
    /// The REST client (WeldaVo.Server.Rest.Service.iClientV2) is created by name, as its
    /// registered class, so this library needs no reference to it; it must sit beside the
    /// program. Its REST base is the address + "work/api/v2/".
    /// </summary>
    public class WWeldaVoServer : IWWeldaVoServer
    {
        public const string RestServiceTypeName = "WeldaVo.Server.Rest.Service.iClientV2, WeldaVo.Server.Rest.Service";
        public const string RestApiPath = "work/api/v2/";

        private readonly object _lock = new object();
        private IiClientV2 _restService;
        private IWOptionKeys _sysConfigurations;
        private IWRestAgency _restAgency;
        private WAppTypes _typesMapping;
        private WCaptionInfos _captions;

        public WWeldaVoServer(string displayName, string url)
        {
            Display_name = displayName;
            Url = url.EndsWith("/") ? url : url + "/";
        }

        public string Display_name { get; }

        /// <summary>The server address, ending in '/'.</summary>
        public string Url { get; }

        /// <summary>The REST client of this server, created and initialized on first use.</summary>
        public IiClientV2 RestService
        {
            get
            {
                lock (_lock)
                {
                    if (_restService == null)
                    {
                        Type type = Type.GetType(RestServiceTypeName, true);
                        _restService = (IiClientV2)Activator.CreateInstance(type);
                        _restService.Initialize(Url + RestApiPath, Url, null, null);
                    }
                    return _restService;
                }
            }
        }

        public event EventHandler ServerStatusChanged;

        /// <summary>Signs in through the REST client; 0 on success, 1 when cancelled, else -1 (returned and given out).</summary>
        public int AutoLogin(out int returnCode, out string errorMessage, bool silent)
        {
            returnCode = RestService.AutoLogin(silent);
            errorMessage = returnCode == 0 ? string.Empty : RestService.LastError;
            if (returnCode == 0)
            {
                _sysConfigurations = null;
                LastReachableStatus = IWEnumLastReachableStatus.IW_REACH_SERVER_LAST_ONLINE;
            }
            ServerStatusChanged?.Invoke(this, EventArgs.Empty);
            return returnCode;
        }

        public void Logout()
        {
            RestService.Logout();
            RestService.Token = null;
            ServerStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool Connected => !string.IsNullOrEmpty(_restService?.Token?.ToString());

        public IWEnumConnectionMode IsConnected => Connected ? IWEnumConnectionMode.eOnline : IWEnumConnectionMode.iwOffline;

        /// <summary>Whether the server answered; asked once when nothing is known yet.</summary>
        public bool IsReachable
        {
            get
            {
                if (LastReachableStatus == IWEnumLastReachableStatus.NotSet)
                {
                    RecheckConnection();
                }
                return LastReachableStatus == IWEnumLastReachableStatus.IW_REACH_SERVER_LAST_ONLINE;
            }
        }

        public IWEnumLastReachableStatus LastReachableStatus { get; private set; } = IWEnumLastReachableStatus.NotSet;

        /// <summary>Asks the server for any answer; an HTTP error still means it is reachable.</summary>
        public void RecheckConnection()
        {
            var before = LastReachableStatus;
            try
            {
                var request = WebRequest.Create(Url);
                request.Timeout = 10000;
                request.GetResponse().Close();
                LastReachableStatus = IWEnumLastReachableStatus.IW_REACH_SERVER_LAST_ONLINE;
            }
            catch (WebException e)
            {
                LastReachableStatus = e.Response != null ? IWEnumLastReachableStatus.IW_REACH_SERVER_LAST_ONLINE : IWEnumLastReachableStatus.ServerUnreachable;
            }
            if (before != LastReachableStatus)
            {
                ServerStatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>On-premise servers only here: the stand-in and the servers in the settings.</summary>
        public bool CloudWeldaVo => false;

        public string CustomerID => RestService.CustomerID;

        public string[] Databases => RestService.Databases ?? new string[0];

        public string[] FarDatabases => RestService.FarDatabases ?? new string[0];

        public bool DatabaseExists(string database) => Databases.Contains(database, StringComparer.OrdinalIgnoreCase);

        public string Domain => RestService.Domain;

        public IWUser LoginUser => RestService.LoginUser;

        public string LoginUserID => RestService.UserID;

        public string RestHostUrl => RestService.RestHostUrl;

        public string RestUrl => RestService.RestUrl;

        public object Token => RestService.Token;

        /// <summary>The server's system configuration (system/config), read once per session.</summary>
        public IWOptionKeys SysConfigurations => _sysConfigurations ?? (_sysConfigurations = GetSysConfig());

        public IWOptionKeys GetSysConfig()
        {
            RestService.GetConfigurations(out Dictionary<string, string> configurations, out string json);
            var keys = new WOptionKeys();
            foreach (var pair in configurations ?? new Dictionary<string, string>())
            {
                keys.Add(pair.Key, pair.Value);
            }
            return keys;
        }

        /// <summary>The server's field captions, downloaded once a session through WCaptionConfig; null until the server gives them.</summary>
        public IWCaptionInfos Captions
        {
            get
            {
                if (_captions == null && Connected)
                {
                    try
                    {
                        new WCaptionConfig(RestService, Display_name) { IgnoreTimeThreshold = true }.ExecuteDownload(0, null);
                        _captions = new WCaptionInfos(File.ReadAllText(WCaptionConfig.FileOf(Display_name)));
                    }
                    catch (IOException e)
                    {
                        Log.Warn("no captions from " + Display_name + ": " + e.Message);
                    }
                }
                return _captions;
            }
        }

        /// <summary>The document types of the preferred library, which the save picker offers; asked of the server until it answers.</summary>
        public IWAppTypes TypesMapping
        {
            get
            {
                if (_typesMapping == null)
                {
                    IWAppType[] types = RestAgency.MiscAgent.GetDocumentTypes(null, null);
                    _typesMapping = types == null ? null : new WAppTypes(types);
                }
                return _typesMapping ?? new WAppTypes(null);
            }
        }

        /// <summary>The REST agents of the picker and commands.</summary>
        public IWRestAgency RestAgency => _restAgency ?? (_restAgency = new WRestAgency(this));
    }
}
