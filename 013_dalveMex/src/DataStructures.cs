/*
 * Holds the location data that the filing code passes around. TagData works out a folder's
 * workspace, filing path and client/matter values, walking parent folders through a
 * RESTObjectCache when it has one. TagItems wraps either a live folder or values read from a
 * HashTableParser, and builds a TagData from it on demand. LocationInfo wraps one target folder
 * and exports it as a Hashtable; FilingLocations keeps a set of LocationInfo entries with no
 * duplicates, grouped by database, with one primary entry; GridColumn maps a property name to a
 * profile attribute ID. Monikers (folder IDs) identify locations throughout and are compared
 * case-insensitively, and several values are computed lazily on first read and then cached.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System.Text;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using iManEMMCommonObjects;

namespace dalveMex
{
    /// <summary>
    /// Describes one selected folder or workspace: its workspace, its folder chain up to the root,
    /// and client/matter values read from the folder's profile. Most values are set once in the
    /// constructor; the folder chain is built on the first read of FolderPath.
    /// </summary>
    public class TagData
    {
        /// <summary>
        /// Stays null until FolderPath is first read. It is also reset to null by Clear, which
        /// makes the next read rebuild the chain.
        /// </summary>
        private List<IWObject> _folderPath;
        /// <summary>
        /// Supplies parent folders and workspaces by ID. When it is null, the constructor cannot
        /// resolve a workspace for a plain folder, and FillFilingPath stops after the starting
        /// object.
        /// </summary>
        private readonly RESTObjectCache mRESTObjectCache;
        /// <summary>
        /// Profile of the work object, read once in the constructor; the Client, Matter and
        /// description properties all read from it.
        /// </summary>
        private IWProfile _workProfile;
        /// <summary>
        /// The folder or workspace this data was built from. Clear sets it to null, after which
        /// Moniker and Database return empty strings.
        /// </summary>
        private IWObject _workObject;
        #region Properties

        /// <summary>
        /// Get the last folder (top-most one) created while creating filing path that starts from root folder. 
        /// </summary>
        public IWFolder RootFolder { get; private set; }

        /// <summary>
        /// Get workspace object from rootfolder object
        /// </summary>
        public IWWorkspace RootWorkspace { get; private set; }

        /// <summary>
        /// Get work object, from which database and moniker number will be accessed
        /// </summary>
        public object WorkObject => _workObject;

        /// <summary>
        /// Returns an empty string rather than null both when there is no work object and when its
        /// ID is null, so callers can concatenate or compare it without a null check.
        /// </summary>
        public string Moniker => _workObject == null ? string.Empty : _workObject.ID ?? string.Empty;

        /// <summary>
        /// Returns an empty string when there is no work object or when its database is null.
        /// </summary>
        public string Database => _workObject?.Database ?? string.Empty;

        /// <summary>
        /// Get filingpath without going really into customer's DMS. In case of restobjeccache, faster filing path query 
        /// </summary>
        public string FilingPath { get; private set; } = string.Empty;

        /// <summary>
        /// Get Folder ID as a plain number
        /// </summary>
        public string FolderID { get; private set; } = string.Empty;

        /// <summary>
        /// Get Workspace name from Root object
        /// </summary>
        public string WorkspaceName { get; private set; } = string.Empty;

        /// <summary>
        /// Whether RootWorkspace, FilingPath and WorkspaceName get values depends on which branch
        /// runs. Only the cache branch can set FilingPath, and even there the path stays empty when
        /// the folder already carries a workspace ID.
        /// </summary>
        public TagData(IWFolder iwFolder, RESTObjectCache cache)
        {
            // The folder is stored first so that FillFilingPath can later walk up from it.
            _workObject = iwFolder;
            mRESTObjectCache = cache;

            //if the selected location is a workspace object, it is easy to assign root workspace
            //Else, use cache and construct workspace object and folder path
            if (iwFolder is WWorkspace)
            {
                // A workspace is its own root, so no cache lookup and no filing path are needed in
                // this case.
                RootWorkspace = iwFolder as IWWorkspace;
            }
            else if (mRESTObjectCache != null)
            {
                string filingPath = null;
                // A null REST client is passed, so the cache has to resolve the workspace without
                // one.
                RootWorkspace = GetWorkspaceFromFolder(cache, null, iwFolder, out filingPath);
                this.FilingPath = filingPath;
            }

            //Workspace name is the root folder name
            if (RootWorkspace != null)
            {
                // Stays empty when no workspace could be resolved, for example for a plain folder
                // given with no cache.
                WorkspaceName = RootWorkspace.Name;
            }

            //MetaInfo includes string based folder ID (6!xyz, *!*myname). Get numeric ID from such strings
            FolderID = EMMUtilities.ObjectIDFromMoniker(iwFolder.ID);

            // The profile is fetched once here. Client, Matter and the description properties all
            // read from this stored profile, so later changes to the folder's profile are not
            // seen.
            _workProfile = iwFolder?.GetProfile();

            //By default, make rootfolder as workspace object, so that Populate will assign WS root folder objects still while fetching filing path
            RootFolder = RootWorkspace;
        }

        /// <summary>
        /// Returns an empty string when there is no profile, when the attribute is missing, or when
        /// its value is null. Callers never receive null from it.
        /// </summary>
        private string GetProfileAttributeValue(WSProfileAttributeID id)
        {
            return _workProfile?.GetAttributeValueByID(id)?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Client is read from the profile attribute that ConfigFileReader.Custom1 names; Matter
        /// uses Custom2 in the same way.
        /// </summary>
        public string Client => GetProfileAttributeValue(ConfigFileReader.Custom1);

        public string Matter => GetProfileAttributeValue(ConfigFileReader.Custom2);

        /// <summary>
        /// The description variants read the attribute that GetCustomDescription returns for the
        /// same configured field.
        /// </summary>
        public string ClientDescription => GetProfileAttributeValue(ConfigFileReader.Custom1.GetCustomDescription());

        public string MatterDescription => GetProfileAttributeValue(ConfigFileReader.Custom2.GetCustomDescription());

        /// <summary>
        /// Get Complete folder paths which includes workspace name as root object and creates path upto current folder
        /// </summary>
        public List<IWObject> FolderPath
        {
            // The chain is cached only when FillFilingPath returns a list. After a null result,
            // for an unsupported object type or an exception, every later read tries again.
            get
            {
                if (_folderPath == null)
                {
                    _folderPath = FillFilingPath();
                }
                return _folderPath;
            }
        }

        /// <summary>
        /// Get workspace object from folder. Use cache if possible for creating workspace. Get folder path.
        /// </summary>
        private IWWorkspace GetWorkspaceFromFolder(RESTObjectCache cache, IiClientV2 client, IWFolder iwFolder, out string filingPath)
        {
            // Returns null with an empty path when the argument is not a WFolder.
            IWWorkspace workspace = null;
            filingPath = string.Empty;
            // When the folder knows its workspace ID, the workspace comes from the cache and
            // filingPath stays empty. Only the fallback branch produces a full path.
            if (iwFolder is WFolder folder && !string.IsNullOrEmpty(folder.Workspace_ID))
            {
                // The cache hands back an IWFolder. The cast yields null if that object is not a
                // workspace, or if nothing was found.
                cache.GetWorkspace(client, folder.Workspace_ID, out IWFolder tempWorkspace1);
                workspace = tempWorkspace1 as IWWorkspace;
            }
            else if (iwFolder is WFolder obj)
            {
                // The prefetch has to run before reading FullPath and Workspace, because those two
                // values are read right after it.
                obj.PrefetchPathAndWorkspace();
                filingPath = obj.FullPath;
                workspace = obj.Workspace;
            }
            return workspace;
        }

        #endregion

        /// <summary>
        /// Clears only the data tied to the work object. RootFolder, RootWorkspace, FolderID,
        /// WorkspaceName and the cache reference keep their values. After this, FolderPath returns
        /// null because FillFilingPath needs a work object.
        /// </summary>
        public void Clear()
        {
            _workObject = null;
            _folderPath = null;
            _workProfile = null;
            FilingPath = string.Empty;
        }

        /// <summary>
        /// weldaVo deviation - parent ID, when folder exists direct under the WS, is same as workspace ID. 
        /// However FileSite gives 0. Hence relying upon this matches as best
        /// </summary>
        private bool IsParentWorkspace(IWFolder folder)
        {
            // Ordinal and case-insensitive. Two null IDs count as equal, but the caller's loop
            // never passes a folder whose Parent_ID is null.
            return string.Equals(folder.Parent_ID, folder.Workspace_ID, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// From current folder, get folder path by invoking parent folder IDs via rest
        /// </summary>
        private List<IWObject> FillFilingPath()
        {
            // Any exception while walking up the hierarchy is logged and turned into a null
            // result, which the FolderPath getter does not cache.
            try
            {
                // Only folder and workspace types get a path. For every other type the method
                // returns null.
                if (_workObject != null && (_workObject.ObjectType == WSTypes.WST_FOLDER || _workObject.ObjectType == WSTypes.WST_WORKSPACE))
                {
                    WFolder iwFolder = _workObject as WFolder;
                    WWorkspace iwWorkspace = _workObject as WWorkspace;

                    // Each item is inserted at index 0, so the list ends up ordered from the root
                    // down to the current folder. For example, walking up from Sub to Parent to a
                    // workspace WS gives [WS, Parent, Sub].
                    List<IWObject> folderPaths = new List<IWObject>();

                    //Add current folder object
                    if (iwFolder != null)
                    {
                        // A WFolder is preferred. The workspace entry is used only when the object
                        // is not a WFolder.
                        folderPaths.Insert(0, iwFolder);
                    }
                    else if (iwWorkspace != null)
                    {
                        folderPaths.Insert(0, iwWorkspace);
                    }

                    //go recursively in parent folder hierarchy
                    IWFolder tempFolder = iwFolder;
                    // The walk starts only from a WFolder; a workspace object starts with a null
                    // tempFolder, so its list holds just itself. The walk stops when a parent ID
                    // is null or when a cache lookup leaves tempFolder null.
                    while (tempFolder != null && tempFolder.Parent_ID != null)
                    {
                        if (mRESTObjectCache != null)
                        {
                            if (IsParentWorkspace(tempFolder))
                            {
                                // A folder whose parent ID equals its workspace ID sits directly
                                // under the workspace, so the parent has to be fetched as a
                                // workspace, not as a folder.
                                mRESTObjectCache.GetWorkspace(null, tempFolder.Parent_ID, out tempFolder);
                            }
                            else
                            {
                                mRESTObjectCache.GetFolder(null, tempFolder.Parent_ID, out tempFolder);
                            }
                        }
                        else
                        {
                            // Without a cache no parent can be resolved, so the list holds only
                            // the starting object.
                            break;
                        }
                        // The fetched parent goes in front of the list before the loop checks
                        // whether it has a parent of its own.
                        folderPaths.Insert(0, tempFolder);
                    }
                    //By default, make rootfolder as workspace object
                    if (1 <= folderPaths.Count)
                        RootFolder = folderPaths[0] as IWFolder;

                    // RootFolder has just been replaced by the first, root-most entry. The cast
                    // gives null if that entry is not an IWFolder.
                    return folderPaths;
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged. The caller sees a null list.
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "FilingLocationsDialog.FillFilingPath");
            }
            return null;
        }
    }

    /// <summary>
    /// A location entry built either from a live DMS object or from stored values. With a live
    /// object, client and matter come from its profile; with stored values, from the Client and
    /// Matter strings. GetTagData turns it into a TagData once and keeps the result.
    /// </summary>
    public class TagItems : ILocation
    {
        #region Properties

        /// <summary>
        /// Holds the live object only when the entry was built from one. When built from parsed
        /// values it is null, and GetTagData then has to look the folder up by ObjID.
        /// </summary>
        public object ObjData { get; private set; }

        public virtual string ObjID { get; private set; }

        public string Database { get; private set; }

        public string WorkspaceName { get; private set; }

        public string FolderName { get; private set; }

        public virtual IWProfile Profile { get; private set; }

        public string Client { get; private set; }

        public string Matter { get; private set; }

        /// <summary>
        /// Not read or set anywhere in this class.
        /// </summary>
        public object NodeToHighlightOnExpand { get; set; }

        /// <summary>
        /// Caches the result of GetTagData. A value set here directly is returned by GetTagData as
        /// it is.
        /// </summary>
        public TagData TagDataObj { get; set; }

        public string FullFolderPath { get; set; }

        public LocationsSelectedFrom SELECTED_FROM { get; set; }
        #endregion

        public TagItems() { }

        /// <summary>
        /// Only folders get a Profile. Any other IWObject leaves Profile null, so GetClientValue
        /// and GetMatterValue fall back to the still-null Client and Matter.
        /// </summary>
        public TagItems(IWObject wObject)
        {
            ObjData = wObject;
            ObjID = wObject?.ID;
            if (wObject is IWFolder folder)
            {
                Profile = folder.GetProfile();
            }
        }

        /// <summary>
        /// Copies stored values, with no live object. Database, WorkspaceName, FolderName, Client,
        /// Matter and FullFolderPath are set only by this constructor.
        /// </summary>
        public TagItems(HashTableParser hp)
        {
            ObjData = null;
            ObjID = hp.Moniker;
            Database = hp.Database;
            WorkspaceName = hp.WorkspaceName;
            FolderName = hp.FolderName;
            Profile = hp.Profile;
            Client = hp.Client;
            Matter = hp.Matter;
            FullFolderPath = hp.FolderPath;
        }

        /// <summary>
        /// Produces TagData in up to three ways. It keeps an existing TagDataObj; otherwise it uses
        /// ObjData; when there is no ObjData and IsOffSite is false, it fetches the folder by ID
        /// through a REST client. When no folder can be found, the previous TagDataObj (possibly
        /// null) is returned.
        /// </summary>
        public TagData GetTagData(bool IsOffSite, RESTObjectCache cache)
        {
            Log.TraceEnter(LogSwitch.ComConnectorMethod);
            RESTObjectCache restObjectCache = cache;
            IWFolder folder = null;
            IWWorkspace workspace = null;

            try
            {
                // When TagDataObj is already set, folder and workspace stay null, the block below
                // builds nothing, and the cached TagData is returned.
                if (TagDataObj == null)
                {
                    if (ObjData != null)
                    {
                        // A WFolder is tried first. Only when ObjData is not one is it tried as a
                        // WWorkspace.
                        folder = ObjData as WFolder;
                        if (folder == null) workspace = ObjData as WWorkspace;
                    }
                    else
                    {
                        string sTagDataID = this.ObjID;
                        // Offline, no lookup by ID is made, so an entry without ObjData gets no
                        // TagData.
                        if (!IsOffSite)
                        {
                            IiClientV2 restClient = null;
                            try
                            {
                                // The REST client is picked from the object ID. Failures here are
                                // swallowed and logged at debug level, leaving folder null.
                                restClient = ConnectionMgr.GetRestClientByObjectID(sTagDataID);
                                if (restClient != null && restObjectCache != null)
                                {
                                    // Nothing is fetched when either the client or the cache is
                                    // missing.
                                    restObjectCache.GetFolder(restClient, sTagDataID, out folder);
                                }
                            }
                            catch
                            {
                                Log.Debug("OnlineDms.Folder failed", 0);
                            }
                        }
                    }
                }

                IWFolder iwFolder = null;

                if (folder != null)
                {
                    iwFolder = folder;
                }
                else if (workspace != null)
                {
                    // A workspace can stand in for a folder here, because IWWorkspace is assigned
                    // to an IWFolder variable.
                    iwFolder = workspace;
                }

                if (iwFolder != null)
                {
                    Log.Debug("Valid folder object", 0);
                    // Built with the caller's cache, so a null cache means TagData cannot resolve
                    // a workspace or a parent chain for a plain folder.
                    TagDataObj = new TagData(iwFolder, restObjectCache);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and whatever TagDataObj held before is still returned.
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "FilingLocationsDialog.getTagData");
            }

            Log.TraceExit(LogSwitch.ComConnectorMethod);
            return TagDataObj;
        }

        /// <summary>
        /// The live profile's value wins. The stored Client string is used only when the profile is
        /// missing or its value is null or empty.
        /// </summary>
        public virtual string GetClientValue()
        {
            string value = Profile?.GetAttributeValueByID(ConfigFileReader.Custom1)?.ToString();
            return string.IsNullOrEmpty(value) ? Client : value;
        }

        public virtual string GetMatterValue()
        {
            string value = Profile?.GetAttributeValueByID(ConfigFileReader.Custom2)?.ToString();
            return string.IsNullOrEmpty(value) ? Matter : value;
        }

        /// <summary>
        /// ClientDescription, MatterDescription and FolderPath always return null for this type.
        /// </summary>
        public string ClientDescription => null;

        public string MatterDescription => null;

        public string FolderPath => null;

        public string Moniker => ObjID;

        public IWFolder Folder => ObjData as IWFolder;
    }
    
    /// <summary>
    /// Holds a role field's values in an untyped ArrayList.
    /// </summary>
    class CRoleField
    {
        public ArrayList values = new ArrayList();
    }

    /// <summary>
    /// Wraps one target folder for filing. Two instances are equal when their monikers match
    /// case-insensitively. The workspace is found lazily on first access, and the short display
    /// path is computed once and cached.
    /// </summary>
    public class LocationInfo : IEquatable<LocationInfo>, ILocation
    {
        private IWWorkspace _Workspace;
        /// <summary>
        /// Set after the first Initialize call, so the prefetch runs at most once per instance,
        /// even when no workspace was found.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Set by one constructor, but Initialize replaces it with the folder's DisplayPath when
        /// the folder is a WFolder.
        /// </summary>
        private string _FolderPath;
        private string _ShortFolderPath;
        private readonly RESTObjectCache _RESTObjectCache;
        /// <summary>
        /// Copied from FilingLocations when that class creates the instance. Not read in this
        /// class.
        /// </summary>
        public bool m_bNewLocation = false;
        public LocationsSelectedFrom m_eLocationsSelectedFrom { get; set; } = LocationsSelectedFrom.emailFilingSuggestionMatch;
        public bool FileAsPrivate { get; set; }

        #region Properties

        /// <summary>
        /// Read only property
        /// </summary>
        public virtual IWFolder Folder { get; private set; }

        /// <summary>
        /// Optional context carried into ToHashTable and ToCompactLocation. It is null unless the
        /// tracker constructor is used.
        /// </summary>
        private ITrackerContext TrackerContext { get; set; }

        #endregion

        public LocationInfo(IWFolder _Folder, RESTObjectCache restCache)
        {
            Folder = _Folder;
            _RESTObjectCache = restCache;
            TrackerContext = null;
        }

        public LocationInfo(IWFolder _Folder, RESTObjectCache restCache, string sFolderPath)
        {
            Folder = _Folder;
            _RESTObjectCache = restCache;
            if (!string.IsNullOrEmpty(sFolderPath))
            {
                _FolderPath = sFolderPath;
            }
        }

        public LocationInfo(IWFolder _Folder, RESTObjectCache restCache, ITrackerContext trackerContext)
        {
            Folder = _Folder;
            _RESTObjectCache = restCache;
            TrackerContext = trackerContext;
        }

        public virtual string Moniker => Folder?.ID;

        public string FolderName => Folder?.Name;

        public string Database => Folder?.Database;

        /// <summary>
        /// Client and Matter read the configured fields Custom1 and Custom2, falling back from
        /// folder to workspace through GetAttributeValueByID.
        /// </summary>
        public virtual string Client => GetAttributeValueByID(ConfigFileReader.Custom1);

        public virtual string Matter => GetAttributeValueByID(ConfigFileReader.Custom2);

        /// <summary>
        /// Reads the attribute named after the field plus "Description". For Custom1 that is the
        /// member Custom1Description, if the enum has one.
        /// </summary>
        public virtual string ClientDescription => GetAttributeValueByID(GetCustomDescription(ConfigFileReader.Custom1));

        public virtual string MatterDescription => GetAttributeValueByID(GetCustomDescription(ConfigFileReader.Custom2));

        public string WorkspaceID => GetWorkSpaceID();

        public string WorkspaceName => GetWorkspaceName();

        /// <summary>
        /// A WFolder already knows its workspace name, so no prefetch is needed. For any other
        /// folder type Initialize resolves nothing, so the result is null.
        /// </summary>
        private string GetWorkspaceName()
        {
            if (Folder is WFolder folder)
                return folder.Workspace_Name;
            else return Workspace?.Name;
        }

        /// <summary>
        /// Same split as GetWorkspaceName: a WFolder gives its stored workspace ID; any other type
        /// gives null through Workspace.
        /// </summary>
        private string GetWorkSpaceID()
        {
            if (Folder is WFolder folder)
                return folder.Workspace_ID;
            else return Workspace?.ID;
        }

        private WSProfileAttributeID GetCustomDescription(WSProfileAttributeID field)
        {
            // Builds the member name from the field's name. If no such member exists, TryParse
            // sets field to the enum's default value, and that is what is returned.
            Enum.TryParse(field + "Description", out field);
            return field;
        }

        /// <summary>
        /// If target folder (folder) does not have attribute value by its id, then get it from closest workspace
        /// </summary>
        public string GetAttributeValueByID(WSProfileAttributeID attributeID)
        {
            // The folder's own value is used first. The workspace is consulted only for a null or
            // empty result; reading it may run Initialize and its prefetch. The method returns
            // null when neither has a value.
            string resultVal = Folder?.GetAttributeValueByID(attributeID)?.ToString();
            if (string.IsNullOrEmpty(resultVal))
            {
                resultVal = Workspace?.GetAttributeValueByID(attributeID)?.ToString();
            }
            return resultVal;
        }

        public IWWorkspace Workspace
        {
            get
            {
                // The first read runs Initialize. After that the stored result is returned, even
                // when it is null.
                if (!_initialized)
                {
                    Initialize();
                }
                return _Workspace;
            }
        }

        public string ShortFolderPath
        {
            get
            {
                // Caches a non-null path only. For a non-WFolder the result is null, so the path
                // is recomputed on each read.
                if (_ShortFolderPath == null)
                {
                    _ShortFolderPath = GetShortFolderPath(Folder);
                }
                return _ShortFolderPath;
            }
        }

        private string GetShortFolderPath(IWFolder obj)
        {
            if (obj is WFolder iwFolder)
            {
                // The middle folders are shortened to "...". For example, with workspace WS1,
                // folder Docs directly under it gives "WS1\Docs", and a deeper Docs gives
                // "WS1\...\Docs". The ID comparison ignores case.
                return String.Compare(iwFolder.Parent_ID, iwFolder.Workspace_ID, true) == 0 ?
                    iwFolder.Workspace_Name + "\\" + iwFolder.Name :
                    iwFolder.Workspace_Name + "\\..." + "\\" + iwFolder.Name;
            }
            return null;
        }

        public IWProfile Profile => Folder?.GetProfile();

        /// <summary>
        /// Only a WFolder is prefetched. Any other type leaves the workspace null but still marks
        /// the instance as initialized.
        /// </summary>
        private void Initialize()
        {
            if (Folder is WFolder vdf)
            {
                vdf.PrefetchPathAndWorkspace();
                _FolderPath = vdf.DisplayPath;
                _Workspace = vdf.Workspace;
            }
            _initialized = true;
        }

        #region IEquatable<LocationInfo> Members

        /// <summary>
        /// Monikers are compared case-insensitively, and two null monikers count as equal.
        /// FilingLocations relies on this when it finds the primary location and removes entries
        /// from its lists.
        /// </summary>
        public bool Equals(LocationInfo other)
        {
            if (other == null)
                return false;
            return String.Compare(this.Moniker, other.Moniker, true) == 0;
        }
        #endregion

        /// <summary>
        /// Returns null when there is no folder. Otherwise it packs the folder's identity,
        /// workspace, client/matter values with their descriptions, luggage tag, profile and
        /// tracker under fixed string keys.
        /// </summary>
        public Hashtable ToHashTable()
        {
            Hashtable branch = null;
            if (Folder != null)
            {
                // Reading Client, Matter and the descriptions may trigger the workspace prefetch,
                // through the workspace fallback in GetAttributeValueByID.
                branch = new Hashtable
                {
                    {"Moniker", Folder.ID ?? ""},
                    {"FolderName", FolderName},
                    {"FolderPath", Folder.DisplayPath},
                    {"WorkspaceName", GetWorkspaceName()},
                    {"Client", Client},
                    {"Matter", Matter},
                    {"Database", Database},
                    {"FolderID", ExtensionMethods.GetNumericID(Folder)},
                    {"LuggageTag", LuggageTag.Get(this, FileAsPrivate).NormalizedTag},
                    {"WorkspaceID", ExtensionMethods.GetWorkspaceID(Folder) ?? ""},
                    {"ClientDescription", ClientDescription},
                    {"MatterDescription", MatterDescription},
                    {"Profile", Folder.GetProfile() },
                    {"Tracker", TrackerContext }
                };
            }

            return branch;
        }

        public ICompactLocation ToCompactLocation()
        {
            // Needs a non-null Folder. It keeps only the folder ID and the tracker context.
            return new CompactLocation(Folder.ID, TrackerContext);
        }
    }

    /// <summary>
    /// A set of filing locations grouped by database, with no duplicates. Three collections must
    /// stay in step: lists keyed by upper-cased database name, a filter keyed by lower-cased
    /// moniker, and an insertion-ordered moniker list that gives Count and the order used when
    /// replacing the primary.
    /// </summary>
    public class FilingLocations
    {
        /// <summary>
        /// Copied into each LocationInfo that the folder-based Add creates. The four-argument Add
        /// overload changes it for that call and for every later one.
        /// </summary>
        public LocationsSelectedFrom m_eLocationsSelectedFrom { get; set; } = LocationsSelectedFrom.emailFilingSuggestionMatch;
        public bool m_bNewLocation = false;
        private RESTObjectCache _restObjectCache;

        #region Properties

        /// <summary>
        /// The first location added while the set was empty. Remove moves it to another entry, or
        /// to null.
        /// </summary>
        public virtual LocationInfo PrimaryLocation { get; private set; }
        private readonly Dictionary<string, List<LocationInfo>> m_oDatabaseAndLocations = new Dictionary<string, List<LocationInfo>>();
        /// <summary>
        /// Used only for its keys, the lower-cased monikers, for fast membership checks. The stored
        /// 0 values are never read.
        /// </summary>
        private readonly Dictionary<string, int> m_oLocationFilter = new Dictionary<string, int>();
        /// <summary>
        /// Lower-cased monikers in the order they were added. Count and the choice of a new primary
        /// in Remove both depend on this order.
        /// </summary>
        protected List<string> m_oAllMonikers = new List<string>();

        #endregion Properties

        public FilingLocations(RESTObjectCache restObjectCache)
        {
            _restObjectCache = restObjectCache;
        }

        public virtual void Add(WFolder folder)
        {
            bool isExist = false;
            Add(folder, null, ref isExist);
        }

        public virtual void Add(IWFolder folder)
        {
            bool isExist = false;
            Add(folder, null, ref isExist);
        }

        public virtual void Add(IWFolder folder, ITrackerContext trackerContext)
        {
            bool isExist = false;
            Add(folder, trackerContext, ref isExist);
        }

        /// <summary>
        /// Adds an existing LocationInfo unless its folder ID is already present, in which case
        /// bExisting becomes true. A null location or folder leaves bExisting untouched.
        /// Exceptions, for example from a null database, are logged and swallowed.
        /// </summary>
        public void Add(LocationInfo filingLocation, ref bool bExisting)
        {
            try
            {
                if (filingLocation != null && filingLocation.Folder != null)
                {
                    bExisting = false;
                    string moniker = filingLocation.Folder.ID;
                    LocationInfo flDetails = Find(moniker);
                    if (flDetails != null)
                    {
                        bExisting = true;
                        Log.Debug("Location already added");
                    }
                    else
                    {
                        flDetails = filingLocation;

                        // The first entry into an empty set becomes primary.
                        if (m_oLocationFilter.Count == 0)
                        {
                            PrimaryLocation = flDetails;
                        }
                        //Change the database to capital letters if they are small
                        string database = flDetails.Database.ToUpperInvariant();
                        if (!m_oDatabaseAndLocations.ContainsKey(database))
                        {
                            m_oDatabaseAndLocations.Add(database, new List<LocationInfo>());
                        }
                        m_oDatabaseAndLocations[database].Add(flDetails);
                        // Dictionary.Add throws on a duplicate key. The Find check above keeps the
                        // same moniker from reaching this line twice.
                        m_oLocationFilter.Add(flDetails.Moniker.ToLowerInvariant(), 0);

                        //Prepare all monikers containing list
                        m_oAllMonikers.Add(flDetails.Moniker.ToLowerInvariant());
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.ToString());
            }
        }

        /// <summary>
        /// Records the selection source and the new-location flag, which are copied into this and
        /// every later created LocationInfo.
        /// </summary>
        public LocationInfo Add(IWFolder folder, ref bool bExisting, LocationsSelectedFrom eSelectedFrom, bool bNewLocation)
        {
            m_eLocationsSelectedFrom = eSelectedFrom;
            m_bNewLocation = bNewLocation;
            return Add(folder, null, ref bExisting);
        }

        public LocationInfo Add(IWFolder folder, ref bool bExisting)
        {
            return Add(folder, null, ref bExisting);
        }

        /// <summary>
        /// Returns null for a null folder, an empty ID or an exception, leaving bExisting unchanged
        /// in the first two cases. When the moniker is already present, bExisting is true and a new
        /// LocationInfo is still returned, but it is not stored.
        /// </summary>
        public LocationInfo Add(IWFolder folder, ITrackerContext trackerContext, ref bool bExisting)
        {
            LocationInfo flDetails = null;
            try
            {
                if (folder == null)
                {
                    Log.Error("Invalid input - folder");
                }
                else
                {
                    string mDefaultMoniker = folder.ID;
                    if (string.IsNullOrEmpty(mDefaultMoniker))
                    {
                        Log.Error("Invalid FolderID - FilingLocation:Add");
                    }
                    else
                    {
                        bExisting = false;
                        // Done only to set bExisting. The instance found here is replaced on the
                        // next lines by a newly created one.
                        flDetails = Find(mDefaultMoniker);
                        if (flDetails != null)
                        {
                            bExisting = true;
                            Log.Debug("Location already added");
                        }
                        flDetails = new LocationInfo(folder, _restObjectCache, trackerContext);
                        flDetails.m_eLocationsSelectedFrom = m_eLocationsSelectedFrom;
                        flDetails.m_bNewLocation = m_bNewLocation;
                        // The first folder added to an empty set becomes primary. A set that
                        // already holds entries keeps its primary.
                        if (m_oLocationFilter.Count == 0)
                        {
                            PrimaryLocation = flDetails;
                        }
                        if (!bExisting)
                        {
                            //Change the database to capital letters if they are small
                            string database = flDetails.Database.ToUpperInvariant();
                            if (!m_oDatabaseAndLocations.ContainsKey(database))
                            {
                                m_oDatabaseAndLocations.Add(database, new List<LocationInfo>());
                            }
                            m_oDatabaseAndLocations[database].Add(flDetails);
                            m_oLocationFilter.Add(flDetails.Moniker.ToLowerInvariant(), 0);
                            //Prepare all mdefaultMoniker containing list
                            m_oAllMonikers.Add(flDetails.Moniker.ToLowerInvariant());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                flDetails = null;
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "");
            }
            return flDetails;
        }

        /// <summary>
        /// Merges another set entry by entry. Monikers that are already present are skipped, and
        /// the flag is overwritten on each pass, so it is never read afterwards.
        /// </summary>
        public virtual void Add(FilingLocations filingLocations)
        {
            try
            {
                if (filingLocations != null)
                {
                    bool bAlreadyExisting = false;
                    foreach (LocationInfo locInfo in filingLocations.LocationObjects)
                    {
                        Add(locInfo, ref bAlreadyExisting);
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.ToString());
            }
        }

        /// <summary>
        /// All three collections and the primary are reset together, so they stay in step.
        /// </summary>
        public void Clear()
        {
            m_oDatabaseAndLocations.Clear();
            m_oLocationFilter.Clear();
            m_oAllMonikers.Clear();
            PrimaryLocation = null;
        }

        /// <summary>
        /// Returns the live internal list, not a copy, so a caller that changes it puts it out of
        /// step with the other collections.
        /// </summary>
        public List<string> MonikersList => m_oAllMonikers;

        public virtual bool IsEmpty => (Count == 0);

        /// <summary>
        /// Does nothing when the moniker is not present. A null location or database throws, and
        /// the exception is caught and logged.
        /// </summary>
        public void Remove(LocationInfo locationToRemove)
        {
            try
            {
                string database = locationToRemove.Database.ToUpperInvariant();
                string moniker = locationToRemove.Moniker;
                if (Contains(moniker))
                {
                    if (locationToRemove.Equals(PrimaryLocation))
                    {
                        // Promotes the second moniker in insertion order. For example, with A, B
                        // and C added and A primary, removing A makes B primary; removing the last
                        // entry leaves no primary.
                        if (m_oAllMonikers.Count > 1)
                        {
                            PrimaryLocation = Find(m_oAllMonikers[1]);
                        }
                        else
                        {
                            PrimaryLocation = null;
                        }
                    }
                    // Removed from the ordered list and the filter using the lower-cased moniker,
                    // matching how both were filled.
                    m_oAllMonikers.Remove(moniker.ToLowerInvariant());
                    m_oLocationFilter.Remove(moniker.ToLowerInvariant());
                    List<LocationInfo> locations = m_oDatabaseAndLocations[database];
                    if (locations != null)
                    {
                        // List.Remove uses LocationInfo.Equals, so it drops the first entry whose
                        // moniker matches, ignoring case, even when that is a different instance.
                        locations.Remove(locationToRemove);
                        if (locations.Count == 0)
                        {
                            // Empty database groups are dropped, so the grouping never keeps a key
                            // with no locations.
                            m_oDatabaseAndLocations.Remove(database);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "");
            }
        }

        /// <summary>
        /// Wraps each folder in a DispatchWrapper, so the array can be marshaled to COM as
        /// IDispatch objects. The order follows the database groups, and the method returns null
        /// rather than an empty array when there are no locations.
        /// </summary>
        public DispatchWrapper[] GetDispatchList()
        {
            List<DispatchWrapper> destinations = new List<DispatchWrapper>();
            foreach (KeyValuePair<string, List<LocationInfo>> pair in m_oDatabaseAndLocations)
            {
                foreach (LocationInfo location in pair.Value)
                {
                    destinations.Add(new DispatchWrapper(location.Folder));
                }
            }
            DispatchWrapper[] retVal = null;
            if (destinations.Count > 0)
            {
                retVal = new DispatchWrapper[destinations.Count];
                destinations.CopyTo(retVal);
            }
            return retVal;
        }

        #region Properties

        public virtual int Count => m_oAllMonikers.Count;

        #endregion Properties

        /// <summary>
        /// The moniker is lower-cased to match the filter keys. A null moniker throws.
        /// </summary>
        public bool Contains(string sMoniker)
        {
            return m_oLocationFilter.ContainsKey(sMoniker.ToLowerInvariant());
        }

        /// <summary>
        /// Checks the filter first, then scans every group to return the stored instance. Returns
        /// null and logs when the moniker is unknown.
        /// </summary>
        public LocationInfo Find(string sMoniker)
        {
            LocationInfo flDetails = null;

            //Searching the dictionary is faster than going through all the items.
            if (m_oLocationFilter.TryGetValue(sMoniker.ToLowerInvariant(), out int i))
            {
                foreach (KeyValuePair<string, List<LocationInfo>> pair in m_oDatabaseAndLocations)
                {
                    foreach (LocationInfo location in pair.Value)
                    {
                        // Both sides are lower-cased, so the match ignores case in the same way as
                        // the filter key.
                        if (String.Compare(location.Moniker.ToLowerInvariant(), sMoniker.ToLowerInvariant()) == 0)
                        {
                            flDetails = location;
                            break;
                        }
                    }
                    if (flDetails != null) break;
                }
            }
            else
            {
                Log.Debug("FilingLocations::Find returns false for " + sMoniker);
            }
            return flDetails;
        }

        /// <summary>
        /// Produces "DATABASE:id" pairs joined by commas, using the upper-cased database key. For
        /// example, two folders in DB1 and one in DB2 give "DB1:id1,DB1:id2,DB2:id3".
        /// </summary>
        public string GetDelimitedString()
        {
            StringBuilder monikersList = new StringBuilder();
            foreach (KeyValuePair<string, List<LocationInfo>> pair in m_oDatabaseAndLocations)
            {
                string database = pair.Key;
                foreach (LocationInfo location in pair.Value)
                {
                    if (monikersList.Length > 0)
                    {
                        monikersList.Append(",");
                    }
                    monikersList.Append(string.Format("{0}:{1}", database, location.Folder.ID));
                }
            }
            return monikersList.ToString();
        }

        /// <summary>
        /// Returns a new list on each call, grouped by database, not in insertion order.
        /// </summary>
        public List<IWFolder> GetSelectedFolders()
        {
            List<IWFolder> retValue = new List<IWFolder>();
            foreach (KeyValuePair<string, List<LocationInfo>> pair in m_oDatabaseAndLocations)
            {
                foreach (LocationInfo location in pair.Value)
                {
                    retValue.Add(location.Folder);
                }
            }
            return retValue;
        }

        /// <summary>
        /// Builds a new flat list on each read, so callers may change it without affecting the set.
        /// </summary>
        public List<LocationInfo> LocationObjects
        {
            get
            {
                List<LocationInfo> retValue = new List<LocationInfo>();
                try
                {
                    foreach (KeyValuePair<string, List<LocationInfo>> pair in m_oDatabaseAndLocations)
                    {
                        foreach (LocationInfo location in pair.Value)
                        {
                            retValue.Add(location);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.Error, ex, "");
                }
                return retValue;
            }
        }
    }

    /// <summary>
    /// Describes one grid column. Setting Property also sets AttributeID, and Caption is derived
    /// from AttributeID.
    /// </summary>
    public class GridColumn
    {
        private string m_sProperty = string.Empty;

        public WSProfileAttributeID AttributeID { get; set; }

        public string Property
        {
            get => m_sProperty;
            set
            {
                // The name is stored even when it matches no attribute.
                m_sProperty = value;
                SetAttributeIDByPropertyName();
            }
        }

        public int Width { get; set; }

        public string Caption => EMMUtilities.GetCaption(this.AttributeID);

        private void SetAttributeIDByPropertyName()
        {
            // The match is case-sensitive. On failure AttributeID keeps its earlier value, so a
            // column can show a caption that does not match a new, unknown Property.
            if (Enum.TryParse(Property, out WSProfileAttributeID attributeID) == true)
            {
                AttributeID = attributeID;
            }
        }
    }
}
