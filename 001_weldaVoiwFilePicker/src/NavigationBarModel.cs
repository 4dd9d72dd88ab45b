/*
 * Builds and holds the navigation bar entries for a file picker, choosing which entries appear
 * from the dialog mode fixed at construction and from whether the host is an Outlook process.
 * SetupNavigationMenuItems clears both lists and hands off to a per-mode builder: online modes
 * fill the main list, and offline modes fill only the offline list. Each label is taken from the
 * server captions when one is available, and otherwise from localized resources. When the server
 * connection changes, the captions are replaced and every entry in both lists is relabelled in
 * place through UpdateMenuText.
 */
using System.Collections.Generic;
using System.Linq;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.DataService;

namespace weldaVo.iwFilePicker
{
    /// <summary>
    /// Navigation bar model
    /// </summary>
    public class NavigationBarModel : IFilePickerNavigationBarModel
    {
        /// <summary>
        /// Entries for the Browse, Open and Save modes; it stays empty in the offline modes.
        /// </summary>
        private List<IFilePickerNavigationBarItem> NavigationBarItemList = new List<IFilePickerNavigationBarItem>();
        /// <summary>
        /// Entries filled only in OpenOffline and SaveOffline; it stays empty in the online modes.
        /// </summary>
        private List<IFilePickerNavigationBarItem> NavigationBarOfflineItemList = new List<IFilePickerNavigationBarItem>();
        /// <summary>
        /// May be null. Every caption lookup goes through ?. with a ?? fallback, so a null caption
        /// set or a null label gives the resource text instead.
        /// </summary>
        IWCaptionInfos _captions;
        private readonly DialogMode _dialogMode;
        /// <summary>
        /// Menu ids. The same constants identify entries in SetupNavigationMenuItems and in the
        /// UpdateMenuText switch, so a renamed id must still match in both places.
        /// </summary>
        private const string _recentEmailFoldersMenu = "RecentEmailFoldersMenu";
        private const string _recentFoldersMenu = "RecentFoldersMenu";
        private const string _matterWorklistMenu = "MatterWorklistMenu";
        private const string _myMattersMenu = "MyMattersMenu";
        private const string _recentClientsMenu = "RecentClientsMenu";
        private const string _myFavoritesFolderMenu = "MyFavoritesFolderMenu";
        private const string _recentDocumentsMenu = "RecentDocumentsMenu";
        private const string _checkedoutDocumentsMenu = "CheckedoutDocumentsMenu";
        private const string _recentFiledEmailsMenu = "RecentFiledEmailsMenu";
        private const string _myFiledEmailsMenu = "MyFiledEmailsMenu";
        public static IFilePickerNavigationBarModel CreateInstance(DialogMode dialogMode, IWWeldaVoServer server)
        {
            return new NavigationBarModel(dialogMode, server);
        }
        /// <summary>
        /// These strings are read once when the instance is created, and UpdateMenuText reuses the
        /// stored values.
        /// </summary>
        private readonly string _recentEmailFoldersText = LocalizableResources.RECENT_EMAIL_FOLDERS;
        private readonly string _recentDocumentFoldersText = LocalizableResources.RECENT_DOCUMENT_FOLDERS;
        private readonly string _recentlyFiledEmailsText = LocalizableResources.RECENTLY_FILED_EMAILS;
        private readonly string _myFiledEmailsText = LocalizableResources.MY_FILED_EMAILS;


        public NavigationBarModel(DialogMode dialogMode, IWWeldaVoServer server)
        {
            // The server must be non-null here, because its Captions property is read immediately.
            _captions = server.Captions;
            _dialogMode = dialogMode;
        }

