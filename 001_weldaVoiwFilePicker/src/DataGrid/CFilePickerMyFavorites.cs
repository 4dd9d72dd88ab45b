/*
 * Builds the quick-link containers that a file picker grid shows: favorites, filed emails,
 * matters, recent documents, recent emails, folders and recent workspaces. Each constructor sets
 * which columns can be filtered and the default, excluded or non-removable filters. Each fetch
 * method then calls one REST agent (workspace, email, document or folder), keeps the agent's raw
 * JSON response, and wraps the returned objects as picker items in the shared _listItems list.
 * GetRawObjectFieldData works from the stored JSON, so it only has rows after a fetch has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataService;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwFilePicker.WObjectWrappers;
using weldaVo.Utilities;

namespace weldaVo.iwFilePicker.DataGrid
{
    /// <summary>
    /// Quick link that gathers the user's favorites from every database the server reports and
    /// keeps each database's raw response separately.
    /// </summary>
    public class CFilePickerMyFavorites : CFilePickerContainer, IFilePickerMyFavorites
    {
        private readonly IWRestAgency _agency;
        private readonly IWWeldaVoServer _serverInstance;
        /// <summary>
        /// Only the "type" column can be filtered in this container.
        /// </summary>
        private readonly HashSet<string> SupportedFilterableColumns = new HashSet<string>
        {
            "type",
        };
        /// <summary>
        /// Holds one raw JSON response per database queried by the last FetchMyFavorites call. It
        /// is emptied at the start of every fetch, so it never mixes results from two fetches.
        /// </summary>
        private readonly List<string> jsonList = new List<string>();

        public CFilePickerMyFavorites(IWRestAgency agency, IWWeldaVoServer serverInstance)
        {
            IsAQuickLink = true;
            _agency = agency;
            _serverInstance = serverInstance;
            FilterableColumns = this.SupportedFilterableColumns;
            DefaultFilters = FilterFunctions.GetMyFavoritesDefaultFilters();
            ExcludedFilters = FilterFunctions.GetMyFavoritesExcludedFilters();
        }

        /// <summary>
        /// Uses caption ID 6 when Captions exists and returns a label, and otherwise falls back to
        /// the localized resource string. The setter discards any value, so the name cannot be
        /// overridden.
        /// </summary>
        public override string Name
        {
            get => _serverInstance.Captions?.GetLabelByID((IWEnumCaptionID)6) ??
                   weldaVo.Common.Properties.LocalizableResources.IDS_FILTER_MYFAVORITES;
            set { }
        }

        /// <summary>
        /// Fixed image key; assignments are ignored.
        /// </summary>
        public override string ImageKey { get => "imMyFavorites"; set { } }

        /// <summary>
        /// Concatenates the rows parsed from every stored response in database order. For example,
        /// two databases returning 3 and 2 rows give 5 rows. Before any fetch, jsonList is empty
        /// and the result is an empty list.
        /// </summary>
        public override List<Dictionary<string, object>> GetRawObjectFieldData()
        {
            var fieldData = new List<Dictionary<string, object>>();
            foreach (var item in jsonList)
            {
                List<Dictionary<string, object>> objectFieldData = this.GetRawObjectFieldDataWithNoResult(item);
                fieldData.AddRange(objectFieldData);
            }

            return fieldData;
        }

        /// <summary>
        /// Rebuilds the item list only when there is no list yet, a refresh was requested or the
        /// filters changed. In every other case it reuses the cached list. Library and filter
        /// selection are applied to the cached list on each read, so changing them alone does not
        /// trigger a new server call.
        /// </summary>
        public override IFilePickerItem[] Children
        {
            get
            {
                if ((this._listItems == null) || this.RefreshRequired || this.FilterStateChanged)
                {
                    // The list must be replaced before GetChildren runs, because
                    // CreateMyFavoriteObject only appends to it; reusing the old list would
                    // duplicate every favorite.
                    this._listItems = new List<IFilePickerItem>();
                    this.GetChildren();
                }

                // Both flags are cleared after every read, so the next read serves the cache until
                // one of them is set again.
                this.FilterStateChanged = false;
                this.RefreshRequired = false;
                return FilterFunctions.FilterShortCutListItems(this._listItems, this.SelectedLibraries, this.SelectedFilters);
            }
        }

        /// <summary>
        /// Fetches favorites and converts them into picker items. Any exception is logged and
        /// swallowed, which leaves _listItems holding whatever was added before the failure,
        /// possibly nothing. A null fetch result adds nothing.
        /// </summary>
        public override void GetChildren()
        {
            try
            {
                var objectArry = FetchMyFavorites(this.SelectedFilters);

                if (objectArry != null)
                {
                    CreateMyFavoriteObject(objectArry);
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex);
            }
        }

        /// <summary>
        /// Queries favorites once per database and records each response. Example: a database list
        /// of ["A", null] queries "A" and then the user's preferred database, giving two result
        /// arrays and two jsonList entries. A null list queries only the preferred database.
        /// </summary>
        private IWObject[] FetchMyFavorites(Dictionary<string, string[]> selectedFilters)
        {
            var myFav = new List<IWObject[]>();
            jsonList.Clear();
            var dbarray = FilePickerDataServiceBase.ServerDabaseList(_serverInstance);
            if (dbarray != null)
            {
                foreach (var item in dbarray)
                {
                    // A null entry in the server's database list is replaced by the user's
                    // preferred database, not skipped.
                    string db = item ?? FilePickerDataServiceBase.UserPreferredDatabase(_serverInstance);
                    var shortcuts = _agency.WorkspaceAgent.GetMyFavorites(db, selectedFilters);
                    myFav.Add(shortcuts);
                    // The agent's ResponseAsJson is read right after each GetMyFavorites call and
                    // before the next request. This keeps each jsonList entry paired with its own
                    // database. In this branch the container's own ResponseAsJson is not assigned.
                    jsonList.Add(_agency.WorkspaceAgent.ResponseAsJson);
                }
            }
            else
            {
                var db = FilePickerDataServiceBase.UserPreferredDatabase(_serverInstance);
                var shortcuts = _agency.WorkspaceAgent.GetMyFavorites(db, selectedFilters);
                myFav.Add(shortcuts);
                // With no database list there is a single response; it goes to jsonList as well as
                // ResponseAsJson, because GetRawObjectFieldData reads only jsonList.
                ResponseAsJson = _agency.WorkspaceAgent.ResponseAsJson;
                jsonList.Add(ResponseAsJson);
            }

            return GetIwObjectArray(myFav);
        }

        /// <summary>
        /// Flattens the per-database arrays into one array in database order and skips null arrays.
        /// Example: [[a, b], null, [c]] becomes [a, b, c]. An empty input gives an empty array,
        /// never null.
        /// </summary>
        private IWObject[] GetIwObjectArray(List<IWObject[]> myFav)
        {
            var allItems = new List<IWObject>();
            if (myFav.Count == 0)
            {
                return allItems.ToArray();
            }
            foreach (var item in myFav)
            {
                if (item != null)
                {
                    for (int j = 0; j < item.Length; j++)
                    {
                        allItems.Add(item[j]);
                    }
                }
            }
            return allItems.ToArray();
        }

        /// <summary>
        /// Wraps each favorite by its runtime type and skips objects with a null ID. Check order
        /// matters. Shortcuts are tested first, and category folders are tested before plain
        /// folders so they become category items, not ordinary folders. Objects that match none of
        /// the four cases are dropped without notice.
        /// </summary>
        private void CreateMyFavoriteObject(IWObject[] objectArray)
        {
            for (int i = 0; i < objectArray.Length; i++)
            {
                if (objectArray[i].ID != null)
                {
                    if (objectArray[i] is IWWorkspaceShortcut)
                    {
                        this._listItems.Add(new CFilePickerWorkspace(_serverInstance, objectArray[i] as IWWorkspaceShortcut));
                    }
                    else if (objectArray[i] is IWFolder && ((IWFolder)objectArray[i]).WSType == WSTypes.kWSCATEGORY)
                    {
                        this._listItems.Add(new CFilePickerMyFavoritesCategory(_agency, _serverInstance, objectArray[i] as IWFolder));
                    }
                    else if (objectArray[i] is IWFolder)
                    {
                        this._listItems.Add(new CFilePickerFolder(_agency, _serverInstance, objectArray[i] as IWFolder));
                    }
                    else if (objectArray[i] is IWDocument)
                    {
                        this._listItems.Add(new CFilePickerDocument(_serverInstance, objectArray[i] as IWDocument));
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns null when CreateInstance returns null; otherwise the column set chosen for this
        /// container.
        /// </summary>
        public override IFilePickerGridColumn[] GetColumns()
        {
            return CFilePickerGridColumns.CreateInstance(_serverInstance)?.GetColumns(this);
        }
    }

    /// <summary>
    /// Quick link that searches emails whose operator is the logged-in user. Results are capped at
    /// SEARCH_EMAILS_LIMIT.
    /// </summary>
    public class CFilePickerMyFiledEMails : CFilePickerEMails, IFilePickerMyFiledEMails
    {
        /// <summary>
        /// Copied into Limit by the constructor and passed as the result cap on every search.
        /// </summary>
        private const int SEARCH_EMAILS_LIMIT = 500;
        private readonly HashSet<string> _supportedFilterableColumns = new HashSet<string>
        {
            "edit_date",
            "author",
            "operator",
            "owner",
            "comments",
            "custom1",
            "custom2",
            "custom3",
            "custom4",
            "custom5",
            "custom6",
            "custom7",
            "custom8",
            "custom9",
            "custom10",
            "custom11",
            "custom12",
            "custom13",
            "custom14",
            "custom15",
            "custom16",
            "custom17",
            "custom18",
            "custom19",
            "custom20",
            "custom21",
            "custom22",
            "custom23",
            "custom24",
            "custom25",
            "custom26",
            "custom27",
            "custom28",
            "custom29",
            "custom30",
            "name_comments",
            "version",
            "document_number",
            "document_version",
            "create_date",
            "alias",
            "sent_date",
            "received_date",
            "has_attachment",
            "sender",
            "recipient",
            "email_addresses",
            "exclude_shortcuts",
            "is_declared",
            "checked_out",
            "cc",
            "bcc",
        };

        /// <summary>
        /// Passes a null search item to the base class, so the scope filters below get SearchItem
        /// as the base stores it.
        /// </summary>
        public CFilePickerMyFiledEMails(IWWeldaVoServer serverInstance) : base(serverInstance, null)
        {
            Limit = SEARCH_EMAILS_LIMIT;
            IsAQuickLink = true;
            FilterableColumns = this._supportedFilterableColumns;
            ExcludedFilters = FilterFunctions.GetMyFiledEmailsExcludedFilters();
            DefaultFilters = FilterFunctions.GetMyFiledEmailsDefaultFilters();
            NonRemovableFilters = FilterFunctions.GetMyFiledEmailsNonRemovable();
        }

        public override string Name
        {
            get => weldaVo.Common.Properties.LocalizableResources.MY_FILED_EMAILS;
            set { }
        }

        /// <summary>
        /// Unlike Name, the image key has a working setter with this default.
        /// </summary>
        public override string ImageKey { get; set; } = "imMyFiledEmails";

        /// <summary>
        /// Builds the email query and adds the current user as operator. Selected filters are
        /// merged in and scope rules applied before the search is sent. UserQueryFilters is built
        /// from the base query plus operator without the merged selected filters, so it records
        /// only the container's own criteria.
        /// </summary>
        public override void GetEmailObject()
        {
            Dictionary<string, object> query = GetEmailQueryString();
            // The base query must not already contain "operator", because Dictionary.Add throws on
            // a duplicate key.
            query.Add("operator", ServerInstance.LoginUserID);
            Dictionary<string, object> emailQueryString = FilterFunctions.ApplyScopeFilters(FilterFunctions.MergeFilters(SelectedFilters, query), SearchItem, SelectedFilters);
            List<string> profileFields = this.GetEmailProfileFields();
            string database = FilterFunctions.GetDatabaseFromFilters(SelectedFilters, ServerInstance, SearchItem);
            UserQueryFilters = FilterFunctions.ApplyScopeFilters(query, SearchItem, SelectedFilters);

            // Overflow takes the agent's out flag as-is, and ResponseAsJson is read straight after
            // the search so it matches these results.
            var emails = ServerInstance.RestAgency.EmailAgent.SearchEmails(database, emailQueryString, Limit, profileFields, out var overflow);
            ResponseAsJson = ServerInstance.RestAgency.EmailAgent.ResponseAsJson;
            Overflow = overflow;
            // Emails with a null ID are skipped; each remaining email is appended to _listItems.
            foreach (var item in emails.Where(e => e.ID != null))
            {
                var email = new CFilePickerEMail(ServerInstance, item);
                this._listItems.Add(email);
            }
        }

        /// <summary>
        /// Passes null instead of a specific response, unlike the favorites container, which passes
        /// each stored response itself.
        /// </summary>
        public override List<Dictionary<string, object>> GetRawObjectFieldData()
        {
            return this.GetRawObjectFieldDataWithNoResult(null);
        }
    }

    /// <summary>
    /// Quick link listing matters for a user, taken from the preferred database only.
    /// </summary>
    public class CFilePickerMyMatters : CFilePickerContainer, IFilePickerMyMatters
    {
        /// <summary>
        /// Starts empty; GetChildren fills it with the login user ID when it is still null or empty
        /// at fetch time.
        /// </summary>
        public string UserId { get; set; } = "";
        private readonly IWRestAgency _agency;
        private readonly IWWeldaVoServer _serverInstance;
        private readonly HashSet<string> SupportedFilterableColumns = new HashSet<string>
        {
            "type"
        };
        
        public CFilePickerMyMatters(IWRestAgency agency, IWWeldaVoServer serverInstance)
        {
            _agency = agency;
            _serverInstance = serverInstance;
            IsAQuickLink = true;
            DefaultFilters = FilterFunctions.GetMyMattersDefaultFilters();
            ExcludedFilters = FilterFunctions.GetMyMattersExcludedFilters();
            FilterableColumns = this.SupportedFilterableColumns;
        }

        /// <summary>
        /// A null or empty sUserID falls back to the login user. If serverInstance is null, UserId
        /// becomes null, and GetChildren then dereferences _serverInstance when it tries the same
        /// fallback.
        /// </summary>
        public CFilePickerMyMatters(IWRestAgency agency, IWWeldaVoServer serverInstance, string sUserID)
        {
            _agency = agency;
            _serverInstance = serverInstance;
            UserId = string.IsNullOrEmpty(sUserID) ? serverInstance?.LoginUserID : sUserID;
            IsAQuickLink = true;
            DefaultFilters = FilterFunctions.GetMyMattersDefaultFilters();
            ExcludedFilters = FilterFunctions.GetMyMattersExcludedFilters();
            FilterableColumns = this.SupportedFilterableColumns;
        }

        /// <summary>
        /// Caption ID 5 with a localized fallback; the setter ignores assignments.
        /// </summary>
        public override string Name
        {
            get => _serverInstance.Captions?.GetLabelByID((IWEnumCaptionID)5) ??
                   weldaVo.Common.Properties.LocalizableResources.IDS_SUB_FILTER_MYMATTERS;
            set { }
        }
        public override string ImageKey { get => "imMyMatters"; set { } }

        public override List<Dictionary<string, object>> GetRawObjectFieldData()
        {
            return this.GetRawObjectFieldDataWithNoResult(null);
        }

        /// <summary>
        /// Requests matters for UserId from the preferred database. Any "libraries" filter is
        /// removed first. Workspaces are kept by ObjectType, and folders are kept only when they
        /// are WFolder instances whose Folder_Type is not "regular". Every other object, or one
        /// with a null ID, is dropped. A null result leaves _listItems unchanged, and exceptions
        /// only go to the console.
        /// </summary>
        public override void GetChildren()
        {
            try
            {
                IWObject[] librariesObject = null;
                IWRestWorkspaceAgent agent = _agency.WorkspaceAgent;
                if (string.IsNullOrEmpty(UserId))
                {
                    UserId = _serverInstance.LoginUserID;
                }

                IWRestQuery filters = FilterFunctions.GetFilterQuery(SelectedFilters);
                // The libraries selection is removed from the query before the call, so the
                // request is always scoped to the database passed alongside it.
                if (filters.ContainsKey("libraries"))
                {
                    filters.Remove("libraries");
                }
                librariesObject = agent.GetMyMatters(FilePickerDataServiceBase.UserPreferredDatabase(_serverInstance), UserId, filters);
                // ResponseAsJson is set even when the call returns null, so raw field data
                // reflects the latest response.
                ResponseAsJson = agent.ResponseAsJson;
                if (librariesObject != null)
                {
                    this._listItems = new List<IFilePickerItem>();
                    for (int objectArrayIndex = 0; objectArrayIndex < librariesObject.Length; objectArrayIndex++)
                    {
                        if (librariesObject[objectArrayIndex].ID != null)
                        {
                            if (librariesObject[objectArrayIndex].ObjectType == WSTypes.WST_WORKSPACE)
                            {
                                var workspace = new CFilePickerWorkspace(_serverInstance, librariesObject[objectArrayIndex]);
                                this._listItems.Add(workspace);
                            }
                            else if (librariesObject[objectArrayIndex] is weldaVo.iwObjects.WFolder wFolder && wFolder.Folder_Type != "regular")
                            {
                                var folder = new CFilePickerFolder(_agency, _serverInstance, librariesObject[objectArrayIndex]);
                                this._listItems.Add(folder);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        public override IFilePickerGridColumn[] GetColumns()
        {
            return CFilePickerGridColumns.CreateInstance(_serverInstance)?.GetColumns(this);
        }
    }

    /// <summary>
    /// Recent-documents quick link built on the document container with a null third constructor
    /// argument.
    /// </summary>
    public class CFilePickerRecentDocuments : CFilePickerDocuments, IFilePickerRecentDocuments
    {
        public override string ImageKey { get; set; } = "imRecentDocs";
        public CFilePickerRecentDocuments(IWRestAgency agency, IWWeldaVoServer serverInstance) : base(agency, serverInstance, null)
        {
            // Date and custom fields appear with _from, _to and _relative variants so that ranges
            // and relative dates can be filtered as well as exact values.
            this.FilterableColumns = new HashSet<string>()
            {
                "class",
                "subclass",
                "activity",
                "activity_date",
                "author",
                "checked_out",
                "create_date",
                "create_date_from",
                "create_date_to",
                "custom1",
                "custom10",
                "custom11",
                "custom12",
                "custom13",
                "custom14",
                "custom15",
                "custom16",
                "custom17",
                "custom18",
                "custom19",
                "custom2",
                "custom20",
                "custom21_from",
                "custom21_to",
                "custom21",
                "custom22",
                "custom23",
                "custom24",
                "custom21_relative",
                "custom22_from",
                "custom22_to",
                "custom22_relative",
                "custom23_from",
                "custom23_to",
                "custom23_relative",
                "custom24_from",
                "custom24_to",
                "custom24_relative",
                "custom25",
                "custom26",
                "custom27",
                "custom28",
                "custom29",
                "custom3",
                "custom30",
                "custom4",
                "custom5",
                "custom6",
                "custom7",
                "custom8",
                "custom9",
                "document_number",
                "document_version",
                "edit_date",
                "edit_date_from",
                "edit_date_to",
                "file_target",
                "in_use",
                "in_use_by",
                "last_user",
                "operator",
                "owner",
                "since_days",
                "type"
            };
            IsAQuickLink = true;
            DefaultFilters = FilterFunctions.GetRecentDocumentDefaultFilters();
            NonRemovableFilters = FilterFunctions.GetRecentDocumentNonRemovableFilters();
            // Special names map filter keys to the labels this view shows; they are set alongside
            // the default, non-removable and excluded filters.
            FilterSpecialNames = FilterFunctions.GetRecentDocumentsFilterSpecialNames();
            ExcludedFilters = FilterFunctions.GetRecentDocumentsExcludedFilters();
        }

        public override List<Dictionary<string, object>> GetRawObjectFieldData()
        {
            return this.GetRawObjectFieldDataWithNoResult(null);
        }

        /// <summary>
        /// Caption ID 9 with a localized fallback; the setter ignores assignments.
        /// </summary>
        public override string Name
        {
            get => _serverInstance.Captions?.GetLabelByID((IWEnumCaptionID)9) ??
                   weldaVo.Common.Properties.LocalizableResources.IDS_FILTER_RECENT_DOCS;
            set { }
        }

        /// <summary>
        /// Requests recent documents instead of running a database search. The database argument is
        /// not passed to the agent. Selected filters are merged with an empty dictionary, and the
        /// field list comes from FilterFunctions.DocumentProfileFields.
        /// </summary>
        protected override IWDocument[] GetDocuments(string database, Dictionary<string, string[]> selectedFilters, List<string> profileFields)
        {
            // Empties the caller's own list when one is given; a null list is tolerated by the
            // null-conditional call.
            profileFields?.Clear();
            var docs = this._agency.DocumentAgent.GetRecentDocuments(
                FilterFunctions.MergeFilters(
                    selectedFilters,
                    new Dictionary<string, object>()
                ),
                out var hasMore,
                FilterFunctions.DocumentProfileFields()
                
                );
            // Read straight after the request so the stored JSON belongs to these documents.
            ResponseAsJson = _agency.DocumentAgent.ResponseAsJson;
            return docs;
        }
    }

    /// <summary>
    /// Recent-emails quick link that adds the local time-zone offset to the base email query.
    /// </summary>
    public class FilePickerRecentEmails : CFilePickerEMails, IFilePickerRecentEMails
    {
        private readonly HashSet<string> _supportedFilterableColumns = new HashSet<string>
        {
            "edit_date_from",
            "edit_date_to",
            "anywhere",
            "user",
            "author",
            "operator",
            "owner",
            "comments",
            "custom1",
            "custom2",
            "custom3",
            "custom4",
            "custom5",
            "custom6",
            "custom7",
            "custom8",
            "custom9",
            "custom10",
            "custom11",
            "custom12",
            "custom13",
            "custom14",
            "custom15",
            "custom16",
            "custom17",
            "custom18",
            "custom19",
            "custom20",
            "custom21_from",
            "custom21_to",
            "custom21_relative",
            "custom22_from",
            "custom22_to",
            "custom22_relative",
            "custom23_from",
            "custom23_to",
            "custom23_relative",
            "custom24_from",
            "custom24_to",
            "custom24_relative",
            "custom25",
            "custom26",
            "custom27",
            "custom28",
            "custom29",
            "custom30",
            "name",
            "document_number",
            "document_version",
            "create_date_from",
            "create_date_to",
            "has_attachment",
            "subject",
            "sender",
            "recipient",
            "checked_out",
            "in_use_by",
            "in_use",
            "group_by_conversation",
            "cc",
            "bcc",
        };

        /// <summary>
        /// The search item is optional and is passed through to the base, which may receive null.
        /// </summary>
        public FilePickerRecentEmails(IWWeldaVoServer serverInstance, SearchItem searchItem = null) : base(serverInstance, searchItem)
        {
            IsAQuickLink = true;
            FilterableColumns = this._supportedFilterableColumns;
            DefaultFilters = FilterFunctions.GetRecentEmailsDefaultFilters();
            NonRemovableFilters = FilterFunctions.GetRecentEmailsNonRemovable();
        }

        public override List<Dictionary<string, object>> GetRawObjectFieldData()
        {
            return this.GetRawObjectFieldDataWithNoResult(null);
        }

        /// <summary>
        /// Adds timezone_offset as minutes with the sign flipped. For example, UTC+02:00 gives 120
        /// minutes, sent as "-120", and UTC-05:00 gives "300". The offset is taken for the current
        /// moment, so it follows daylight saving. The indexer overwrites any existing value instead
        /// of throwing.
        /// </summary>
        protected override Dictionary<string, object> GetEmailQueryString()
        {
            var query = base.GetEmailQueryString();
            query["timezone_offset"] = $"{(int)-TimeZoneInfo.Local.GetUtcOffset(System.DateTime.Now).TotalMinutes}";
            return query;
        }
    }

    /// <summary>
    /// Folder list whose behaviour is set entirely by the constructor parameters: recent folders by
    /// type, or a folder search scoped by the search item.
    /// </summary>
    public class CFilePickerFolders : CFilePickerContainer, IFilePickerFolders
    {
        private readonly IFolderConstructorParameters folderConstructorParameters;
        public CFilePickerFolders(IFolderConstructorParameters folderConstructorParameters)
        {
            this.folderConstructorParameters = folderConstructorParameters;
        }

        /// <summary>
        /// FolderType 0 and 1 pick document-folder and email-folder labels; any other value uses
        /// the general recent-folders label.
        /// </summary>
        public override string Name
        {
            get => folderConstructorParameters.FolderType switch
            {
                0 => weldaVo.Common.Properties.LocalizableResources.RECENT_DOCUMENT_FOLDERS,
                1 => weldaVo.Common.Properties.LocalizableResources.RECENT_EMAIL_FOLDERS,
                _ => weldaVo.Common.Properties.LocalizableResources.IDS_FILTER_RECENT_FOLDERS,
            };
            set { }
        }

        /// <summary>
        /// Same mapping as Name. Any type other than 1 shows the recent-folders icon.
        /// </summary>
        public override string ImageKey
        {
            get => folderConstructorParameters.FolderType switch
            {
                0 => "imRecentFolders",
                1 => "imRecentEmailFolders",
                _ => "imRecentFolders",
            };
            set {}
        }

        public override List<Dictionary<string, object>> GetRawObjectFieldData()
        {
            return this.GetRawObjectFieldDataWithNoResult(null);
        }

        /// <summary>
        /// Chooses between the recent-folders endpoint and a folder search, then wraps each result
        /// as a WFolderWrapper and builds the list items from those. Overflow is updated only on
        /// the search path. Exceptions, including a null SearchItem reached in GetFilters, are
        /// written to the console and leave _listItems unchanged.
        /// </summary>
        public override void GetChildren()
        {
            try
            {
                IWObject[] documentsObject = null;
                IWRestQuery searchFilterParameter = GetFilters();
                if (folderConstructorParameters.Recent)
                {
                    var agent = folderConstructorParameters.WeldaVoServer.RestAgency.WorkspaceAgent;
                    // FolderType is passed straight to the agent together with the filters built
                    // by GetFilters.
                    documentsObject = agent.GetRecentFolders(folderConstructorParameters.FolderType, searchFilterParameter);
                    ResponseAsJson = agent.ResponseAsJson;
                }
                else
                {
                    bool overflow = false;
                    string database = FilterFunctions.GetDatabaseFromFilters(SelectedFilters, folderConstructorParameters.WeldaVoServer, folderConstructorParameters.SearchItem);
                    var agent = folderConstructorParameters.WeldaVoServer.RestAgency.FolderAgent;
                    // && binds tighter than ||. A Folders search type always uses SearchFolders.
                    // Otherwise SearchFolders is used only when several libraries are selected and
                    // the search did not start from a workspace tab.
                    if (folderConstructorParameters.SearchItem.SearchType == SearchType.Folders ||
                        FilterFunctions.MultipleLibrariesSelected(SelectedFilters) &&
                        folderConstructorParameters.SearchItem.SearchItemsSource != TabBar.TabBarSearchItemsSource.WorkSpace)
                    {
                        var folders = agent.SearchFolders(database, searchFilterParameter, out overflow);
                        ResponseAsJson = agent.ResponseAsJson;
                        documentsObject = folders.Cast<IWObject>().ToArray();
                    }
                    else
                    {
                        // With a ParentId, folders are listed under that workspace using only
                        // Limit, so the built filter query is not sent on this path. Without a
                        // ParentId, the search falls back to SearchFolders.
                        var folders = !string.IsNullOrEmpty(folderConstructorParameters.ParentId) ?
                            agent.SearchWorkspaceFolders(database, folderConstructorParameters.ParentId,
                            Limit, ref overflow) : agent.SearchFolders(database, searchFilterParameter, out overflow);
                        documentsObject = folders;
                        ResponseAsJson = agent.ResponseAsJson;
                    }

                    Overflow = overflow;
                }
                // Results are cast with "as IWFolder", so any non-folder object reaches the
                // wrapper as null. A null result array passes null on to GetFolderListItems.
                this._listItems = FilePickerContainerCommon.
                    GetFolderListItems(documentsObject?.Select(item => new WFolderWrapper(item as IWFolder, folderConstructorParameters.WeldaVoServer)).
                    Cast<IWObject>().ToArray(), folderConstructorParameters.WeldaVoServer);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Builds the folder query. Outside the advanced search panel, the search item's parameters
        /// are combined with the selected filters, and those parameters are also recorded as
        /// UserQueryFilters. From the advanced panel, the selected and advanced filters are merged
        /// onto an empty base. In both cases the query ends with exactly one "limit" entry equal to
        /// this.Limit.
        /// </summary>
        IWRestQuery GetFilters()
        {
            IWRestQuery totalSearchFilter = null;
            if (folderConstructorParameters.SearchItem.SearchItemsSource != TabBar.TabBarSearchItemsSource.AdvancedSearchPanel)
            {
                var filterComponent = FilePickerPresenterCommon.BuildFolderQueryParameters(folderConstructorParameters.SearchItem);
                totalSearchFilter = FilterFunctions.AddSelectedFiltersToQuery(SelectedFilters, filterComponent);
                UserQueryFilters = FilterFunctions.AddWRestQueryToUserQueryFilters(filterComponent);
            }
            else
            {
                totalSearchFilter = FilterFunctions.AddSelectedFiltersToQuery(FilterFunctions.MergeFilters(SelectedFilters, AdvancedSearchFilters), totalSearchFilter);
                UserQueryFilters = AdvancedSearchFilters;
            }

            // Removing first ensures the query's own limit, if any, is replaced by the container's
            // Limit instead of added beside it.
            if (totalSearchFilter.ContainsKey("limit"))
            {
                totalSearchFilter.Remove("limit");
            }

            totalSearchFilter.Add("limit", this.Limit);

            return totalSearchFilter;
        }

        public override IFilePickerGridColumn[] GetColumns()
        {
            return CFilePickerGridColumns.CreateInstance(folderConstructorParameters.WeldaVoServer)?.GetColumns(this);
        }
    }

    /// <summary>
    /// Property bag consumed by CFilePickerFolders. That class reads WeldaVoServer, FolderType,
    /// Recent, ParentId and SearchItem; SearchItem must be set on the search path because
    /// GetFilters dereferences it on every call.
    /// </summary>
    public class FolderConstructorParameters: IFolderConstructorParameters
    {
        public IWWeldaVoServer WeldaVoServer { get; set; }
        public int FolderType { get; set; }
        public bool Recent { get; set; }
        public string ParentId { get; set; }
        public SearchItem SearchItem { get; set; }
        public IWRestQuery SelectedFilterRestQuery { get; set; }
        public Dictionary<string, string[]> SelectedFilters { get; set; }
    }

    /// <summary>
    /// Quick link listing recently used workspaces for a user.
    /// </summary>
    public class CFilePickerRecentWorkSpaces : CFilePickerContainer, IFilePickerRecentWorkSpaces
    {
        private readonly IWWeldaVoServer _serverInstance;
        /// <summary>
        /// Filterable fields, including range and relative variants of custom21 to custom24 plus
        /// owner and userId.
        /// </summary>
        private readonly HashSet<string> SupportedFilterableColumns = new HashSet<string>
        {
            "activity",
            "activity_date",
            "custom1",
            "custom10",
            "custom11",
            "custom12",
            "custom13",
            "custom14",
            "custom15",
            "custom16",
            "custom21_from",
            "custom21_to",
            "custom21",
            "custom22",
            "custom23",
            "custom24",
            "custom21_relative",
            "custom22_from",
            "custom22_to",
            "custom22_relative",
            "custom23_from",
            "custom23_to",
            "custom23_relative",
            "custom24_from",
            "custom24_to",
            "custom24_relative",
            "custom25",
            "custom26",
            "custom27",
            "custom28",
            "custom29",
            "custom3",
            "custom30",
            "custom4",
            "custom5",
            "custom6",
            "custom7",
            "custom8",
            "custom9",
            "owner",
            "userId",
            "custom2"
        };

        public override string ImageKey { get; set; } = "imMatters";

        /// <summary>
        /// Stays empty when the one-argument constructor is used, and GetChildren passes it to the
        /// agent unchanged.
        /// </summary>
        public string UserId { get; set; } = "";

        public CFilePickerRecentWorkSpaces(IWWeldaVoServer  serverInstance)
        {
            _serverInstance = serverInstance;
            IsAQuickLink = true;
            FilterableColumns = this.SupportedFilterableColumns;
            DefaultFilters = FilterFunctions.GetRecentWorkSpaceDefaultFilters();
            NonRemovableFilters = FilterFunctions.GetRecentWorkspaceNonRemovableFilters();
        }

        /// <summary>
        /// A null or empty sUserID falls back to the login user; a null serverInstance leaves
        /// UserId null.
        /// </summary>
        public CFilePickerRecentWorkSpaces(IWWeldaVoServer serverInstance, string sUserID)
        {
            _serverInstance = serverInstance;
            UserId = string.IsNullOrEmpty(sUserID) ? serverInstance?.LoginUserID: sUserID;
            IsAQuickLink = true;
            FilterableColumns = this.SupportedFilterableColumns;
            DefaultFilters = FilterFunctions.GetRecentWorkSpaceDefaultFilters();
            NonRemovableFilters = FilterFunctions.GetRecentWorkspaceNonRemovableFilters();
        }
        /// <summary>
        /// Caption ID 10 with a localized fallback; the setter ignores assignments.
        /// </summary>
        public override string Name
        {
            get => _serverInstance.Captions?.GetLabelByID((IWEnumCaptionID)10) ??
                   weldaVo.Common.Properties.LocalizableResources.IDS_FILTER_RECENT_MATTERS;
            set { }
        }

        /// <summary>
        /// Passes UserId and the raw selected filters to GetRecentWorkspaces. Every returned object
        /// with a non-null ID is wrapped as a workspace whatever its type. A null result leaves
        /// _listItems unchanged, and exceptions only go to the console.
        /// </summary>
        public override void GetChildren()
        {
            try
            {
                IWObject[] librariesObject = null;
                IWRestWorkspaceAgent agent = _serverInstance.RestAgency.WorkspaceAgent;
                var librariesData = agent.GetRecentWorkspaces(UserId, SelectedFilters);
                librariesObject = librariesData;
                ResponseAsJson = agent.ResponseAsJson;
                if (librariesObject != null)
                {
                    this._listItems = new List<IFilePickerItem>();
                    for (int objectArrayIndex = 0; objectArrayIndex < librariesObject.Length; objectArrayIndex++)
                    {
                        if (librariesObject[objectArrayIndex].ID != null)
                        {
                            CFilePickerWorkspace fpWorkspace = new CFilePickerWorkspace(_serverInstance, librariesObject[objectArrayIndex]);
                            this._listItems.Add(fpWorkspace);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Returns null when CreateInstance returns null; otherwise the columns chosen for this
        /// container.
        /// </summary>
        public override IFilePickerGridColumn[] GetColumns()
        {
            return CFilePickerGridColumns.CreateInstance(_serverInstance)?.GetColumns(this);
        }
    }
}
