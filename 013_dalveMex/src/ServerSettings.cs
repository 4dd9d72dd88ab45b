/*
 * Reads server-level settings from the connection manager's servers. Most members ask the current
 * server and return false or null when there is none or it is not a WWeldaVoServer. The two
 * database lookups return an empty string instead and pass back the manager's ambiguity flag.
 * AllEmailDomains collects the email domain of every known server, drops empty and duplicate
 * values, swallows errors, and is rebuilt on every read.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace dalveMex
{
    public static class ServerSettings
    {
        public static bool IsServerSideFilingEnabled()
        {
            // The as-cast turns both a missing current server and a different server type into the
            // false result; the other current-server members follow the same pattern.
            WWeldaVoServer Server = ConnectionMgr.CurrentServer as WWeldaVoServer;
            if (Server == null)
            {
                return false;
            }
            else
            {
                return Server.IsServerSideFilingEnabled();
            }
        }

        public static bool IsServerSideFilingArchiveSupportEnabled()
        {
            WWeldaVoServer Server = ConnectionMgr.CurrentServer as WWeldaVoServer;
            if (Server == null)
            {
                return false;
            }
            else
            {
                return Server.IsServerSideFilingArchiveSupportEnabled();
            }
        }

        public static bool IsFlexibleFoldersEnabled()
        {
            WWeldaVoServer Server = ConnectionMgr.CurrentServer as WWeldaVoServer;

            if (Server == null)
            {
                return false;
            }
            else
            {
                return Server.IsFlexibleFoldersEnabled();
            }
        }

        public static string EmailDomain
        {
            get
            {
                WWeldaVoServer Server = ConnectionMgr.CurrentServer as WWeldaVoServer;

                // Null, not an empty string, signals that no usable current server is available;
                // DefaultEmailFolder, ShareBaseUrl and ShareSession behave the same way.
                if (Server == null)
                {
                    return null;
                }
                else
                {
                    return Server.EmailDomain();
                }
            }
           
        }

        public static bool IsLinkSiteEnabled()
        {
            WWeldaVoServer Server = ConnectionMgr.CurrentServer as WWeldaVoServer;

            if (Server == null)
            {
                return false;
            }
            else
            {
                return Server.IsLinkSiteEnabled();
            }
        }

        public static string DefaultEmailFolder
        {
            get
            {
                WWeldaVoServer Server = ConnectionMgr.CurrentServer as WWeldaVoServer;

                if (Server == null)
                {
                    return null;
                }
                else
                {
                    return Server.DefaultEmailFolder();
                }
            }
        }

        public static string ShareBaseUrl
        {
            get
            {
                WWeldaVoServer Server = ConnectionMgr.CurrentServer as WWeldaVoServer;

                if (Server == null)
                {
                    return null;
                }
                else
                {
                    return Server.ShareBaseUrl();
                }
            }
        }

        public static List<string> AllEmailDomains
        {
            get
            {
                // A new list is built on every read, so each access walks all servers again.
                // MailData calls this once per address it checks.
                List<string> allEmailDomains = new List<string>();

                try
                {
                    if (ConnectionMgr.ServerMgr != null)
                    {
                        IWWeldaVoServers iWWeldaVos = ConnectionMgr.ServerMgr?.AllServers;
                        if (iWWeldaVos != null)
                        {
                            foreach (IWWeldaVoServer item in iWWeldaVos)
                            {
                                WWeldaVoServer server = item as WWeldaVoServer;
                                if (server != null)
                                {
                                    string sDefaultMail = server.EmailDomain();
                                    // The duplicate check is case-sensitive, so xy.com and XY.com
                                    // would both be kept.
                                    if (!string.IsNullOrEmpty(sDefaultMail) && !allEmailDomains.Contains(sDefaultMail))
                                    {
                                        allEmailDomains.Add(sDefaultMail);
                                    }
                                }
                                
                            }
                        }
                    }
                }
                catch
                {
                    // supress
                }
                // If an exception occurs part-way, the domains gathered so far are returned.
                return allEmailDomains;
            }
            
        }

        public static string ShareSession
        {
            get
            {
                WWeldaVoServer Server = ConnectionMgr.CurrentServer as WWeldaVoServer;

                if (Server == null)
                {
                    return null;
                }
                else
                {
                    return Server.ShareSession();
                }
            }
        }

        public static bool GetServerSideFilingFlagFromObjectID(string objID)
        {
            // Looks up the server that owns the given object ID rather than the current server.
            WWeldaVoServer Server = ConnectionMgr.GetServerByID(objID) as WWeldaVoServer;

            if (Server == null)
            {
                return false;
            }
            else
            {
                return Server.IsServerSideFilingEnabled();
            }
        }

        

        /// <summary>
        ///     Retrieves default email folder from a database name. sets flag if ambigious mapping.
        /// </summary>
        /// <param name="sDatabase"></param>
        /// <param name="ambiguousMatch"></param>
        /// <returns></returns>
        public static string GetDefaultEmailFolderFromDatabase(string sDatabase, out bool ambiguousMatch)
        {
            // ambiguousMatch comes straight from the connection manager. A missing or
            // non-WWeldaVoServer match gives an empty string rather than null.
            WWeldaVoServer Server = ConnectionMgr.GetServerByDatabase(sDatabase, out ambiguousMatch) as WWeldaVoServer;
            return Server?.DefaultEmailFolder() ?? "";
        }

        /// <summary>
        ///     Retrieves email domain for matched server from a database name.
        /// </summary>
        /// <param name="sDatabase"></param>
        /// <param name="ambiguousMatch"></param>
        /// <returns></returns>
        public static string GetEmailDomainFromDatabase(string sDatabase, out bool ambiguousMatch)
        {
            WWeldaVoServer Server = ConnectionMgr.GetServerByDatabase(sDatabase, out ambiguousMatch) as WWeldaVoServer;
            // Same lookup as above, returning the matched server's email domain, or an empty
            // string.
            return Server?.EmailDomain() ?? "";
        }

    }
}