        /// <summary>
        /// Setup Navigation Menu Items
        /// </summary>
        /// <param name="isOutlookProcess">Is Outlook Process</param>
        public void SetupNavigationMenuItems(bool isOutlookProcess = false)
        {
            if (NavigationBarItemList == null)
            {
                NavigationBarItemList = new List<IFilePickerNavigationBarItem>();
            }
            if (NavigationBarOfflineItemList == null)
            {
                NavigationBarOfflineItemList = new List<IFilePickerNavigationBarItem>();
            }
            // Clearing first makes a repeated call rebuild the lists from scratch instead of
            // appending duplicate entries.
            NavigationBarItemList.Clear();
            NavigationBarOfflineItemList.Clear();

            // A mode that is not listed here leaves both lists empty.
            switch (_dialogMode)
            {
                case DialogMode.Browse:
                    SetUpBrowseModeNavigationLinks(isOutlookProcess);
                    break;
                case DialogMode.Open:
                case DialogMode.OpenOffline:
                    SetUpOpenOpenOffLnModeNavigationLinks(isOutlookProcess);
                    break;
                case DialogMode.Save:
                case DialogMode.SaveOffline:
                    SetUpSaveSaveOffLnModeNavigationLinks(isOutlookProcess);
                    break;
            }

            // A new configuration object is read on every call. If the custom tab is enabled, the
            // clients entry is kept; otherwise it is removed. For example, Browse mode outside
            // Outlook builds RecentFolders, Worklist, MyMatters, RecentClients and MyFavorites,
            // which is five entries, and with the custom tab disabled four remain.
            DataService.FilePickerConfiguration configurationData = new DataService.FilePickerConfiguration();
            if (configurationData.IsCustomTabEnabled)
            {
                return;
            }
            // Only the main list is searched, and only the first matching entry is removed. The
            // offline lists built here never contain the clients entry.
            IFilePickerNavigationBarItem existingTab = NavigationBarItemList.FirstOrDefault(x => x.Id == _recentClientsMenu);
            if (existingTab != null)
            {
                NavigationBarItemList.Remove(existingTab);
            }
        }

        /// <summary>
        /// Appends four entries in a fixed order: worklist, matters, clients, favorite folders.
        /// Every online mode calls this after adding its own leading entries.
        /// </summary>
        private void AddCommonNavigationLinks()
        {
            NavigationBarItemList.Add(new FilePickerNavigationBarItem(_matterWorklistMenu, _captions?.GetLabelByID(IWEnumCaptionID.lblWorkList) ?? weldaVo.Common.Properties.LocalizableResources.IDS_FILTER_RECENT_MATTERS));
            NavigationBarItemList.Add(new FilePickerNavigationBarItem(_myMattersMenu, _captions?.GetLabelByID(IWEnumCaptionID.lblMatters) ?? weldaVo.Common.Properties.LocalizableResources.IDS_FILTER_MYFAVORITES));
            NavigationBarItemList.Add(new FilePickerNavigationBarItem(_recentClientsMenu, _captions?.GetLabelByID(IWEnumCaptionID.lblClients) ?? weldaVo.Common.Properties.LocalizableResources.IDS_FILTER_RECENT_CLIENTS));
            NavigationBarItemList.Add(new FilePickerNavigationBarItem(_myFavoritesFolderMenu, _captions?.GetLabelByID(IWEnumCaptionID.lblFolders) ?? weldaVo.Common.Properties.LocalizableResources.IDS_FILTER_MYFAVORITES));
        }

        /// <summary>
        /// Inside Outlook, the email folders entry comes before the document folders entry.
        /// Otherwise only document folders are added before the common entries.
        /// </summary>
        private void SetUpBrowseModeNavigationLinks(bool isOutlookProcess)
        {
            if (isOutlookProcess)
            {
                NavigationBarItemList.Add(new FilePickerNavigationBarItem(_recentEmailFoldersMenu, _recentEmailFoldersText));
                NavigationBarItemList.Add(new FilePickerNavigationBarItem(_recentFoldersMenu, _recentDocumentFoldersText));
            }
            else
            {
                NavigationBarItemList.Add(new FilePickerNavigationBarItem(_recentFoldersMenu, _recentDocumentFoldersText));
            }
            AddCommonNavigationLinks();
        }

