/*
 * Describes one tab in the search tab bar: its search type, display name, icon and automation
 * strings for binding. The constructor maps the search type to an image resource key, which
 * ImageSource resolves through the view. Name may come from server captions rather than the stored
 * value.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.SearchPanel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace weldaVo.iwFilePicker.TabBar
{
    [ExcludeFromCodeCoverage]
    public class TabBarSearchItem : BindableSource
    {
        private string _name;
        private const string AUTOMATIONIDNONOUTLOOK = "NonOutlookSearchTabBar";
        private const string AUTOMATIONIDOUTLOOK = "OutlookSearchTabBar";
        public string Name
        {
            get
            {
                // Workspace tabs show the server caption, falling back to the stored name, with
                // every "My " removed. Example: "My Workspaces" becomes "Workspaces".
                if (ServerInstance != null && ServerInstance.Captions != null
                    && SearchType == SearchType.Workspaces)
                    return ServerInstance.Captions.GetLabelByID(IWEnumCaptionID.IW_CNM_MY_WORK, _name).Replace("My ", "");
                else
                    return _name;
            }

            set
            {
                // Stores the raw name; the getter may still return a caption instead.
                SetField(ref _name, value, nameof(Name));
            }
        }

        public string SegmentName
        {
            get
            {
                // Fixed names for analytics, unaffected by captions; unknown types give an empty
                // string.
                switch (SearchType)
                {
                    case SearchType.Documents: return "Documents";
                    case SearchType.Emails: return "Emails";
                    case SearchType.Docs_And_Emails: return "Docs & Emails";
                    case SearchType.Workspaces: return "Workspaces";
                    case SearchType.Folders: return "Folders";
                    case SearchType.Clients: return "Clients";
                    default: return string.Empty;
                }
            }
        }

        public SearchType SearchType { get; set; }

        public string ImageKey { get; set; }

        public IFilePickerSearchTabBarView view { get; set; }

        public object ImageSource
        {
            get
            {
                // Without a view there is nothing to look the key up in.
                if (view == null)
                    return null;
                return view.FindResource(ImageKey);
            }
        }

        public Visibility weldaVoCloseButtonVisible { get; set; }

        public IWWeldaVoServer ServerInstance { get; set; }

        public string AutomationId
        {
            get
            {
                // Example: in Outlook, a tab named "Emails" gets "OutlookSearchTabBar_Emails".
                return (InOutlook)
                    ? $"{AUTOMATIONIDOUTLOOK}_{Name}"
                    : $"{AUTOMATIONIDNONOUTLOOK}_{Name}";
            }
        }

        public string AutomationHelpText
        {
            get
            {
                return Name;
            }
            // Assigned values are discarded; the text always follows Name.
            set
            {
            }
        }

        public string AutomationName
        {
            get
            {
                return Name;
            }
            // Assigned values are discarded; the text always follows Name.
            set
            {
            }
        }

        public bool InOutlook { get; set; }
        public TabBarSearchItemsSource TabBarSearchItemsSource { get; set; }

        public TabBarSearchItem(string name, SearchType searchType, IFilePickerSearchTabBarView _view)
        {
            view = _view;
            Name = name;
            // A search type not listed leaves ImageKey null.
            switch (searchType)
            {
                case SearchType.Documents:
                    ImageKey = "imDocument";
                    break;
                case SearchType.Emails:
                    ImageKey = "imEmails";
                    break;
                case SearchType.Docs_And_Emails:
                    ImageKey = "imDocsEmails";
                    break;
                case SearchType.Workspaces:
                    ImageKey = "imWorkspace";
                    break;
                case SearchType.Folders:
                    ImageKey = "imFolder";
                    break;
                case SearchType.Clients:
                    ImageKey = "imClient";
                    break;
            }
            SearchType = searchType;
            // The close button starts hidden.
            weldaVoCloseButtonVisible = Visibility.Collapsed;
        }
    }
}
