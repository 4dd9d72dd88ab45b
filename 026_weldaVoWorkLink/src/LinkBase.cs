/*
 * Holds a parsed link: the target server, the target objects and their type, the managed command,
 * a version preference, custom properties and optional file paths. Subclasses implement Parse and
 * fill the protected setters. LinkHandler calls RepairServerName, then RepairServerExtensionId,
 * then VerifyServerOrDatabaseIsKnown. The repair steps can rewrite Server and every target
 * object's ServerName. They can also push the extension ID onto every server known to WServerMgr.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using weldaVo.Work.RestServices.WRestResponseContracts;

namespace weldaVo.Work.Link
{
    /// <summary>
    /// The protected setters mean only a parser subclass can change what the link points at;
    /// AlwaysLatestVersion alone is publicly settable.
    /// </summary>
    public abstract class LinkBase
    {
        public enum ELinkTargetType
        {
            Unknown = 0,
            Document = 1,
            Folder = 2
        }

        /// <summary>
        /// Implemented by each link format to fill the properties from the raw input.
        /// </summary>
        public abstract bool Parse(string input);

        /// <summary>
        /// AlwaysLatestVersion works as a tri-state: -1 unset, 0 false, 1 true; LinkHandler and
        /// IwlHandler both treat -1 as "no preference". Collections start empty, not null, so
        /// callers can enumerate and count them without checks.
        /// </summary>
        protected LinkBase()
        {
            AlwaysLatestVersion = -1;
            CustomProperties = new Dictionary<string, string>();
            LinkTarget = ELinkTargetType.Unknown;
            LinkTargetObjects = new WObjects();
        }

        public virtual string Server { get; protected set; }

        public virtual Dictionary<string, string> CustomProperties { get; protected set; }

        public virtual int AlwaysLatestVersion { get; set; }

        public virtual ELinkTargetType LinkTarget { get; protected set; }

        public virtual IWObjects LinkTargetObjects { get; protected set; }

        public virtual string ManagedCommand { get; protected set; }

        public virtual string RequestUserId { get; protected set; }
        public virtual string ExtensionId { get; protected set; }

        public virtual FilePathDetails[] FilePathContracts { get; protected set; }


        /// <summary>
        /// Copies the link's extension ID onto the REST service of every server in WServerMgr.
        /// Returns true only when the ID is non-empty and at least one server exists.
        /// </summary>
        public bool RepairServerExtensionId()
        {
            if (string.IsNullOrEmpty(ExtensionId))
                return false;

            var repaired = false;

            foreach (IWWeldaVoServer server in WServerMgr.InstanceEx.AllServers)
            {
                server.RestService.ExtensionID = ExtensionId;
                Log.Debug("replaced extension ID on server " + server.Display_name);
                repaired = true;
            }

            return repaired;
        }


        /// <summary>
        /// A server named "dummy" is never repaired. The registry lookup is tried first, and the
        /// best-match lookup runs only if the registry gives no usable URL.
        /// </summary>
        public bool RepairServerName()
        {
            if (string.Compare(Server, "dummy", StringComparison.OrdinalIgnoreCase) == 0)
                return false;

            if (this.ReplaceServerNameViaClassicClientRegKey())
            {
                Log.Debug("replaced server name via classic client reg key");
                return true;
            }

            if (this.ReplaceServerNameViaBestMatch())
            {
                Log.Debug("replaced server name via best match");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works only when all targets share one database, compared case-insensitively. Example:
        /// databases "A", "a" pass; "A", "B" abort; "A", "" also aborts because an empty name
        /// differs from "A".
        /// </summary>
        private bool ReplaceServerNameViaBestMatch()
        {
            try
            {
                if (LinkTargetObjects == null || LinkTargetObjects.Count == 0)
                {
                    return false;
                }

                var db = string.Empty;
                var multipleDbs = false;
                foreach (IWObject obj in LinkTargetObjects)
                {
                    if (string.IsNullOrEmpty(db))
                    {
                        db = obj.Database;
                    }
                    else
                    {
                        if (string.Compare(db, obj.Database, StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            multipleDbs = true;
                            break;
                        }
                    }
                }

                if (multipleDbs)
                {
                    Log.Debug("abort server name repair process, reason: the link objects come from multiple databases");
                    return false;
                }

                // Asks WServerMgr for the server best matching this database and current name; no
                // match, or a match equal to the current name, leaves the link unchanged.
                var bestmatchedServer = WServerMgr.InstanceEx.GetBestMatchedServer(db, Server, out var ambiguous);
                if (bestmatchedServer == null || string.Compare(bestmatchedServer.Display_name, Server, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return false;
                }

                Log.Debug($"replace server name '{Server}' with '{bestmatchedServer.Display_name}'");
                // Server and every target object are updated together so later steps and context
                // items use the same name.
                Server = bestmatchedServer.Display_name;
                if (LinkTargetObjects != null)
                {
                    foreach (IWObject obj in LinkTargetObjects)
                    {
                        obj.ServerName = bestmatchedServer.Display_name;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is published to the cloud log and counts as "not repaired".
                WProdCloudLog.PublishException(ExceptionType.Unknown, ex, "ReplaceServerNameViaBestMatch");
            }
            return false;
        }

        /// <summary>
        /// Reads the classic client's per-server registry entries under HKLM. It finds the subkey
        /// whose name equals Server, ignoring case, and takes its RestUrl value.
        /// </summary>
        private bool ReplaceServerNameViaClassicClientRegKey()
        {
            try
            {
                var restUrl = string.Empty;
                using (var key =
                    VelveMexRegistry.LocalMachine().OpenSubKey("Software\\interwoven\\worksite\\8.0\\Common\\Options\\Servers\\", false))
                {
                    var subKeyNames = key?.GetSubKeyNames();
                    // A missing key or a key with no subkeys means there is nothing to repair
                    // from.
                    if (subKeyNames == null || !subKeyNames.Any()) 
                    {
                        return false;
                    }

                    foreach (var subKeyName in subKeyNames)
                    {
                        if (string.Compare(subKeyName, Server, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            using (var subKey = key.OpenSubKey(subKeyName, false))
                            {
                                restUrl = subKey?.GetValue("RestUrl") as string;
                                break;
                            }
                        }
                    }
                }

                // A missing, relative or malformed URL leaves the link unchanged.
                if (string.IsNullOrEmpty(restUrl) || !Uri.IsWellFormedUriString(restUrl, UriKind.Absolute))
                {
                    return false;
                }

                // The new name is the URL's host, plus ":port" only when the port is not the
                // scheme default. Example: host h with port 8443 gives "h:8443"; https on 443
                // gives "h".
                var baseUri = new Uri(restUrl);
                string serverName = new Uri(restUrl).Host;
                if (!baseUri.IsDefaultPort)
                {
                    serverName += $":{baseUri.Port}";
                }
                
                Log.Debug($"replace server name '{Server}' with '{serverName}'");

                // replace server name
                Server = serverName;
                if (LinkTargetObjects != null)
                {
                    foreach (IWObject obj in LinkTargetObjects)
                    {
                        obj.ServerName = serverName;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Unknown, ex, "ReplaceServerNameViaClassicClientRegKey");
            }
            return false;
        }

        /// <summary>
        /// "dummy" always passes. Otherwise the link passes if its server name is known, or if
        /// every target database maps to a server. As a last try it passes if the last two labels
        /// of the server name are known.
        /// </summary>
        public virtual bool VerifyServerOrDatabaseIsKnown()
        {
            if (string.Compare(Server, "dummy", StringComparison.OrdinalIgnoreCase) == 0)
                return true;

            var verified = WServerMgr.InstanceEx.GetServerByServerName(Server) != null || this.AreDatabasesKnown();
            if (!verified)
            {
                var serverDomain = GetMainDomain(Server);
                verified = WServerMgr.InstanceEx.GetServerByServerName(serverDomain) != null;

                if (verified)
                {
                    weldaVo.Utilities.Log.Info($"VerifyServerOrDatabaseIsKnown - '{Server}' was matched by partial domain name '{serverDomain}' ");
                }
            }

            return verified;
        }


        /// <summary>
        /// Keeps the last two dot-separated labels. Example: "srv.eu.corp.local" gives
        /// "corp.local"; a single label such as "srv" is returned unchanged; null or whitespace
        /// gives null.
        /// </summary>
        public static string GetMainDomain(string serverName)
        {
            if (string.IsNullOrWhiteSpace(serverName))
            {
                return null;
            }

            var levels = serverName.Split('.');
            if (levels.Length < 2)
            {
                return serverName;
            }
            return levels[levels.Length - 2] + "." + levels[levels.Length - 1];
        }


        /// <summary>
        /// Needs at least one database and a server for every one of them; a link whose targets
        /// carry no database fails here.
        /// </summary>
        private bool AreDatabasesKnown()
        {
            var dbs = GetDatabases(this.LinkTargetObjects);
            if (dbs.Count == 0)
            {
                return false;
            }

            foreach (var db in dbs)
            {
                var servers = WServerMgr.InstanceEx.GetServerByDatabase(db, out var isAmbiguous, null);
                if (servers == null || servers.Count == 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Collects distinct non-empty database names; the duplicate check is case-sensitive, so
        /// "A" and "a" are both kept.
        /// </summary>
        private List<string> GetDatabases(IWObjects objs)
        {
            var dbs = new List<string>();

            if (objs != null)
            {
                foreach (var o in objs)
                {
                    var db = ((IWObject)o).Database;
                    if (!string.IsNullOrEmpty(db) && !dbs.Contains(db))
                    {
                        dbs.Add(db);
                    }
                }
            }
            return dbs;
        }

        /// <summary>
        /// Merges into a new dictionary. A key already present makes ToDictionary throw
        /// ArgumentException, and CustomProperties is then left as it was; a null argument is
        /// ignored.
        /// </summary>
        protected void AddCustomProperties(IDictionary<string, string> customPropertiesToAdd)
        {
            if (customPropertiesToAdd != null)
            {
                CustomProperties =
                    CustomProperties.Concat(customPropertiesToAdd).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            }
        }
    }
}