        /// <summary>
        /// OpenOffline puts three entries in the offline list and returns, so the main list stays
        /// empty. Online Open inside Outlook yields ten main entries in this order:
        /// RecentDocuments, Checkouts, RecentFolders, RecentEmailFolders, the four common entries,
        /// RecentFiledEmails and MyFiledEmails. Outside Outlook it yields seven.
        /// </summary>
        private void SetUpOpenOpenOffLnModeNavigationLinks(bool isOutlookProcess)
        {
            if (_dialogMode == DialogMode.OpenOffline)
            {
                NavigationBarOfflineItemList.Add(new FilePickerNavigationBarItem(_recentDocumentsMenu, _captions?.GetLabelByID(IWEnumCaptionID.lblDocuments) ?? weldaVo.Common.Properties.LocalizableResources.IDS_FILTER_RECENT_DOCS));
                NavigationBarOfflineItemList.Add(new FilePickerNavigationBarItem(_checkedoutDocumentsMenu, _captions?.GetLabelByID(IWEnumCaptionID.lblCheckouts) ?? weldaVo.Common.Properties.LocalizableResources.IDS_SUB_FILTER_MYCHECKEDOUT));
                NavigationBarOfflineItemList.Add(new FilePickerNavigationBarItem(_matterWorklistMenu, _captions?.GetLabelByID(IWEnumCaptionID.lblWorkList) ?? weldaVo.Common.Properties.LocalizableResources.IDS_FILTER_RECENT_MATTERS));
                return;
            }

            NavigationBarItemList.Add(new FilePickerNavigationBarItem(_recentDocumentsMenu, _captions?.GetLabelByID(IWEnumCaptionID.lblDocuments) ?? weldaVo.Common.Properties.LocalizableResources.IDS_FILTER_RECENT_DOCS));
            NavigationBarItemList.Add(new FilePickerNavigationBarItem(_checkedoutDocumentsMenu, _captions?.GetLabelByID(IWEnumCaptionID.lblCheckouts) ?? weldaVo.Common.Properties.LocalizableResources.IDS_SUB_FILTER_MYCHECKEDOUT));
            NavigationBarItemList.Add(new FilePickerNavigationBarItem(_recentFoldersMenu, _recentDocumentFoldersText));
            if (isOutlookProcess)
            {
                NavigationBarItemList.Add(new FilePickerNavigationBarItem(_recentEmailFoldersMenu, _recentEmailFoldersText));
            }
            AddCommonNavigationLinks();
            if (isOutlookProcess)
            {
                NavigationBarItemList.Add(new FilePickerNavigationBarItem(_recentFiledEmailsMenu, _captions?.GetLabelByID(IWEnumCaptionID.lblRecentEmails) ?? _recentlyFiledEmailsText));
                NavigationBarItemList.Add(new FilePickerNavigationBarItem(_myFiledEmailsMenu, _myFiledEmailsText));
            }
        }

        /// <summary>
        /// SaveOffline adds only the worklist entry to the offline list. Online Save adds
        /// RecentFolders, then RecentEmailFolders when in Outlook, and then the four common
        /// entries.
        /// </summary>
        private void SetUpSaveSaveOffLnModeNavigationLinks(bool isOutlookProcess)
        {
            if (_dialogMode == DialogMode.SaveOffline)
            {
                NavigationBarOfflineItemList.Add(new FilePickerNavigationBarItem(_matterWorklistMenu, _captions?.GetLabelByID(IWEnumCaptionID.lblWorkList) ?? weldaVo.Common.Properties.LocalizableResources.IDS_FILTER_RECENT_MATTERS));
                return;
            }

            NavigationBarItemList.Add(new FilePickerNavigationBarItem(_recentFoldersMenu, _recentDocumentFoldersText));
            if (isOutlookProcess)
            {
                NavigationBarItemList.Add(new FilePickerNavigationBarItem(_recentEmailFoldersMenu, _recentEmailFoldersText));
            }
            AddCommonNavigationLinks();
        }

        /// <summary>
        /// Navigation bar items array 
        /// </summary>
        public IFilePickerNavigationBarItem[] NavigationBarItemArray
        {
            // Each read returns a new array, but the entries in it are the same objects held by
            // the list, so later text updates show through them.
            get { return NavigationBarItemList.ToArray(); }
        }

