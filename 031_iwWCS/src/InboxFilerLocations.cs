using System;
using System.Collections.Generic;
using Interop.MIVONOR;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using System.Linq;
using dalveMex;

namespace iwWCS
{
    /// <summary>
    /// Represents the filing locations for an Inbox Filer operation.
    /// Infers the location from:
    /// 1) A Luggage Tag in the subject line
    /// 2) A Moniker array from a custom X-Header: weldaVo.SendAndFile.FilingLocations
    /// </summary>
    public class InboxFilerLocations
    {
        public virtual int LastStatusCode { get; private set; }
        /// <summary>
        /// Array of destination folder monikers
        /// </summary>
        private readonly string[] m_sArrMonikers;

        /// <summary>
        /// Luggage Tag, if it could be parsed from the subject
        /// </summary>
        private readonly LuggageTag m_oLuggageTag;

        public InboxFilerLocations(LuggageTag oLuggageTag, string[] sArrMonikers)
        {
            m_oLuggageTag = oLuggageTag;
            m_sArrMonikers = sArrMonikers;
        }

        /// <summary>
        /// Gets the Filing Locations for a given message.
        /// </summary>
        /// <returns>True if Filing Locations were found; otherwise locations is null.</returns>
        public static bool TryGetFilingLocations(MAPIExMessage oMessage, HashSet<string> folderAddressList,
                                                 out InboxFilerLocations locations)
        {
            locations = null;
            // A null message is treated as an empty subject, so the luggage tag parse still runs
            // and simply fails.
            string sSubject = oMessage?.Subject ?? "";

            // Both lookups are evaluated, with no short-circuit, so a luggage tag and header or
            // address monikers can be kept together; either one alone is enough to return
            // locations.
            bool bSucceeded = LuggageTag.TryParse(sSubject, out LuggageTag luggageTag);
            bool bSucceeded2 = TryGetCandidateFilingLocations(folderAddressList, oMessage, out string[] sArrMonikers);
            // When only one source succeeded, the other value is passed through as is: an unparsed
            // tag or an empty moniker array.
            if (bSucceeded || bSucceeded2)
                locations = new InboxFilerLocations(luggageTag, sArrMonikers);

            return locations != null;
        }

