using System;
using Interop.MIVONOR;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace dalveMex
{
    /// <summary>
    /// Helpers over MAPI messages and sessions, folders and servers. The Safe* ones log a failure
    /// and give null instead of throwing.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>PR_LAST_VERB_EXECUTED: 102 reply, 103 reply to all, 104 forward.</summary>
        private const uint PR_LAST_VERB_EXECUTED = 0x10810003;

        /// <summary>The last verb run on the message (see PR_LAST_VERB_EXECUTED), 0 when none.</summary>
        public static int GetVerb(this MAPIExMessage oMessage)
        {
            try
            {
                int.TryParse(oMessage?.GetStringProp(PR_LAST_VERB_EXECUTED), out int nVerb);
                return nVerb;
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, "GetVerb");
                return 0;
            }
        }

        /// <summary>The number part of the folder's ID ("DB1!2" gives "2"); "" without a folder.</summary>
        public static string GetNumericID(IWFolder oFolder)
        {
            return oFolder == null ? string.Empty : EMMUtilities.ObjectIDFromMoniker(oFolder.ID);
        }

        public static string GetWorkspaceID(IWFolder oFolder)
        {
            return oFolder?.Workspace_ID;
        }

        /// <summary>The attribute holding the description of a custom field (imProfileCustom1 gives imProfileCustom1Description); the field itself when it has none.</summary>
        public static WSProfileAttributeID GetCustomDescription(this WSProfileAttributeID field)
        {
            return Enum.TryParse(field + "Description", out WSProfileAttributeID description) ? description : field;
        }

        public static IMAPIExAddressEntry SafeAddressBookResolveName(this IMAPIExSession oSession, string sName)
        {
            try
            {
                return oSession?.AddressBookResolveName(sName);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, "SafeAddressBookResolveName: " + sName);
                return null;
            }
        }

        /// <summary>
        /// Reads the folder's path (and its workspace's name and ID) from its server when the
        /// folder does not have them yet.
        /// </summary>
        public static void PrefetchPathAndWorkspace(this WFolder oFolder)
        {
            try
            {
                if (!string.IsNullOrEmpty(oFolder.FullPath) || string.IsNullOrEmpty(oFolder.ID))
                {
                    return;
                }
                IWFolder[] path = ConnectionMgr.GetServerByID(oFolder.ID)?.RestAgency?.FolderAgent?.GetFolderPath(oFolder);
                if (path == null || path.Length == 0)
                {
                    return;
                }
                oFolder.FullPath = string.Join("\\", Array.ConvertAll(path, f => f.Name));
                if (string.IsNullOrEmpty(oFolder.Workspace_ID) && path[0].ObjectType == WSTypes.WST_WORKSPACE)
                {
                    oFolder.Workspace_ID = path[0].ID;
                    oFolder.Workspace_Name = path[0].Name;
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, "PrefetchPathAndWorkspace: " + oFolder.ID);
            }
        }

        /// <summary>The server's e-mail domain: its "im.email.domain" setting, else "Email Domain".</summary>
        public static string EmailDomain(this WWeldaVoServer oServer)
        {
            string sDomain = SysConfig(oServer, "im.email.domain");
            return string.IsNullOrEmpty(sDomain) ? SysConfig(oServer, "Email Domain") : sDomain;
        }

        /// <summary>Whether the server files e-mails itself on request ("im.feature.serverSideFiling").</summary>
        public static bool IsServerSideFilingEnabled(this WWeldaVoServer oServer) => IsOn(SysConfig(oServer, "im.feature.serverSideFiling"));

        /// <summary>Whether server-side filing also takes e-mails of archive mailboxes ("im.feature.serverSideFilingArchive").</summary>
        public static bool IsServerSideFilingArchiveSupportEnabled(this WWeldaVoServer oServer) => IsOn(SysConfig(oServer, "im.feature.serverSideFilingArchive"));

        public static bool IsFlexibleFoldersEnabled(this WWeldaVoServer oServer) => IsOn(SysConfig(oServer, "im.feature.flexibleFolders"));

        public static bool IsLinkSiteEnabled(this WWeldaVoServer oServer) => IsOn(SysConfig(oServer, "im.feature.linkSite"));

        /// <summary>The name of the folder e-mails go to in a new workspace ("im.email.defaultFolder").</summary>
        public static string DefaultEmailFolder(this WWeldaVoServer oServer) => SysConfig(oServer, "im.email.defaultFolder");

        /// <summary>The address of the server's secure-share service ("im.share.url").</summary>
        public static string ShareBaseUrl(this WWeldaVoServer oServer) => SysConfig(oServer, "im.share.url");

        /// <summary>The session the share service takes: the server's sign-in token.</summary>
        public static string ShareSession(this WWeldaVoServer oServer) => oServer.Connected ? oServer.Token?.ToString() : null;

        /// <summary>A value of the server's configuration; null before sign-in or when it is not set.</summary>
        private static string SysConfig(WWeldaVoServer oServer, string sName)
        {
            return oServer.Connected ? oServer.SysConfigurations?.ValueByName(sName) : null;
        }

        private static bool IsOn(string sValue)
        {
            return sValue != null && (sValue == "1" || sValue.Equals("true", StringComparison.OrdinalIgnoreCase) || sValue.Equals("Y", StringComparison.OrdinalIgnoreCase));
        }
    }
}