        /// <summary>
        /// Navigation bar items for fetching offline documents
        /// </summary>
        public IFilePickerNavigationBarItem[] NavigationBarOfflineItemArray
        {
            // Also a new array on each read, and empty in the online modes.
            get { return NavigationBarOfflineItemList.ToArray(); }
        }

        /// <summary>
        /// Get menu text based on uid
        /// </summary>
        /// <param name="uid">unique id of menu</param>
        public string GetMenuText(string uid)
        {
            // Only the main list is searched, and the first entry with a matching id wins. An id
            // that is absent, including an offline-only entry, returns an empty string.
            foreach (IFilePickerNavigationBarItem item in NavigationBarItemList)
            {
                if (item.Id == uid)
                {
                    return item.Text;
                }
            }
            return "";
        }

        /// <summary>
        /// Updates the text on each menu
        /// </summary>
        /// <param name="_captions">Captions</param>
        /// <param name="NavigationBarItemList">List of navigation items, changes will be refleced in here</param>
        public void UpdateMenuText(IWCaptionInfos _captions, List<IFilePickerNavigationBarItem> NavigationBarItemList)
        {
            // The parameters hide the fields of the same names, so only the list passed in is
            // changed. Entries are relabelled in place, and ids not covered by the switch keep
            // their text.
            foreach (IFilePickerNavigationBarItem item in NavigationBarItemList)
            {
                switch (item.Id)
                {
                    case _recentDocumentsMenu:
                        item.Text = _captions?.GetLabelByID(IWEnumCaptionID.lblDocuments) ?? weldaVo.Common.Properties.LocalizableResources.IDS_FILTER_RECENT_DOCS;
                        break;
                    case _checkedoutDocumentsMenu:
                        item.Text = _captions?.GetLabelByID(IWEnumCaptionID.lblCheckouts) ?? weldaVo.Common.Properties.LocalizableResources.IDS_SUB_FILTER_MYCHECKEDOUT;
                        break;
                    case _recentFiledEmailsMenu:
                        item.Text = _captions?.GetLabelByID(IWEnumCaptionID.lblRecentEmails) ?? _recentlyFiledEmailsText;
                        break;
                    case _myFiledEmailsMenu:
                        // This entry and both folder entries have no caption lookup and always
                        // take the stored localized string.
                        item.Text = _myFiledEmailsText;
                        break;
                    case _recentClientsMenu:
                        item.Text = _captions?.GetLabelByID(IWEnumCaptionID.lblClients) ?? weldaVo.Common.Properties.LocalizableResources.IDS_FILTER_RECENT_CLIENTS;
                        break;
                    case _myFavoritesFolderMenu:
                        item.Text = _captions?.GetLabelByID(IWEnumCaptionID.lblFolders) ?? weldaVo.Common.Properties.LocalizableResources.IDS_FILTER_MYFAVORITES;
                        break;
                    case _recentFoldersMenu:
                        item.Text = _recentDocumentFoldersText;
                        break;
                    case _recentEmailFoldersMenu:
                        item.Text = _recentEmailFoldersText;
                        break;
                    case _matterWorklistMenu:
                        item.Text = _captions?.GetLabelByID(IWEnumCaptionID.lblWorkList) ?? weldaVo.Common.Properties.LocalizableResources.IDS_FILTER_RECENT_MATTERS;
                        break;
                    case _myMattersMenu:
                        item.Text = _captions?.GetLabelByID(IWEnumCaptionID.lblMatters) ?? weldaVo.Common.Properties.LocalizableResources.IDS_FILTER_MYFAVORITES;
                        break;
                }
            }
        }

        /// <summary>
        /// Server Connection Changed
        /// </summary>
        /// <param name="serverInstance">Server instance</param>
        public void ServerConnectionChanged(IWWeldaVoServer serverInstance)
        {
            // The captions are replaced before the refresh, so both calls label entries from the
            // new server. If the new Captions value is null, every caption-based label falls back
            // to its resource text.
            weldaVo.IWInterfaces.IWWeldaVoServer sr = serverInstance;
            _captions = sr.Captions;
            UpdateMenuText(_captions, NavigationBarItemList);
            UpdateMenuText(_captions, NavigationBarOfflineItemList);
        }
    }
}