        /// <summary>
        /// Attempt to parse the array of destination folder monikers by Folder Address
        /// </summary>
        /// <returns>True if folders could be parsed and there is at least one.</returns>
        protected static bool TryGetCandidateFilingLocations(HashSet<string> folderAddressList,
                                                             MAPIExMessage MXMessage,
                                                             out string[] sArrMonikers)
        {
            // Folder addresses win. The X-header is read only when no address gives a FolderID,
            // and in that case its result overwrites the out array.
            return TryGetMonikersFromFolderAddresses(folderAddressList, out sArrMonikers)
                   || TryGetMonikersFromXHeader(MXMessage, out sArrMonikers);
        }
        protected static bool TryGetMonikersFromFolderAddresses(HashSet<string> folderAddressList,
                                                                out string[] sArrMonikers)
        {
            List<string> candidateMonikers = new List<string>();
            // An empty or null address set gives an empty array and false, not null.
            if (folderAddressList != null && folderAddressList.Count > 0)
            {
                foreach (string address in folderAddressList)
                    if (FolderAddress.TryParse(address, out FolderAddress folderAdressElement)
                        && !string.IsNullOrEmpty(folderAdressElement.FolderID))
                        candidateMonikers.Add(folderAdressElement.FolderID);
            }
            sArrMonikers = candidateMonikers.ToArray();
            return sArrMonikers.Length > 0;
        }
        protected static bool TryGetMonikersFromXHeader(MAPIExMessage MXMessage,
                                                        out string[] sArrMonikers)
        {
            List<string> candidateMonikers = new List<string>();

            try
            {
                // GetLocationsFromXHeader returns null unless a firm ID header is present and
                // matches configuration, so unverified header locations are dropped here.
                if (MXMessage != null && GetLocationsFromXHeader(MXMessage) is string[] legacyMonikers)
                {
                    if (legacyMonikers?.Length > 0)
                    {
                        foreach (string moniker in legacyMonikers)
                            if (Moniker.TryParse(moniker, out Moniker parsedMoniker)
                                && Scheduler.Instance.IsConnectedDatabase(parsedMoniker.Database)
                                && !candidateMonikers.Contains(moniker))
                                candidateMonikers.Add(moniker);
                    }
                }
            }
            catch (Exception exc) { WProdCloudLog.PublishException(ExceptionType.Unknown, exc, exc.Message); }
            sArrMonikers = candidateMonikers.ToArray();
            return sArrMonikers.Length > 0;
        }
        /// <summary>
        /// X-Header extraction
        /// </summary>
        /// <param name="MXMessage">Source message to parse FilingLocations x-header from</param>
        protected static string[] GetLocationsFromXHeader(IMAPIExMessage MXMessage)
        {
            string[] targetedFolders = null;

            try
            {
                if (MXMessage != null)
                {
                    // Folder monikers without a FirmID header are ignored entirely;
                    // targetedFolders stays null.
                    if (GetFilingLocationsXheader(MXMessage) is string[] folders && folders.Length > 0)
                    {
                        Log.Debug("XHeader weldaVo.SendAndFile.FilingLocations found: " + string.Join(";", folders));

                        if (GetFirmIDXHeader(MXMessage) is string firmID && !string.IsNullOrEmpty(firmID))
                        {
                            Log.Debug("XHeader weldaVo.SendAndFile.FilingLocations.FirmId found: " + firmID);

                            targetedFolders = IsValidFirmID(firmID) ? folders : null;
                        }
                    }
                }
            }
            catch (Exception exc) { WProdCloudLog.PublishException(ExceptionType.Unknown, exc, exc.Message); }
            return targetedFolders;
        }
        /// <summary>
        /// Check coming Firm Id, to find out if the operation should be coming from another Firm.
        /// </summary>
        /// <param name="sFirmID">String based GUID for a Firm</param>
        /// <returns>True if the FirmID is part of configuration</returns>
        public static bool IsValidFirmID(string sFirmID)
        {
            // The comparison is exact and case-sensitive against the current or old configured
            // firm ID; blank input is always rejected.
            return !string.IsNullOrWhiteSpace(sFirmID) && (sFirmID == ConfigFileReader.FirmID
                                                           || sFirmID == ConfigFileReader.OldFirmID);
        }
        /// <summary>
        /// Get FilingLocations X-Header from the message, if specified.
        /// </summary>
        public static string[] GetFilingLocationsXheader(IMAPIExMessage MXMessage)
        {
            string sFilingLocations = MXMessage?.SafeGetCustomProp("weldaVo.SendAndFile.FilingLocations") as string;
            if (sFilingLocations == null || string.IsNullOrEmpty(sFilingLocations))
                return null;
            // Empty segments are removed, so "a;;b;" yields ["a","b"].
            return sFilingLocations.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
        }
        /// <summary>
        /// Get FilingLocations.FirmID X-Header from the message, if specified.
        /// </summary>
        public static string GetFirmIDXHeader(IMAPIExMessage MXMessage)
        {
            string sFirmID = MXMessage?.SafeGetCustomProp("weldaVo.SendAndFile.FilingLocations.FirmID") as string;
            if (sFirmID == null || string.IsNullOrEmpty(sFirmID))
                return null;
            return sFirmID;
        }
        /// <summary>
        /// Checks if the server corresponding to at least one of the destination folders
        /// is both connected and reachable
        /// </summary>
        public virtual bool IsServerConnectedAndReachable()
        {
            // Moniker servers are tried first; the luggage tag database is consulted only when
            // none of them is usable.
            return IsServerConnectedAndReachable(m_sArrMonikers)
                   || IsServerConnectedAndReachableByDatabase(m_oLuggageTag?.DatabaseName);
        }
        /// <summary>
        /// Checks if the server corresponding to at least one of the destination folders
        /// is both connected and reachable
        /// </summary>
        protected static bool IsServerConnectedAndReachable(string[] sArrMonikers)
        {
            if (sArrMonikers != null && sArrMonikers.Length > 0)
                foreach (string mk in sArrMonikers)
                    if (IsServerConnectedAndReachableByMoniker(mk))
                        return true;
            return false;
        }
        /// <summary>
        /// Checks if the server corresponding to a specified database however is reachable
        /// </summary>
        protected static bool IsServerConnectedAndReachable(IWWeldaVoServer server, string sDatabase)
        {
            bool bServerConnected = false;
            if (server != null && !string.IsNullOrEmpty(sDatabase))
            {
                // A connect attempt is made only when the server reports reachable. A server that
                // is still not connected afterwards raises a work agent error for that database as
                // a side effect.
                if (server.IsReachable && !server.Connected)
                    ConnectionMgr.SnapConnectToServer(server, true);                    
                if (!server.Connected)
                    Scheduler.Instance.PostErrorInWorkAgent(sDatabase);
                // Connected is read again because SnapConnectToServer may have changed it.
                bServerConnected = server.Connected && server.IsReachable;
            }
            return bServerConnected;
        }
        /// <summary>
        /// Checks if the server corresponding to a specified database however is reachable
        /// </summary>
        protected static bool IsServerConnectedAndReachableByDatabase(string sDatabase)
        {
            if (!string.IsNullOrEmpty(sDatabase)
                && ConnectionMgr.GetServerByDatabase(sDatabase, out _) is IWWeldaVoServer server)
                return IsServerConnectedAndReachable(server, sDatabase);
            return false;
        }
        /// <summary>
        /// Checks if the server corresponding to a specified moniker is reachable 
        /// </summary>
        protected static bool IsServerConnectedAndReachableByMoniker(string sMoniker)
        {
            // The server is looked up by the full moniker, while the connection check uses the
            // database parsed from it.
            if (!string.IsNullOrEmpty(sMoniker)
                && ConnectionMgr.GetServerByID(sMoniker) is IWWeldaVoServer server
                && Moniker.TryParse(sMoniker, out Moniker result))
                return IsServerConnectedAndReachable(server, result.Database);
            return false;
        }
        /// <summary>
        /// Gets the resolved IWFolder objects corresponding to the locations.
        /// Any folders that don't parse will just be omitted.
        /// </summary>
        /// <returns>List of IWFolder objects.</returns>
        public virtual List<IWFolder> GetFolderObjects()
        {
            List<IWFolder> oFolders = GetFoldersFromMonikers();
            // The luggage tag folder is appended last, and only when no moniker folder already
            // matches it.
            if (TryGetFolderFromLuggageTag(out IWFolder oLuggageTagFolder) && !oFolders.ContainsFolder(oLuggageTagFolder))
                oFolders.Add(oLuggageTagFolder);
            return oFolders;
        }
        /// <summary>
        /// Return the folder contained in the luggage tag if valid
        /// </summary>
        protected bool TryGetFolderFromLuggageTag(out IWFolder folder)
        {
            folder = null;
            if (m_oLuggageTag != null)
            {
                m_oLuggageTag.TryGetFolderObject(out folder);
                // This overwrites the status set by GetFoldersFromMonikers, so after
                // GetFolderObjects LastStatusCode reflects the luggage tag whenever one exists.
                LastStatusCode = m_oLuggageTag.LastErrorCode;
            }
            return folder != null;
        }
        /// <summary>
        /// Uses the monikers to retrieve the server folder and add to a list of returned folder
        /// </summary>
        /// <returns>List of filing folders from monikers only</returns>
        protected List<IWFolder> GetFoldersFromMonikers()
        {
            List<IWFolder> folders = new List<IWFolder>();
            // This logic will make sure the monikers translate to existing folders on the server
            LastStatusCode = 504;
            if (m_sArrMonikers != null && m_sArrMonikers.Length > 0)
                foreach (string sMoniker in m_sArrMonikers)
                {
                    if (TryGetFolderFromMoniker(sMoniker, out IWFolder folder, out int nStatusCode))
                        folders.Add(folder);
                    // Each moniker overwrites the status, so the last moniker's code wins even
                    // when an earlier one returned 200.
                    LastStatusCode = nStatusCode;
                }
            return folders;
        }
        /// <summary>
        /// Method to validate a destination target folder from the X-Header
        /// </summary>
        /// <param name="sMoniker">Input Moniker to validate</param>
        /// <param name="oFolder">Output IWFolder object if the moniker could be retrieved from the cloud</param>
        /// <param name="nHttpStatusCode">Status Code captured from the web operation</param>
        /// <returns>true if oFolder is full evaluated</returns>
        protected static bool TryGetFolderFromMoniker(string sMoniker, out IWFolder oFolder, out int nHttpStatusCode)
        {
            oFolder = null;
            // 504 is reported when the moniker does not parse or its server is missing,
            // disconnected or unreachable.
            nHttpStatusCode = 504;
            if (!string.IsNullOrEmpty(sMoniker) && Moniker.TryParse(sMoniker, out Moniker oMoniker)
                && ConnectionMgr.GetServerByID(sMoniker) is IWWeldaVoServer oServer
                && oServer.Connected && oServer.IsReachable)
            {
                IWRestFolderAgent folderApi = oServer.RestAgency.FolderAgent;
                oFolder = folderApi?.GetFolder(oMoniker.Database, sMoniker);
                // A missing folder agent gives -1; otherwise the agent's last return code explains
                // why the folder was not found.
                nHttpStatusCode = oFolder != null ? 200 : (folderApi?.LastReturnCode ?? -1);
            }
            return oFolder != null;
        }
    }
}
