/*
 * Code-behind for a file-picker toolbar control that shows back, next and up buttons, a breadcrumb
 * row for the current location, a database filter menu and a search area that replaces the
 * breadcrumb row while it is active. Most handlers turn clicks and key presses into public events
 * such as SearchClick, SelectedBreadCrumb and BackButtonClick, and search input is packed into an
 * IFilePickerToolBarSearchDataModel built from the text box, the selected search type and an
 * optional '@' user lookup. Search is shown in three nested popups, SearchPopup, SearchTypePopUp
 * and SearchTextPopUp, and SearchDisplay and its helpers keep their open states consistent with
 * each other. An application-wide input hook, plus listeners attached to every ancestor when the
 * toolbar loads, close SearchPopup after outside clicks, moves, resizes or deactivation. Dispose
 * removes the input hook.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.FilterMenu;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwFilePicker.ToolBar.Models;
using weldaVo.iwFilePicker.ToolBar.ViewModels;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace weldaVo.iwFilePicker
{
    [ExcludeFromCodeCoverage]
    public partial class FilePickerToolBar : UserControl, IFilePickerToolBarView, IDisposable
    {
        #region Private member variables

        /// <summary>
        /// Looked up by name inside the breadcrumb ListBox template when the toolbar loads, and
        /// null before that. The scroll handler does nothing while it is null.
        /// </summary>
        private lordeTo.Buttons.weldaVoButton _breadCrumbEllipseweldaVoButton;
        /// <summary>
        /// One collection reused for every user lookup. SearchUser clears and refills it, so the
        /// suggestion list box always receives this same instance as its ItemsSource.
        /// </summary>
        private readonly ObservableCollection<IFilePickerToolBarUserModel> _userSearchResult;
        /// <summary>
        /// Set when a mouse press on a search-type item has already filtered the history. The
        /// SelectionChanged that follows then skips its own filtering once and clears the flag.
        /// </summary>
        private bool searchTypeListBoxItemClicked = false;
        /// <summary>
        /// Set when arrow keys move breadcrumb focus, so the next overflow scroll event does not
        /// pull the view back to the last crumb. The scroll handler resets it.
        /// </summary>
        private bool breadCrumbSelectedFromKeyboardNav = false;
        /// <summary>
        /// Holds the '@' user-lookup state of the search text. Empty means plain text search, and a
        /// value containing '@' means user suggestions are active. SearchPopup_Closed resets it.
        /// </summary>
        private string _userSearch = "";
        private bool _disposedValue;
        /// <summary>
        /// Set only on the keyboard path of SetUpSrchDisplSearchType. While it is true, the history
        /// display setup does not move focus into the text box. The keyboard branch clears it again
        /// before returning.
        /// </summary>
        private bool isFromKeyboardNavigation = false;
        /// <summary>
        /// Placeholder text that the collapsed search box shows whenever DummySearchBoxText is set
        /// to null or empty.
        /// </summary>
        private readonly string DEFAULTSEARCHTEXT = weldaVo.Common.Properties.LocalizableResources.SEARCH_BAR_SEARCH;
        /// <summary>
        /// The rest and hover backgrounds of the advanced search button. The mouse-move handler
        /// swaps between them, and the click handler restores the rest brush.
        /// </summary>
        private readonly SolidColorBrush AdvancedSearchButtonBackgroundRest = new SolidColorBrush(Color.FromArgb(255, 249, 249, 249));
        private readonly SolidColorBrush AdvancedSearchButtonBackgroundHover = new SolidColorBrush(Colors.White);

        /// <summary>
        /// Modes for SearchDisplay. Search opens the outer popup. SearchTextBoxSearchHistoryUsers
        /// shows history or user suggestions under the text box. SearchType toggles the type list.
        /// AdvancedSearch puts the breadcrumb row back and raises AdvanceSearchClick.
        /// </summary>
        private enum SearchDisplayType
        {
            Search, SearchTextBoxSearchHistoryUsers, SearchType, AdvancedSearch
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Subscribes to breadcrumb item changes so the styling of the first and last crumbs is
        /// recomputed. Also subscribes to the application-wide InputManager so presses outside the
        /// toolbar close the search popup. InputManager.Current outlives the control, so that
        /// subscription keeps the control reachable until Dispose removes it.
        /// </summary>
        public FilePickerToolBar()
        {
            InitializeComponent();
            ((INotifyCollectionChanged)BreadCrumbListBox.Items).CollectionChanged += new NotifyCollectionChangedEventHandler(FilePickerToolBarBreadCurListBox_CollectionChanged);
            _userSearchResult = new ObservableCollection<IFilePickerToolBarUserModel>();
            InputManager.Current.PostProcessInput += Current_PostProcessInput;
        }

        #endregion

        #region Public member variables

        /// <summary>
        /// The dependency properties that follow are registered to bind two-way by default, so
        /// view-model bindings can both feed and read back these labels and data sources. Their CLR
        /// wrappers only get or set the registered value, except SearchText.
        /// </summary>
        public static readonly DependencyProperty BackToolTipTextProperty =
            DependencyProperty.Register("BackToolTipText", typeof(string), typeof(FilePickerToolBar), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public string BackToolTipText 
        {
            get => (string)GetValue(BackToolTipTextProperty);
            set => SetValue(BackToolTipTextProperty, value);
        }

        public static readonly DependencyProperty ForwardToolTipTextProperty =
            DependencyProperty.Register("ForwardToolTipText", typeof(string), typeof(FilePickerToolBar), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public string ForwardToolTipText
        {
            get => (string)GetValue(ForwardToolTipTextProperty);
            set => SetValue(ForwardToolTipTextProperty, value);
        }

        public static readonly DependencyProperty UpToolTipTextProperty =
            DependencyProperty.Register("UpToolTipText", typeof(string), typeof(FilePickerToolBar), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public string UpToolTipText
        { 
            get => (string)GetValue(UpToolTipTextProperty);
            set => SetValue(UpToolTipTextProperty, value);
        }

        public static readonly DependencyProperty AdvancedSearchToolTipTextProperty =
            DependencyProperty.Register("AdvancedSearchToolTipText", typeof(string), typeof(FilePickerToolBar), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public string AdvancedSearchToolTipText
        {
            get => (string)GetValue(AdvancedSearchToolTipTextProperty);
            set => SetValue(AdvancedSearchToolTipTextProperty, value);
        }

        public static readonly DependencyProperty SearchByTypeHistoryLabelTextProperty =
            DependencyProperty.Register("SearchByTypeHistoryLabelText", typeof(string), typeof(FilePickerToolBar), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public string SearchByTypeHistoryLabelText
        {
            get => (string)GetValue(SearchByTypeHistoryLabelTextProperty);
            set => SetValue(SearchByTypeHistoryLabelTextProperty, value);
        }

        public static readonly DependencyProperty SearchByTypeHistoryAdvancedSearchLabelTextProperty =
            DependencyProperty.Register("SearchByTypeHistoryAdvancedSearchLabelText", typeof(string), typeof(FilePickerToolBar), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public string SearchByTypeHistoryAdvancedSearchLabelText
        {
            get => (string)GetValue(SearchByTypeHistoryAdvancedSearchLabelTextProperty);
            set => SetValue(SearchByTypeHistoryAdvancedSearchLabelTextProperty, value);
        }

        /// <summary>
        /// Items for the search-type list. Code elsewhere in the class casts the selected item to
        /// IFilePickerToolBarSearchByTypeModel.
        /// </summary>
        public static readonly DependencyProperty SearchByTypeDataProperty =
            DependencyProperty.Register("SearchByTypeData", typeof(IEnumerable), typeof(FilePickerToolBar), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public IEnumerable SearchByTypeData
        {
            get => (IEnumerable)GetValue(SearchByTypeDataProperty);
            set => SetValue(SearchByTypeDataProperty, value);
        }

        /// <summary>
        /// The chosen search type. Search paths return early when it is null, and several places
        /// cast it straight to IFilePickerToolBarSearchByTypeModel, so bound items must implement
        /// that interface.
        /// </summary>
        public static readonly DependencyProperty SelectedSeachByTypeItemProperty =
            DependencyProperty.Register("SelectedSeachByTypeItem", typeof(object), typeof(FilePickerToolBar), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public object SelectedSeachByTypeItem
        {
            get => GetValue(SelectedSeachByTypeItemProperty);
            set => SetValue(SelectedSeachByTypeItemProperty, value);
        }

        /// <summary>
        /// Past searches. FilterSearchHistory narrows the list box view of them to one search type,
        /// and SearchHistoryFilter casts each item to IFilePickerToolBarSearchHistoryModel.
        /// </summary>
        public static readonly DependencyProperty SearchHistoryDataProperty =
            DependencyProperty.Register("SearchHistoryData", typeof(IEnumerable), typeof(FilePickerToolBar), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public IEnumerable SearchHistoryData
        {
            get => (IEnumerable)GetValue(SearchHistoryDataProperty);
            set => SetValue(SearchHistoryDataProperty, value);
        }

        public static readonly DependencyProperty NoSearchHistoryRecordMessageProperty =
            DependencyProperty.Register("NoSearchHistoryRecordMessage", typeof(string), typeof(FilePickerToolBar), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public string NoSearchHistoryRecordMessage
        {
            get => (string)GetValue(NoSearchHistoryRecordMessageProperty);
            set => SetValue(NoSearchHistoryRecordMessageProperty, value);
        }

        public static readonly DependencyProperty SearchByTextClearRecentSearchesLabelProperty =
            DependencyProperty.Register("SearchByTextClearRecentSearchesLabel", typeof(string), typeof(FilePickerToolBar), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public string SearchByTextClearRecentSearchesLabel
        {
            get => (string)GetValue(SearchByTextClearRecentSearchesLabelProperty);
            set => SetValue(SearchByTextClearRecentSearchesLabelProperty, value);
        }

        public static readonly DependencyProperty RecentSearchesLabelTextProperty =
            DependencyProperty.Register("RecentSearchesLabelText", typeof(string), typeof(FilePickerToolBar), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public string RecentSearchesLabelText
        {
            get => (string)GetValue(RecentSearchesLabelTextProperty);
            set => SetValue(RecentSearchesLabelTextProperty, value);
        }

        /// <summary>
        /// Crumbs for the location row. The CollectionChanged handler casts each item to
        /// IFilePickerToolBarBreadCrumbModel when it restyles the ends of the row.
        /// </summary>
        public static readonly DependencyProperty BreadCrumbDataProperty =
            DependencyProperty.Register("BreadCrumbData", typeof(IEnumerable), typeof(FilePickerToolBar), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public IEnumerable BreadCrumbData
        {
            get => (IEnumerable)GetValue(BreadCrumbDataProperty);
            set => SetValue(BreadCrumbDataProperty, value);
        }

        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.Register("SearchText", typeof(string), typeof(FilePickerToolBar), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public string SearchText
        {
            get => (string)GetValue(SearchTextProperty);
            // Writing through this wrapper also raises UpdateMostRecentSearchText with the new
            // value. A WPF binding that updates the dependency property calls SetValue directly
            // and does not raise the event.
            set
            {
                SetValue(SearchTextProperty, value);
                UpdateMostRecentSearchText?.Invoke(this, value);
            }
        }

        public static readonly DependencyProperty BreadCrumbTreeViewDataProperty =
            DependencyProperty.Register("BreadCrumbTreeViewData", typeof(IEnumerable), typeof(FilePickerToolBar), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public IEnumerable BreadCrumbTreeViewData
        {
            get => (IEnumerable)GetValue(BreadCrumbTreeViewDataProperty);
            set => SetValue(BreadCrumbTreeViewDataProperty, value);
        }

        /// <summary>
        /// Resolved from the visual tree on every read, so it is null while the control is not
        /// hosted in a window.
        /// </summary>
        public object ParentWindow
        {
            get => Window.GetWindow(this);
        }

        /// <summary>
        /// Read only by SearchUser. When it is null, user lookups produce an empty list.
        /// </summary>
        public IWWeldaVoServer ServerInstance
        {
            get;
            set;
        }

        public static readonly DependencyProperty SearchByTextUserLabelTextProperty =
            DependencyProperty.Register("SearchByTextUserLabelText", typeof(string), typeof(FilePickerToolBar), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string SearchByTextUserLabelText
        {
            get => (string)GetValue(SearchByTextUserLabelTextProperty);
            set => SetValue(SearchByTextUserLabelTextProperty, value);
        }

        /// <summary>
        /// Drives the collapsed search box that stands in place of the real text box. Reads return
        /// empty and writes are ignored until the template part exists. An empty value shows the
        /// default placeholder and hides the operation buttons. Any other value is shown in black
        /// and appended to the button's automation name.
        /// </summary>
        public string DummySearchBoxText
        {
            get
            {
                if (DummySearchTextBlock == null)
                {
                    return string.Empty;
                }

                return DummySearchTextBlock.Text;
            }
            set
            {
                if (DummySearchTextBlock == null)
                {
                    return;
                }

                if (string.IsNullOrEmpty(value))
                {
                    DummySearchImageButton.SetValue(AutomationProperties.NameProperty, weldaVo.Common.Properties.LocalizableResources.NFP_SEARCH_TEXT);
                    DummySearchTextBlock.Text = DEFAULTSEARCHTEXT;
                    DummySearchTextBlock.Foreground = new SolidColorBrush(Color.FromArgb(153, 0, 0, 0));
                    DummySearchOperationButtons.Visibility = Visibility.Collapsed;
                }
                else
                {
                    DummySearchImageButton.SetValue(AutomationProperties.NameProperty, weldaVo.Common.Properties.LocalizableResources.NFP_SEARCH_TEXT + " " + value);
                    DummySearchTextBlock.Text = value;
                    DummySearchTextBlock.Foreground = new SolidColorBrush(Colors.Black);
                    DummySearchOperationButtons.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Passes the watermark through to the real search text box. Reads return empty and writes
        /// are dropped while that box does not exist yet.
        /// </summary>
        public string SearchTextBoxWaterMarkText
        {
            get
            {
                if (SearchTextweldaVoTextBox == null)
                {
                    return "";
                }
                return SearchTextweldaVoTextBox.weldaVoWaterMarkText;
            }
            set
            {
                if (SearchTextweldaVoTextBox != null)
                {
                    SearchTextweldaVoTextBox.weldaVoWaterMarkText = value;
                }
            }
        }

        public static readonly DependencyProperty AdvancedSearchButtonTextProperty =
            DependencyProperty.Register("AdvancedSearchButtonText", typeof(string), typeof(FilePickerToolBar), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public string AdvancedSearchButtonText
        {
            get => (string)GetValue(AdvancedSearchButtonTextProperty);
            set => SetValue(AdvancedSearchButtonTextProperty, value);
        }

        /// <summary>
        /// While true, Return on the collapsed search button is ignored, so keyboard activation
        /// cannot open compact search over advanced search.
        /// </summary>
        public bool IsAdvancedSearchOpen { get; set; } = false;

        #endregion

        #region Public events

        /// <summary>
        /// Events through which the toolbar reports user actions. Every call site uses a
        /// null-conditional invoke, so raising one with no subscriber does nothing.
        /// </summary>
        public event EventHandler ExpandButtonClick;
        public event EventHandler BackButtonClick;
        public event EventHandler NextButtonClick;
        public event EventHandler UpButtonClick;
        public event EventHandler PathButtonClick;
        public event EventHandler<object> Select;
        public event EventHandler AdvancedSearchButtonClick;
        /// <summary>
        /// The Hashtable carries 'SelectedRecordIndex', the record's position in the filtered list
        /// box view, and 'SelectedItem', the record itself.
        /// </summary>
        public event EventHandler<Hashtable> CloseSearchHistoryRecordClick;
        /// <summary>
        /// Carries the IFilePickerToolBarSearchHistoryModel that was picked, or EventArgs.Empty
        /// when the item's DataContext is something else.
        /// </summary>
        public event EventHandler<object> SearchHistorySelectedItem;
        public event EventHandler<IFilePickerToolBarSearchDataModel> SearchClick;
        public event EventHandler AdvanceSearchClick;
        public event EventHandler<IFilePickerToolBarBreadCrumbModel> SelectedBreadCrumb;
        public event EventHandler BreadCrumbEllipseClick;
        public event RoutedEventHandler ClearSearchHistoryClick;
        public event EventHandler<IFilePickerToolBarSearchByTypeModel> SearchByTypeSelectionChanged;
        public event EventHandler SearchPopUpOpened;
        public event EventHandler ApplyUserSelectedLibraries;
        public event EventHandler<string> ToggleMenuColor;
        public event EventHandler<string> UpdateMostRecentSearchText;
        public event EventHandler SubMenuClosed;
        public event EventHandler SearchPopUpClosed;
        public event EventHandler LoadSearchTips;

        #endregion

        #region Public member methods

        /// <summary>
        /// Wraps DataContext. Any exception thrown while assigning it is caught and discarded, so
        /// the caller never sees it.
        /// </summary>
        public object ViewDataContext
        {
            get => DataContext;
            set 
            {
                try
                {
                    DataContext = value;
                }
                catch 
                { 
                }
            }

        }

        /// <summary>
        /// Back is disabled at the first history entry. The tooltip names the previous container:
        /// with CurrentIndex 2 in a list of 4 it formats ContainersList[1].Name into the localized
        /// 'back to' text. At index 0, or with a single entry, the plain Back label is used.
        /// </summary>
        public void UpdateBackButton(IFilePickerHistory history)
        {
            BtnBack.IsEnabled = !history.IsFirst();

            //Update BackButton tooltip
            if (history.CurrentIndex > 0 && history.ContainersList.Count > 1)
            {
                string containerName = history.ContainersList[history.CurrentIndex - 1].Name;
                BackToolTipText = string.Format(weldaVo.Common.Properties.LocalizableResources.NATIVE_FILE_PICKER_BACK_TO_LABEL, containerName);
            }
            else
            {
                BackToolTipText = weldaVo.Common.Properties.LocalizableResources.Back;
            }
        }

        public void EnableNextButton(bool enable)
        {
            BtnNext.IsEnabled = enable;            
        }

        public void EnableUpButton(bool enable)
        {
            BtnUp.IsEnabled = enable;
        }

        /// <summary>
        /// Hiding the button gives the search field border a 4-unit right margin. Showing it sets
        /// the margin back to zero.
        /// </summary>
        public void HideAdvancedSearchButton(bool hide)
        {
            AdvancedSearchButton.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
            SearchFieldBorder.Margin = hide ? new Thickness(0, 0, 4, 0) : new Thickness(0, 0, 0, 0);
        }

        /// <summary>
        /// Builds a menu item whose Tag MenuItem_Click later sends through Select. If imgKey does
        /// not resolve to an ImageSource, the method returns before the icon and the click handler
        /// are attached.
        /// </summary>
        public void AddPath(string name, string imgKey, object tag)
        {
            MenuItem menuItem = new MenuItem()
            {
                Header = name,
                Tag = tag
            };

            ImageSource imageSource = TryFindResource(imgKey) as ImageSource;
            if (imageSource == null)
            {
                return;
            }

            menuItem.Icon = new Image()
            {
                Source = imageSource
            };

            menuItem.Click += MenuItem_Click;
        }

        /// <summary>
        /// Builds the SearchClick payload and returns null when no search type is selected. While
        /// the user suggestion grid is visible it is a User search with text from
        /// GetUserSearchText. Otherwise it is a Text search using SearchText as typed.
        /// </summary>
        public IFilePickerToolBarSearchDataModel GetSearchDataMoel()
        {
            if (SelectedSeachByTypeItem == null)
            {
                return null;
            }

            IFilePickerToolBarSearchDataModel searchDataModel = new FilePickerToolBarSearchDataModel();
            if (UserSearchGrid.Visibility == Visibility.Visible)
            {
                searchDataModel.SearchFromType = SearchFromType.User;
                searchDataModel.SearchText = GetUserSearchText();
            }
            else
            {
                searchDataModel.SearchFromType = SearchFromType.Text;
                searchDataModel.SearchText = SearchText;
            }

            searchDataModel.SearchByTypeModel = (IFilePickerToolBarSearchByTypeModel)SelectedSeachByTypeItem;

            return searchDataModel;
        }

        private string GetUserSearchText()
        {
            if(UserSearchListBox.SelectedItem != null)
            {
                return "@" + ((IFilePickerToolBarUserModel)UserSearchListBox.SelectedItem).Id;
            }
            else if(SearchText.StartsWith("@") && SearchText.Split(' ').Length > 1)
            {
                string[] searchTerms = SearchText.Split(' ');
                return searchTerms[0]?.ToUpper() + "."+ searchTerms[1]?.ToUpper();
            }
            return SearchText;
        }

        /// <summary>
        /// Refills the shared result collection and returns it. Every '@' is stripped to form the
        /// query, and an empty remainder becomes '*', so typing only '@' lists all users. The
        /// lookup runs only when the input contains '@' and a user agent exists. It is a
        /// synchronous call made from UI event handlers.
        /// </summary>
        private object SearchUser(string userSearch)
        {
            string txt = userSearch.Replace("@", "");
            _userSearchResult.Clear();

            // A null server skips this check, because null == false is false. It then fails the
            // agent check below, so the result is still empty.
            if (ServerInstance?.IsReachable == false)
            {
                return _userSearchResult;
            }
            if (ServerInstance?.RestAgency?.UserAgent != null)
            {
                if (userSearch.Contains("@"))
                {
                    var query = new iwObjects.WRestQuery()
                    {
                        { "query", string.IsNullOrEmpty(txt) ? "*" : txt }
                    };

                    IWUser[] users = ServerInstance.RestAgency.UserAgent.LookupUsers(query);
                    if (users != null)
                    {
                        foreach (IWUser user in users)
                        {
                            _userSearchResult.Add(new FilePickerToolBarUserModel()
                            {
                                User = user
                            });
                        }
                    }
                }
            }
            return _userSearchResult;
        }

        /// <summary>
        /// Casts without checking, so every item in the history list box must implement
        /// IFilePickerToolBarSearchHistoryModel.
        /// </summary>
        private static bool SearchHistoryFilter(object item, weldaVo.iwFilePicker.SearchPanel.SearchType searchType)
        {
            return ((IFilePickerToolBarSearchHistoryModel)item).SearchType == searchType;
        }

        /// <summary>
        /// Replaces the list box view filter so that only history of the given type is shown.
        /// Clearing the filter first and then refreshing makes the view evaluate every item against
        /// the new type. Items.Count and container indexes afterwards refer to the filtered view.
        /// </summary>
        public void FilterSearchHistory(weldaVo.iwFilePicker.SearchPanel.SearchType searchType)
        {
            if(SearchHistoryListBox == null)
            {
                return;
            }
            SearchHistoryListBox.Items.Filter = null; 
            SearchHistoryListBox.Items.Filter = o => SearchHistoryFilter(o, searchType);
            SearchHistoryListBox.Items.Refresh();
        }

        #endregion

        #region Private event handlers

        /// <summary>
        /// The ellipsis button sits inside the breadcrumb ListBox template, so it can only be found
        /// once the template has been applied at load time. After that, ApplyUserSelectedLibraries
        /// is raised and GetParentElement hooks every ancestor so that changes to the host close
        /// the search popup.
        /// </summary>
        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            DummySearchImageButton.SetValue(AutomationProperties.NameProperty, weldaVo.Common.Properties.LocalizableResources.NFP_SEARCH_TEXT);
            _breadCrumbEllipseweldaVoButton = BreadCrumbListBox.Template.FindName("BreadCrumbEllipseweldaVoButton", BreadCrumbListBox) as lordeTo.Buttons.weldaVoButton;
            ApplyUserSelectedLibraries?.Invoke(this, e);

            // track parents to check pop-up open/close status
            GetParentElement(this);
        }

        /// <summary>
        /// Restyles the ends of the breadcrumb row after an add, remove or reset, and skips moves,
        /// replaces and an empty list. The last crumb loses its chevron. When it has a container it
        /// becomes semi-bold and is enabled only if that container is a CFilePickerFolder. For
        /// crumbs A, B, C: C has no chevron, B shows its chevron and is normal weight, and A is
        /// normal weight.
        /// </summary>
        private void FilePickerToolBarBreadCurListBox_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            int count = BreadCrumbListBox.Items.Count;
            if ((e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Reset) && count > 0)
            {
                IFilePickerToolBarBreadCrumbModel lastBreadCrumbItem = (IFilePickerToolBarBreadCrumbModel)BreadCrumbListBox.Items[count - 1];
                lastBreadCrumbItem.ChevronRightVisibility = Visibility.Collapsed;
                if (lastBreadCrumbItem.Container != null)
                {
                    lastBreadCrumbItem.BreadCrumbTextFontWeight = FontWeights.SemiBold;
                    lastBreadCrumbItem.IsEnabled = lastBreadCrumbItem.Container is CFilePickerFolder;
                }

                if (count > 1)
                {
                    IFilePickerToolBarBreadCrumbModel firstBreadCrumbItem = (IFilePickerToolBarBreadCrumbModel)BreadCrumbListBox.Items[0];
                    IFilePickerToolBarBreadCrumbModel breadCrumbItem = (IFilePickerToolBarBreadCrumbModel)BreadCrumbListBox.Items[BreadCrumbListBox.Items.Count - 2];
                    breadCrumbItem.ChevronRightVisibility = Visibility.Visible;
                    firstBreadCrumbItem.BreadCrumbTextFontWeight = FontWeights.Normal;
                    if (breadCrumbItem.Container != null)
                    {
                        breadCrumbItem.BreadCrumbTextFontWeight = FontWeights.Normal;
                        breadCrumbItem.IsEnabled = true;
                    }
                }
                else
                {
                    // A single crumb is both first and last, so it is forced to semi-bold even
                    // when it has no container.
                    lastBreadCrumbItem.BreadCrumbTextFontWeight = FontWeights.SemiBold;
                }
            }
        }
        
        /// <summary>
        /// These button handlers forward the click to the matching public event and pass the button
        /// as sender.
        /// </summary>
        private void BtnExpanderClick(object sender, RoutedEventArgs e)
        {
            ExpandButtonClick?.Invoke(sender, e);
        }

        private void BtnBackClick(object sender, RoutedEventArgs e)
        {
            BackButtonClick?.Invoke(sender, e);
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            NextButtonClick?.Invoke(sender, e);
        }

        private void BtnUp_Click(object sender, RoutedEventArgs e)
        {
            UpButtonClick?.Invoke(sender, e);
        }

        /// <summary>
        /// Opening a path submenu is reported through PathButtonClick rather than through an event
        /// of its own.
        /// </summary>
        private void MenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            PathButtonClick?.Invoke(sender, e);
        }

        /// <summary>
        /// Raises Select with the item's Tag, which is the value that was given to AddPath.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                Select?.Invoke(sender, menuItem.Tag);
            }
        }

        #endregion

        #region Private control event handlers
        /// <summary>
        /// Swaps the breadcrumb row for the search row, then opens search according to
        /// ReadUseAdvanceSearchValue. Mouse activation opens SearchPopup directly. Keyboard
        /// activation goes through the search-type mode with keyboard focus handling. When advanced
        /// search is chosen, SetUpSrchDisplAdvancedSearch immediately swaps the rows back and
        /// raises AdvanceSearchClick.
        /// </summary>
        private void DummySearchweldaVoTextBox_GotFocus(bool isKeyBoardNavigation = false)
        {
            TextBoxSearchStackPanel.Visibility = Visibility.Collapsed;
            BreadCrumbStackPanel.Visibility = Visibility.Collapsed;
            BreadCrumbOuterBorder.Visibility = Visibility.Collapsed;
            SearchStackPanel.Visibility = Visibility.Visible;
            if (!isKeyBoardNavigation)
            {
                SearchDisplay(FilePickerDataServiceBase.ReadUseAdvanceSearchValue() ? SearchDisplayType.AdvancedSearch : SearchDisplayType.Search);
            }
            else
            {
                SearchDisplay(FilePickerDataServiceBase.ReadUseAdvanceSearchValue() ? SearchDisplayType.AdvancedSearch : SearchDisplayType.SearchType, isKeyboardNavigation: isKeyBoardNavigation);
            }
        }
        private void DummySearchweldaVoButton_Click(object sender, RoutedEventArgs e)
        {
            DummySearchweldaVoTextBox_GotFocus();
        }

        /// <summary>
        /// Does nothing if the popup is open again by the time this runs. Otherwise it clears the
        /// '@' lookup state and shows the breadcrumb row again before notifying listeners.
        /// </summary>
        private void SearchPopup_Closed(object sender, EventArgs e)
        {
            if (SearchPopup.IsOpen)
                return;

            _userSearch = "";
            TextBoxSearchStackPanel.Visibility = Visibility.Visible;
            BreadCrumbStackPanel.Visibility = Visibility.Visible;
            BreadCrumbOuterBorder.Visibility = Visibility.Visible;
            SearchStackPanel.Visibility = Visibility.Collapsed;
            SearchPopUpClosed?.Invoke(this, e);
        }

        private void SearchTypeButton_Click(object sender, RoutedEventArgs e)
        {
            SearchDisplay(SearchDisplayType.SearchType);
        }

        /// <summary>
        /// Seeds the text box with the view model's most recent search, or with empty text when the
        /// popup's DataContext is not a FilePickerToolBarViewModel. It clears any history selection
        /// and then shows history or suggestions. Setting SearchText here also raises
        /// UpdateMostRecentSearchText with the same value.
        /// </summary>
        private void SearchPopup_Opened(object sender, EventArgs e)
        {
            SearchText = GetMostRecentSearchText(sender);
            SearchHistoryListBox.UnselectAll();
            SearchDisplay(SearchDisplayType.SearchTextBoxSearchHistoryUsers);
            SearchPopUpOpened?.Invoke(this, e);
        }

        private static string GetMostRecentSearchText(object sender)
        {
            string mostRecentSearchText = string.Empty; 
            Popup popUp = sender as Popup;
            if (popUp != null)
            {
                FilePickerToolBarViewModel viewModel = popUp.DataContext as FilePickerToolBarViewModel;
                if(viewModel != null)
                {
                    mostRecentSearchText = viewModel.MostRecentSearchText;
                }
            }
            return mostRecentSearchText; 
        }

        /// <summary>
        /// Focusing the text box runs the history display setup only while the text popup is
        /// closed.
        /// </summary>
        private void SearchTextweldaVoTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!SearchTextPopUp.IsOpen)
            {
                SearchDisplay(SearchDisplayType.SearchTextBoxSearchHistoryUsers);
            }
        }

        /// <summary>
        /// Moves focus back to the search text box after a type is selected, but only once the type
        /// popup has closed.
        /// </summary>
        private void SearchTypeListBoxItem_Selected(object sender, RoutedEventArgs e)
        {
            if (!SearchTypePopUp.IsOpen)
                SearchTextweldaVoTextBox.Focus();
        }

        private void SearchByTypeHistoryAdvancedSearchweldaVoButton_Click(object sender, RoutedEventArgs e)
        {
            AdvancedSearchButtonClick?.Invoke(sender, e);
        }

        /// <summary>
        /// The button's DataContext is the history record. Its index comes from the filtered list
        /// box view, so it can differ from the record's position in SearchHistoryData. Afterwards
        /// the display is re-evaluated, which closes the text popup if the filtered history is now
        /// empty.
        /// </summary>
        private void SearchHistoryCloseButton_Click(object sender, RoutedEventArgs e)
        {
            lordeTo.Buttons.weldaVoButton searchHistoryCloseButton = sender as lordeTo.Buttons.weldaVoButton;
            if (searchHistoryCloseButton == null || searchHistoryCloseButton.DataContext == null)
            {
                return;
            }
            Hashtable hashTable = new Hashtable() { { "SelectedRecordIndex", SearchHistoryListBox.Items.IndexOf(searchHistoryCloseButton.DataContext) }, { "SelectedItem", searchHistoryCloseButton.DataContext } };
            CloseSearchHistoryRecordClick?.Invoke(this, hashTable);
            SearchDisplay(SearchDisplayType.SearchTextBoxSearchHistoryUsers);
        }

        /// <summary>
        /// Listeners clear the history first, and then an empty UpdateMostRecentSearchText resets
        /// the remembered text. Re-filtering and refreshing the display happen only when a search
        /// type is selected, so that the empty list closes the text popup.
        /// </summary>
        private void ClearRecentSearchHistoryButton_Click(object sender, RoutedEventArgs e)
        {
            ClearSearchHistoryClick?.Invoke(this, e);
            UpdateMostRecentSearchText?.Invoke(this, string.Empty);
            if (SelectedSeachByTypeItem != null)
            {
                FilterSearchHistory(((IFilePickerToolBarSearchByTypeModel)SelectedSeachByTypeItem).Value);
                SearchDisplay(SearchDisplayType.SearchTextBoxSearchHistoryUsers);
            }
        }

        /// <summary>
        /// Blank input or a lone '@' is ignored. All three popups are closed before SearchClick is
        /// raised. The payload is null when no search type is selected.
        /// </summary>
        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            string searchText = SearchTextweldaVoTextBox.Text.Trim();
            if (searchText == "" || searchText == "@")
            {
                return;
            }

            SearchTypePopUp.IsOpen = false;
            SearchTextPopUp.IsOpen = false;
            SearchPopup.IsOpen = false;
            SearchClick?.Invoke(this, GetSearchDataMoel());
        }

        /// <summary>
        /// Puts the rest background back before raising AdvanceSearchClick. The mouse-move handler
        /// applies the hover brush again on the next move over the button.
        /// </summary>
        private void AdvancedSearchButton_Click(object sender, RoutedEventArgs e)
        {
            AdvancedSearchButton.Background = AdvancedSearchButtonBackgroundRest;
            AdvanceSearchClick?.Invoke(this, e);
        }
    
        /// <summary>
        /// Shows the ellipsis button only when the crumbs overflow horizontally and there is more
        /// than one crumb, and hides it otherwise. On overflow the last crumb is scrolled into
        /// view, unless arrow-key navigation has just placed the view itself. The keyboard flag is
        /// consumed by the first overflow scroll event.
        /// </summary>
        private void BreadCrumbScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (_breadCrumbEllipseweldaVoButton != null)
            {
                ScrollViewer scrollViewer = sender as ScrollViewer;
                if (scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible && BreadCrumbListBox.Items.Count > 1)
                {
                    // Don't scroll into view if the breadcrumb item is selected by keyboard navigation
                    if (!breadCrumbSelectedFromKeyboardNav)
                    {
                        BreadCrumbListBox.ScrollIntoView(BreadCrumbListBox.Items[BreadCrumbListBox.Items.Count - 1]);
                    }
                    breadCrumbSelectedFromKeyboardNav = false;
                    _breadCrumbEllipseweldaVoButton.Visibility = Visibility.Visible;
                }
                else
                {
                    _breadCrumbEllipseweldaVoButton.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Listeners are notified before the breadcrumb tree popup's open state flips.
        /// </summary>
        private void BreadCrumbEllipseweldaVoButton_Click(object sender, RoutedEventArgs e)
        {
            BreadCrumbEllipseClick?.Invoke(this, e);
            BreadCrumbPopup.IsOpen = !BreadCrumbPopup.IsOpen;
        }

        /// <summary>
        /// Reads the button from e.Source. Items without a wrapped breadcrumb model are ignored.
        /// Otherwise the popup closes and the wrapped model is reported through SelectedBreadCrumb.
        /// </summary>
        private void BreadCrumbTreeViewItemweldaVoButton_Click(object sender, RoutedEventArgs e)
        {
            lordeTo.Buttons.weldaVoButton breadCrumbTreeViewItemweldaVoButton = e.Source as lordeTo.Buttons.weldaVoButton;
            if (breadCrumbTreeViewItemweldaVoButton == null)
            {
                return;
            }

            IFilePickerToolBarBreadCrumbTreeViewItemModel breadCrumbModel = breadCrumbTreeViewItemweldaVoButton.DataContext as IFilePickerToolBarBreadCrumbTreeViewItemModel;
            if (breadCrumbModel == null || breadCrumbModel.BreadCrumbModel == null)
            {
                return;
            }

            BreadCrumbPopup.IsOpen = false;
            SelectedBreadCrumb?.Invoke(this, breadCrumbModel.BreadCrumbModel);
        }

        private void SearchTextweldaVoTextBox_TextChanged(object sender, RoutedEventArgs e)
        {
            lordeTo.TextBox.weldaVoTextBox searchText = e.Source as lordeTo.TextBox.weldaVoTextBox;
            if (searchText != null)
            {
                IFilePickerToolBarSearchByTypeModel selectedSearchItem = SelectedSeachByTypeItem as IFilePickerToolBarSearchByTypeModel;
                if (selectedSearchItem != null && selectedSearchItem.Value != SearchPanel.SearchType.Folders
                     && selectedSearchItem.Value != SearchPanel.SearchType.Clients)
                {
                    SearchByTextUserLabelText = selectedSearchItem.Value == SearchPanel.SearchType.Workspaces ? weldaVo.Common.Properties.LocalizableResources.NATIVE_FILE_PICKER_SEARCH_OWNER_LABEL : weldaVo.Common.Properties.LocalizableResources.NATIVE_FILE_PICKER_SEARCH_AUTHOR_OPERATOR_LABEL;
                    string txt = searchText.Text.Trim();
                    // This branch needs _userSearch to already hold '@', that is, suggestions were
                    // started earlier by a trailing '@'. Pasted text containing '@' in the middle
                    // does not start them. Each keystroke then re-queries using the whole trimmed
                    // text.
                    if (txt != string.Empty && _userSearch.Trim() != string.Empty && _userSearch.Contains("@"))
                    {
                        _userSearch = txt;
                        UserSearchListBox.ItemsSource = (IEnumerable)SearchUser(_userSearch);
                    }
                    // A trailing '@' on non-empty text switches from the history grid to the user
                    // grid. Appending '@' to _userSearch lets the branch above handle later
                    // keystrokes.
                    if (txt != string.Empty && txt.EndsWith("@"))
                    {
                        _userSearch += "@";
                        SearchHistoryGrid.Visibility = Visibility.Collapsed;
                        UserSearchGrid.Visibility = Visibility.Visible;
                        UserSearchListBox.ItemsSource = (IEnumerable)SearchUser(_userSearch);
                    }
                    else if (txt == string.Empty || !txt.Contains("@"))
                    {
                        _userSearch = string.Empty;
                        UserSearchListBox.ItemsSource = (IEnumerable)SearchUser(_userSearch);
                        SearchHistoryGrid.Visibility = Visibility.Visible;
                        UserSearchGrid.Visibility = Visibility.Collapsed;
                    }
                }
            }

            // A single suggestion is preselected so that GetUserSearchText uses its Id when the
            // search runs. With several, any selection is dropped so the typed text is used
            // instead.
            if(UserSearchListBox.Items.Count == 1)
            {
                UserSearchListBox.SelectedIndex = 0;
            }
            else if(UserSearchListBox.Items.Count > 1)
            {
                UserSearchListBox.UnselectAll();
            }

            //Update the search text to the view model
            SearchText = ((lordeTo.TextBox.weldaVoTextBox)e.Source).Text;
        }

        /// <summary>
        /// Handles only presses whose source is a ContentPresenter or a Border; either one's
        /// DataContext is cast to the user model. Such a press closes the popups and immediately
        /// raises a User search for '@' plus the user's Id, without going through the text box.
        /// </summary>
        private void UserSearchListBox_Selected(object sender, MouseButtonEventArgs e)
        {
            if (SelectedSeachByTypeItem == null)
            {
                return;
            }
            object obj = e.Source;
            ContentPresenter cp;
            Border b;
            if ((cp = obj as ContentPresenter) == null)
            {
                if ((b = obj as Border) == null)
                {
                    return;
                }
                SearchTypePopUp.IsOpen = false;
                SearchTextPopUp.IsOpen = false;
                SearchPopup.IsOpen = false;
                SearchPopup.IsOpen = false;
                SearchClick?.Invoke(this, new FilePickerToolBarSearchDataModel() { SearchFromType = SearchFromType.User, SearchText = "@" + ((IFilePickerToolBarUserModel)b.DataContext).Id, SearchByTypeModel = (IFilePickerToolBarSearchByTypeModel)SelectedSeachByTypeItem });
            }
            else
            {
                SearchTypePopUp.IsOpen = false;
                SearchTextPopUp.IsOpen = false;
                SearchPopup.IsOpen = false;
                SearchPopup.IsOpen = false;
                SearchClick?.Invoke(this, new FilePickerToolBarSearchDataModel() { SearchFromType = SearchFromType.User, SearchText = "@" + ((IFilePickerToolBarUserModel)cp.DataContext).Id, SearchByTypeModel = (IFilePickerToolBarSearchByTypeModel)SelectedSeachByTypeItem });
            }

        }

        /// <summary>
        /// Keyboard and programmatic selection changes filter the history here. When a mouse press
        /// has already filtered, only the flag is cleared. Listeners are told about every change.
        /// </summary>
        private void SearchTypeListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!searchTypeListBoxItemClicked)
            {
                FilterSearchHistory(((IFilePickerToolBarSearchByTypeModel)SelectedSeachByTypeItem).Value);
            }
            if (searchTypeListBoxItemClicked)
            {
                searchTypeListBoxItemClicked = false;
            }
            SearchByTypeSelectionChanged?.Invoke(this, (IFilePickerToolBarSearchByTypeModel)SelectedSeachByTypeItem);
        }

        /// <summary>
        /// The type list and the history popup are not shown together. The text popup stays open
        /// only while it is showing user suggestions.
        /// </summary>
        private void SearchTypePopUp_Opened(object sender, EventArgs e)
        {
            if (SearchTextPopUp.IsOpen && UserSearchGrid.Visibility == Visibility.Collapsed)
            {
                SearchTextPopUp.IsOpen = false;
            }
        }

        /// <summary>
        /// Both capture handlers pass the routed event's name, GotMouseCapture or LostMouseCapture,
        /// so a single listener can tell the two apart.
        /// </summary>
        private void Menu_GotMouseCapture(object sender, MouseEventArgs e)
        {
            this.ToggleMenuColor?.Invoke(sender, e.RoutedEvent.Name);
        }

        private void Menu_LostMouseCapture(object sender, MouseEventArgs e)
        {
            this.ToggleMenuColor?.Invoke(sender, e.RoutedEvent.Name);
        }
        #endregion

        #region private helper methods
        /// <summary>
        /// Maps a display mode onto popup states. The Search mode only opens SearchPopup, whose
        /// Opened handler then switches to the history display.
        /// </summary>
        private void SearchDisplay(SearchDisplayType displayType, bool isKeyboardNavigation = false)
        {
            switch (displayType)
            {
                case SearchDisplayType.Search:
                    SearchPopup.IsOpen = true;
                    break;
                case SearchDisplayType.SearchTextBoxSearchHistoryUsers:
                    SetUpSrchDisplSearchTextBoxSearchHistoryUsers();
                    break;
                case SearchDisplayType.SearchType:
                    SetUpSrchDisplSearchType(isKeyboardNavigation);
                    break;
                case SearchDisplayType.AdvancedSearch:
                    SetUpSrchDisplAdvancedSearch();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Closes the type list, opens the text popup when the filtered history has items and
        /// closes it when the history is empty. None of this happens while SearchPopup is closed.
        /// Focus goes to the text box unless a keyboard-started type selection is in progress or
        /// the box already has focus.
        /// </summary>
        private void SetUpSrchDisplSearchTextBoxSearchHistoryUsers()
        {
            if (SearchPopup.IsOpen && SearchTypePopUp.IsOpen)
            {
                SearchTypePopUp.IsOpen = false;
            }

            if (SearchPopup.IsOpen && !SearchTextPopUp.IsOpen && SearchHistoryListBox.Items.Count > 0)
            {
                SearchTextPopUp.IsOpen = true;
            }
            else if (SearchPopup.IsOpen && SearchTextPopUp.IsOpen && SearchHistoryListBox.Items.Count <= 0)
            {
                SearchTextPopUp.IsOpen = false;
            }

            if(!isFromKeyboardNavigation && !SearchTextweldaVoTextBox.IsKeyboardFocusWithin)
            {
                Keyboard.Focus(SearchTextweldaVoTextBox);
            }
        }

        /// <summary>
        /// Toggles the type popup: it opens only when SearchPopup is open and the type popup is
        /// closed, and otherwise it closes. From the keyboard, SearchPopup opens first and focus
        /// moves into the list, or back to the type button with the list closed when nothing is
        /// selected.
        /// </summary>
        private void SetUpSrchDisplSearchType(bool isKeyboardNavigation)
        {
            if (isKeyboardNavigation)
            {
                // The flag is set before SearchPopup opens because the Opened handler's history
                // setup reads it to decide whether to focus the text box.
                isFromKeyboardNavigation = isKeyboardNavigation;
                SearchPopup.IsOpen = true;
            }
            if (!SearchTypePopUp.IsOpen && SearchPopup.IsOpen)
            {
                if (SearchTextPopUp.IsOpen && UserSearchGrid.Visibility == Visibility.Collapsed)
                {
                    SearchTextPopUp.IsOpen = false;
                }
                SearchTypePopUp.IsOpen = true;
            }
            else
            {
                SearchTypePopUp.IsOpen = false;
            }
            if (isFromKeyboardNavigation)
            {
                if (SearchTypePopUp.IsOpen)
                {
                    if (SearchTypeListBox.SelectedIndex < 0)
                    {
                        SearchTypePopUp.IsOpen = false;
                        Keyboard.Focus(SearchTypeButton);
                        isFromKeyboardNavigation = false;
                        return;
                    }
                    else
                    {
                        // The container is null if the item has not been generated, and focus then
                        // stays on the list box itself.
                        DependencyObject selectedItem = SearchTypeListBox.ItemContainerGenerator.ContainerFromIndex(SearchTypeListBox.SelectedIndex);
                        Keyboard.Focus(SearchTypeListBox);
                        ListBoxItem selectedListBoxItem = selectedItem as ListBoxItem;
                        if (selectedListBoxItem != null)
                        {
                            Keyboard.Focus(selectedListBoxItem);
                        }
                    }
                }
                isFromKeyboardNavigation = false;
            }
        }

        /// <summary>
        /// Reverses the row swap made when search was activated, so the breadcrumb row is back
        /// before listeners open advanced search.
        /// </summary>
        private void SetUpSrchDisplAdvancedSearch()
        {
            TextBoxSearchStackPanel.Visibility = Visibility.Visible;
            BreadCrumbStackPanel.Visibility = Visibility.Visible;
            BreadCrumbOuterBorder.Visibility = Visibility.Visible;
            SearchStackPanel.Visibility = Visibility.Collapsed;
            AdvanceSearchClick?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Right arrow on a history item focuses the close button, found by name in that item's
        /// template. Nothing happens when the source is not an item or the template has no such
        /// button.
        /// </summary>
        private static void SearchHistoryRightKeyDown(object originalSource)
        {
            ListBoxItem listBoxItem = originalSource as ListBoxItem;
            if (listBoxItem != null)
            {
                lordeTo.Buttons.weldaVoButton searchHistoryCloseButton = listBoxItem.Template.FindName("SearchHistoryCloseButton", listBoxItem) as lordeTo.Buttons.weldaVoButton;
                if (searchHistoryCloseButton != null)
                {
                    Keyboard.Focus(searchHistoryCloseButton);
                }
            }
        }

        /// <summary>
        /// Uses TemplatedParent, which leads back to the ListBoxItem because the close button
        /// belongs to that item's template.
        /// </summary>
        private static void SearchHistoryLeftKeyDown(object originalSource)
        {
            // Shift focus to the parent listbox item only if focus is on closebutton
            lordeTo.Buttons.weldaVoButton searchHistoryCloseButton = originalSource as lordeTo.Buttons.weldaVoButton;
            if (searchHistoryCloseButton != null && searchHistoryCloseButton.Name == "SearchHistoryCloseButton")
            {
                ListBoxItem listBoxItem = searchHistoryCloseButton.TemplatedParent as ListBoxItem;
                if (listBoxItem != null)
                {
                    Keyboard.Focus(listBoxItem);
                }
            }
        }

        /// <summary>
        /// Up on the first item moves to the clear-history button. Together with the text box's
        /// Down handler and the clear button's Up handler, this forms the chain text box, clear
        /// button, history list. On other items the default Up handling runs.
        /// </summary>
        private void SearchHistoryUpKeyDown(KeyEventArgs keyEventArgs)
        {
            ListBoxItem listBoxItem = keyEventArgs.OriginalSource as ListBoxItem;
            if (listBoxItem != null)
            {
                if (SearchHistoryListBox.ItemContainerGenerator.IndexFromContainer(listBoxItem) == 0)
                {
                    keyEventArgs.Handled = true;
                    Keyboard.Focus(ClearRecentSearchHistoryButton);
                }
            }
        }

        /// <summary>
        /// Focuses the first container. Focus stays put when that container has not been generated.
        /// </summary>
        private void SearchHistoryHomeKeyDown()
        {
            if (SearchHistoryListBox.Items.Count > 0)
            {
                ListBoxItem listBoxItem = SearchHistoryListBox.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
                if (listBoxItem != null)
                {
                    Keyboard.Focus(listBoxItem);
                }
            }
        }

        /// <summary>
        /// Focuses the last container of the filtered view. Focus stays put when that container has
        /// not been generated.
        /// </summary>
        private void SearchHistoryEndKeyDown()
        {
            if (SearchHistoryListBox.Items.Count > 0)
            {
                ListBoxItem listBoxItem = SearchHistoryListBox.ItemContainerGenerator.ContainerFromIndex(SearchHistoryListBox.Items.Count - 1) as ListBoxItem;
                if (listBoxItem != null)
                {
                    Keyboard.Focus(listBoxItem);
                }
            }
        }

        /// <summary>
        /// Return chooses the focused record the same way a mouse press does. Keys from child
        /// elements such as the close button are ignored, because OriginalSource is not a
        /// ListBoxItem then.
        /// </summary>
        private void SearchHistoryListBoxItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ListBoxItem searchHistoryListBoxItem = e.OriginalSource as ListBoxItem;
                if (searchHistoryListBoxItem == null)
                {
                    return;
                }

                SearchHistoryRecordSelected(sender, searchHistoryListBoxItem);
            }
        }

        /// <summary>
        /// Acts on press rather than click, so a record is chosen as soon as the button goes down.
        /// Presses on the close button or its icon return early and are left to the button's own
        /// click handler.
        /// </summary>
        private void ListBoxItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source != null)
            {
                TextBlock searchHistoryCloseButtonIcon = e.Source as TextBlock;
                if (searchHistoryCloseButtonIcon != null)
                {
                    if (searchHistoryCloseButtonIcon.Name == "SearchHistoryCloseButtonIcon")
                    {
                        return;
                    }
                }
                lordeTo.Buttons.weldaVoButton searchHistoryCloseButton = e.Source as lordeTo.Buttons.weldaVoButton;
                if (searchHistoryCloseButton != null )
                {
                    if (searchHistoryCloseButton.Name == "SearchHistoryCloseButton")
                    {
                        return;
                    }
                }
            }

            ListBoxItem searchHistoryListBoxItem = sender as ListBoxItem;
            if (searchHistoryListBoxItem == null)
            {
                return;
            }

            SearchHistoryRecordSelected(sender, searchHistoryListBoxItem);
        }

        /// <summary>
        /// Closes the search popup first. It then stores the record's index in the filtered view
        /// and marks its search data as coming from history before raising
        /// SearchHistorySelectedItem.
        /// </summary>
        private void SearchHistoryRecordSelected(object sender, ListBoxItem searchHistoryListBoxItem)
        {
            SearchPopup.IsOpen = false;
            IFilePickerToolBarSearchHistoryModel item = searchHistoryListBoxItem.DataContext as IFilePickerToolBarSearchHistoryModel;
            if (item != null)
            {
                item.ClickedIndex = SearchHistoryListBox.ItemContainerGenerator.IndexFromContainer(searchHistoryListBoxItem);
                item.SearchDataModel.FromSearchHistory = true;
                SearchHistorySelectedItem?.Invoke(sender, item);
            }
            else
            {
                SearchHistorySelectedItem?.Invoke(sender, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Tab from the search button closes all search popups and jumps to the advanced search
        /// button instead of following the default tab order.
        /// </summary>
        private void SearchButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                e.Handled = true;
                SearchTypePopUp.IsOpen = false;
                SearchTextPopUp.IsOpen = false;
                SearchPopup.IsOpen = false;
                Keyboard.Focus(AdvancedSearchButton);
            }
        }

        /// <summary>
        /// Up on the first suggestion and Escape return to the text box, and Home and End jump to
        /// the ends. Return on a user item with a search type selected closes the popups and raises
        /// a User search for '@' plus the Id, as a click does. Otherwise Return is swallowed with
        /// no effect.
        /// </summary>
        private void UserSearchListBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                    ListBoxItem listBoxItem = e.OriginalSource as ListBoxItem;
                    if (listBoxItem != null)
                    {
                        if (UserSearchListBox.ItemContainerGenerator.IndexFromContainer(listBoxItem) == 0)
                        {
                            e.Handled = true;
                            Keyboard.Focus(SearchTextweldaVoTextBox);
                            break;
                        }
                    }
                    break;
                case Key.Escape:
                    e.Handled = true;
                    Keyboard.Focus(SearchTextweldaVoTextBox);
                    break;
                case Key.Home:
                    e.Handled = true;
                    if (UserSearchListBox.Items.Count > 0)
                    {
                        ListBoxItem firstListBoxItem = UserSearchListBox.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
                        if (firstListBoxItem != null)
                        {
                            Keyboard.Focus(firstListBoxItem);
                        }
                    }
                    break;
                case Key.End:
                    e.Handled = true;
                    if (UserSearchListBox.Items.Count > 0)
                    {
                        ListBoxItem lastListBoxItem = UserSearchListBox.ItemContainerGenerator.ContainerFromIndex(UserSearchListBox.Items.Count - 1) as ListBoxItem;
                        if (lastListBoxItem != null)
                        {
                            Keyboard.Focus(lastListBoxItem);
                        }
                    }
                    break;
                case Key.Return:
                    e.Handled = true;
                    ListBoxItem selectedUser = e.OriginalSource as ListBoxItem;
                    if (selectedUser != null)
                    {
                        IFilePickerToolBarUserModel user = selectedUser.DataContext as IFilePickerToolBarUserModel;
                        IFilePickerToolBarSearchByTypeModel searchItem = SelectedSeachByTypeItem as IFilePickerToolBarSearchByTypeModel;
                        if (user != null && searchItem != null)
                        {
                            SearchTypePopUp.IsOpen = false;
                            SearchTextPopUp.IsOpen = false;
                            SearchPopup.IsOpen = false;
                            SearchPopup.IsOpen = false;
                            SearchClick?.Invoke(this, new FilePickerToolBarSearchDataModel() { SearchFromType = SearchFromType.User, SearchText = "@" + user.Id, SearchByTypeModel = searchItem });
                        }
                    }
                    break;
            }
        }

        private void AdvancedSearchSearchTipsweldaVoButton_Click(object sender, RoutedEventArgs e)
        {
            this.LoadSearchTips?.Invoke(sender, e);
        }

        #endregion

        #region IDisposable Support

        /// <summary>
        /// Removes the InputManager subscription, which would otherwise keep this control
        /// reachable. After the first call, repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    InputManager.Current.PostProcessInput -= Current_PostProcessInput;
                }

                _disposedValue = true;
            }
        }

        private void OnDatabaseFilterButtonClick(object sender, RoutedEventArgs e)
        {
            OpenDatabaseFilterMenu(sender);
        }

        /// <summary>
        /// Shared by the click handler and the Down key in the filter menu key handler. Senders
        /// that are not Buttons are ignored, and the menu opens with PlacementMode.Bottom.
        /// </summary>
        private static void OpenDatabaseFilterMenu(object sender)
        {
            if (!(sender is Button button))
            {
                return;
            }

            button.OpenContextMenu(PlacementMode.Bottom);
        }

        /// <summary>
        /// Marking the right-button release as handled stops WPF's right-click context menu
        /// opening, so the filter menu opens only by left click or keyboard.
        /// </summary>
        private void OnDatabaseFilterButtonPreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void OnDatabaseFilterMenuClosed(object sender, RoutedEventArgs e)
        {
            SubMenuClosed?.Invoke(sender, e);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Hover is computed from the pointer position relative to the button, and the hover brush
        /// is used only inside 0..ActualWidth by 0..ActualHeight. Example: for a 32x24 button, a
        /// pointer at (10, 30) is outside, so the rest brush is used.
        /// </summary>
        private void OnFilePickerToolbarMouseMove(object sender, MouseEventArgs e)
        {
            Point mousePosition = Mouse.GetPosition(AdvancedSearchButton);

            if (mousePosition.X >= 0 && mousePosition.X <= AdvancedSearchButton.ActualWidth &&
                mousePosition.Y >= 0 && mousePosition.Y <= AdvancedSearchButton.ActualHeight)
            {
                    AdvancedSearchButton.Background = AdvancedSearchButtonBackgroundHover;
            }
            else
            {
                AdvancedSearchButton.Background = AdvancedSearchButtonBackgroundRest;
            }
        }

        /// <summary>
        /// Lays the breadcrumb stack out horizontally while the filter menu is visible and
        /// vertically again when it is hidden. Values that are not bool are ignored.
        /// </summary>
        private void OnDatabaseFilterMenuIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(e.NewValue is bool isOpen))
            {
                return;
            }

            if (isOpen)
            {
                if (BreadCrumbStackPanel.Orientation == Orientation.Vertical)
                {
                    BreadCrumbStackPanel.Orientation = Orientation.Horizontal;
                }
            }
            else
            {
                if (BreadCrumbStackPanel.Orientation == Orientation.Horizontal)
                {
                    BreadCrumbStackPanel.Orientation = Orientation.Vertical;
                }
            }
        }

        /// <summary>
        /// Runs after every input event in the application. While SearchPopup is open, a pressed
        /// mouse button whose source has no FilePickerToolBar ancestor closes it, and releases and
        /// keyboard input are ignored. Any exception is swallowed so input processing goes on.
        /// </summary>
        private void Current_PostProcessInput(object sender, ProcessInputEventArgs e)
        {
            try
            {
                if (SearchPopup != null && SearchPopup.IsOpen)
                {
                    if (e.StagingItem.Input is MouseButtonEventArgs mouseButtonEventArgs && mouseButtonEventArgs.ButtonState == MouseButtonState.Pressed)
                    {
                        if (mouseButtonEventArgs.Source is DependencyObject dependencyObj)
                        {
                            if (!ContainsControlElement(dependencyObj))
                            {
                                CloseSearchPopUp();
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Walks up from the pressed element and returns true once some parent is a
        /// FilePickerToolBar. Custom buttons and text boxes follow their logical Parent, and every
        /// other element follows its visual parent. Reaching the top of the tree returns false.
        /// </summary>
        private bool ContainsControlElement(DependencyObject dependencyObject)
        {
            if (dependencyObject == null)
            {
                return false;
            }
            DependencyObject parentDependencyObject = null;

            if (dependencyObject is lordeTo.Buttons.weldaVoButton)
            {
                parentDependencyObject = ((lordeTo.Buttons.weldaVoButton)dependencyObject).Parent;
            }
            else if (dependencyObject is lordeTo.TextBox.weldaVoTextBox)
            {
                parentDependencyObject = ((lordeTo.TextBox.weldaVoTextBox)dependencyObject).Parent;
            }
            else if (dependencyObject.GetType().FullName == "System.Windows.Controls.Primitives.PopupRoot")
            {
                PropertyInfo propertyInfo = dependencyObject.GetType().GetProperty("Parent");
                if (propertyInfo != null)
                {
                    if (propertyInfo.GetValue(dependencyObject, null) is DependencyObject parentDependencyObj)
                    {
                        parentDependencyObject = parentDependencyObj;
                    }
                }
            }
            else
            {
                parentDependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }
            if (parentDependencyObject == null)
            {
                return false;
            }
            if (parentDependencyObject is FilePickerToolBar)
            {
                return true;
            }
            return ContainsControlElement(parentDependencyObject);
        }

        /// <summary>
        /// Opening the history popup closes the type list and hides the user suggestion grid.
        /// </summary>
        private void SearchTextPopUp_Opened(object sender, EventArgs e)
        {
            if (SearchTypePopUp.IsOpen)
            {
                SearchTypePopUp.IsOpen = false;
            }
            if (UserSearchGrid.Visibility == Visibility.Visible)
            {
                UserSearchGrid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Recurses through each element's public Parent property and subscribes along the way.
        /// Window moves and deactivation, and mouse presses and size changes on each
        /// FrameworkElement ancestor, all close the search popup. The walk stops at an element with
        /// no Parent property or a null parent.
        /// </summary>
        private FrameworkElement GetParentElement(FrameworkElement child)
        {
            PropertyInfo propertyInfo = child.GetType().GetProperty("Parent");
            if (propertyInfo == null)
            {
                return child;
            }
            object parentObj = propertyInfo.GetValue(child);
            if (propertyInfo.GetValue(child) == null)
            {
                return child;
            }
            
            if (parentObj is System.Windows.Window window)
            {
                window.LocationChanged += (a, b) => OnParentsLocationChanged();
                window.Deactivated += (a, b) => OnParentDeActivated();
            }
            if (parentObj is FrameworkElement frameworkElement)
            {
                frameworkElement.MouseDown += (a, b) => OnParentsMouseDown();
                frameworkElement.SizeChanged += (a, b) => OnParentsSizeChanged();
            }

            return GetParentElement(parentObj as FrameworkElement);
        }

        /// <summary>
        /// These four callbacks are called only from the lambdas that GetParentElement attaches,
        /// and each one just closes the search popup.
        /// </summary>
        private void OnParentsLocationChanged()
        {
            CloseSearchPopUp();
        }
        private void OnParentDeActivated()
        {
            CloseSearchPopUp();
        }

        private void OnParentsSizeChanged()
        {
            CloseSearchPopUp();
        }

        private void OnParentsMouseDown()
        {
            CloseSearchPopUp();
        }

        /// <summary>
        /// Setting IsOpen to false raises the popup's Closed event, and SearchPopup_Closed then
        /// restores the breadcrumb row.
        /// </summary>
        private void CloseSearchPopUp()
        {
            if (SearchPopup != null && SearchPopup.IsOpen)
            {
                SearchPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// A press on a type item filters the history by that item's type and shows the history
        /// display before the ListBox changes its selection. The flag tells SelectionChanged that
        /// filtering is already done. Presses are ignored while the text popup is open.
        /// </summary>
        private void SearchTypeListBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject dependencyObject = e.OriginalSource as DependencyObject;
            if(dependencyObject == null)
            {
                return;
            }

            if (IsSearchTypeListBoxItem(dependencyObject) && !SearchTextPopUp.IsOpen)
            {
                searchTypeListBoxItemClicked = true;
                IFilePickerToolBarSearchByTypeModel searchByType = GetSearchTypeMouseClickedListBoxItem(dependencyObject).DataContext as IFilePickerToolBarSearchByTypeModel;
                if (searchByType != null)
                {
                    FilterSearchHistory(searchByType.Value);
                }
                SearchDisplay(SearchDisplayType.SearchTextBoxSearchHistoryUsers);
            }
        }

        /// <summary>
        /// Walks the visual parents until a ListBoxItem is found. The starting element itself is
        /// not tested, only its ancestors.
        /// </summary>
        private bool IsSearchTypeListBoxItem(DependencyObject dependencyObject)
        {
            if (dependencyObject == null)
            {
                return false;
            }
            DependencyObject parentDependencyObject = null;

            parentDependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            if (parentDependencyObject == null)
            {
                return false;
            }
            if (parentDependencyObject is ListBoxItem)
            {
                return true;
            }
            return IsSearchTypeListBoxItem(parentDependencyObject);
        }

        /// <summary>
        /// Same walk as IsSearchTypeListBoxItem, but it returns the container. The press handler
        /// checks that method first, so the result is not null there.
        /// </summary>
        private ListBoxItem GetSearchTypeMouseClickedListBoxItem(DependencyObject dependencyObject)
        {
            if (dependencyObject == null)
            {
                return null;
            }
            DependencyObject parentDependencyObject = null;

            parentDependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            if (parentDependencyObject == null)
            {
                return null;
            }
            if (parentDependencyObject is ListBoxItem)
            {
                return parentDependencyObject as ListBoxItem;
            }
            return GetSearchTypeMouseClickedListBoxItem(parentDependencyObject);
        }

        /// <summary>
        /// Tab leaves the filter menu forward to the collapsed search button, Shift+Tab moves focus
        /// back from the filter button, and Down opens the menu.
        /// </summary>
        private void OnDatabaseFilterMenuPreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Tab:
                    if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                    {
                        e.Handled = true;
                        DatabaseFilterButton.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    }
                    else
                    {
                        e.Handled = true;
                        Keyboard.Focus(DummySearchImageButton);
                    }
                    break;
                case Key.Down:
                    e.Handled = true;
                    OpenDatabaseFilterMenu(sender);
                    break;
            }
        }

        /// <summary>
        /// Routes keys for filter menu items. A is forwarded for the Ctrl+A check, and PageUp and
        /// PageDown are listed but left to default handling.
        /// </summary>
        private void MenuItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Space:
                    ExecuteMenuItemSpaceLogic(e);
                    break;
                case Key.A:
                    ExecuteMenuItemCtrlALogic(e);
                    break;
                case Key.Home:
                    ExecuteMenuItemHomeLogic(e);
                    break;
                case Key.End:
                    ExecuteMenuItemEndLogic(e);
                    break;
                case Key.PageDown:
                case Key.PageUp:
                    // Do nothing.
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Space on the top item whose name matches the filter ContextMenu's name opens its submenu
        /// when it is closed. In every other case the item's view-model command runs, but only when
        /// the item has a CommandParameter.
        /// </summary>
        private void ExecuteMenuItemSpaceLogic(KeyEventArgs keyEventArgs)
        {
            // Space key opens the submenu on database filter button.
            if (keyEventArgs.Source is MenuItem menuItem)
            {
                if (menuItem.Name == DatabaseFilterButton.ContextMenu.Name && !menuItem.IsSubmenuOpen)
                {
                    keyEventArgs.Handled = true;
                    menuItem.IsSubmenuOpen = true;
                    return;
                }
            }

            // Space key on any other sub menu will change the check state of the focused menu.
            if (keyEventArgs.Source is MenuItem focusedMenuItem)
            {
                if (focusedMenuItem.DataContext is FilterMenuItemViewModel filterMenuItemViewModel && focusedMenuItem.CommandParameter != null)
                {
                    filterMenuItemViewModel.ExecuteCommand();
                }
            }
        }

        /// <summary>
        /// Returns the item's filter view model, or null for a null item or any other DataContext.
        /// </summary>
        private static FilterMenuItemViewModel GetSelectAllLibrariesViewModel(MenuItem menuItem)
        {
            if (menuItem is not null && menuItem.DataContext is FilterMenuItemViewModel filterMenuItemViewModel)
            {
                return filterMenuItemViewModel;
            }

            return null;
        }

        /// <summary>
        /// Requires exactly Control, so Ctrl+Shift+A is not handled. Focus moves to the
        /// all-libraries item and then its command runs.
        /// </summary>
        private void ExecuteMenuItemCtrlALogic(KeyEventArgs keyEventArgs)
        {
            // ctrl + a will select all the databases.
            if (keyEventArgs.KeyboardDevice.Modifiers == ModifierKeys.Control && GetSelectAllLibrariesViewModel(GetSelectAllLibrariesMenuItem()) != null)
            {
                MenuItem selectAllLibrariesMenuItem = GetSelectAllLibrariesMenuItem();
                var selectAllLibrariesViewModel = GetSelectAllLibrariesViewModel(selectAllLibrariesMenuItem);
                Keyboard.Focus(selectAllLibrariesMenuItem);
                selectAllLibrariesViewModel.ExecuteCommand();
                keyEventArgs.Handled = true;
            }
        }

        /// <summary>
        /// Index 1 is used, so the item at index 0 is never the target of Home.
        /// </summary>
        private void ExecuteMenuItemHomeLogic(KeyEventArgs keyEventArgs)
        {
            // Home will focus the first menu item in the sub menu.
            if (!TryGetMenuItemAtIndex(index: 1, out MenuItem firstMenuItem))
            {
                return;
            }
            Keyboard.Focus(firstMenuItem);
            keyEventArgs.Handled = true;
        }

        /// <summary>
        /// Count - 1 is null when any link in the chain is null, and TryGetMenuItemAtIndex rejects
        /// a null index.
        /// </summary>
        private void ExecuteMenuItemEndLogic(KeyEventArgs keyEventArgs)
        {
            // End will focus the last menu item in the sub menu.
            if (!TryGetMenuItemAtIndex(index: DatabaseFilterButton?.ContextMenu?.ItemContainerGenerator?.Items?.Count - 1, out MenuItem lastMenuItem))
            {
                return;
            }
            Keyboard.Focus(lastMenuItem);
            keyEventArgs.Handled = true;
        }

        /// <summary>
        /// Succeeds only when the menu has an ItemsSource, more than one item and a generated
        /// MenuItem container at the index. With one item, or a container that has not been
        /// generated, it returns false and the key keeps its default handling.
        /// </summary>
        private bool TryGetMenuItemAtIndex(int? index, out MenuItem menuItem)
        {
            if (index != null && DatabaseFilterButton?.ContextMenu?.ItemsSource is not null &&
                DatabaseFilterButton.ContextMenu?.Items is not null && DatabaseFilterButton.ContextMenu.Items.Count > 1 &&
                DatabaseFilterButton.ContextMenu?.ItemContainerGenerator is not null && DatabaseFilterButton.ContextMenu.ItemContainerGenerator.Items.Count > 1 &&
                DatabaseFilterButton.ContextMenu.ItemContainerGenerator.ContainerFromIndex((int)index) is MenuItem menuItemAtIndex)
            {
                menuItem = menuItemAtIndex;
                return true;
            }
            menuItem = null;
            return false;
        }

        /// <summary>
        /// Returns the container of the first item whose view model has FilterType AllLibraries. It
        /// is null when there is no generator, no such item, or no generated container.
        /// </summary>
        private MenuItem GetSelectAllLibrariesMenuItem()
        {
            ItemContainerGenerator generator = DatabaseFilterButton?.ContextMenu?.ItemContainerGenerator;
            if (generator == null)
            {
                return null;
            }
            foreach (object content in generator.Items)
            {
                var filterMenuItemViewModel = content as FilterMenuItemViewModel;

                if (filterMenuItemViewModel != null && filterMenuItemViewModel.FilterType == FilterType.AllLibraries)
                {
                    if (generator.ContainerFromItem(content) is MenuItem menuItem)
                    {
                        return menuItem;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Tab goes to the search button when it is visible; otherwise it closes all popups and
        /// jumps to advanced search. Down enters the open text popup at the clear-history button or
        /// at the first suggestion. Return repeats the search button's checks and search, and blank
        /// text or a lone '@' leaves the key unhandled.
        /// </summary>
        private void SearchTextweldaVoTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Tab:
                    e.Handled = true;
                    if (SearchButton.Visibility == Visibility.Visible)
                    {
                        Keyboard.Focus(SearchButton);
                    }
                    else
                    {
                        SearchTypePopUp.IsOpen = false;
                        SearchTextPopUp.IsOpen = false;
                        SearchPopup.IsOpen = false;
                        Keyboard.Focus(AdvancedSearchButton);
                    }
                    break;
                case Key.Down:
                    e.Handled = true;
                    if (SearchTextPopUp.IsOpen)
                    {
                        if (SearchHistoryGrid.Visibility == Visibility.Visible)
                        {
                            Keyboard.Focus(ClearRecentSearchHistoryButton);
                        }
                        else if (UserSearchGrid.Visibility == Visibility.Visible && UserSearchListBox.Items.Count > 0
                            && UserSearchListBox.ItemContainerGenerator.ContainerFromIndex(0) is ListBoxItem firstListBoxItem)
                        {
                            Keyboard.Focus(UserSearchListBox);
                            Keyboard.Focus(firstListBoxItem);
                        }
                    }
                    break;
                case Key.Return:
                    if (SearchTextweldaVoTextBox.Text.Trim() == "" || SearchTextweldaVoTextBox.Text.Trim() == "@")
                    {
                        return;
                    }

                    SearchTypePopUp.IsOpen = false;
                    SearchTextPopUp.IsOpen = false;
                    SearchPopup.IsOpen = false;
                    SearchClick?.Invoke(this, GetSearchDataMoel());
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Replaces default list navigation. Left and Right cycle focus among the middle crumbs,
        /// Tab moves on to the collapsed search button and Shift+Tab goes back. Return or Space on
        /// a crumb navigates to it.
        /// </summary>
        private void BreadCrumbListBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Tab:
                    if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                    {
                        BreadCrumbListBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                        e.Handled = true;
                        break;
                    }
                    else
                    {
                        e.Handled = true;
                        Keyboard.Focus(DummySearchImageButton);
                    }
                    break;
                case Key.Left:
                    BreadCrumbListBoxItemMoveLeftt();
                    e.Handled = true;
                    break;
                case Key.Right:
                    BreadCrumbListBoxItemMoveRight();
                    e.Handled = true;                    
                    break;
                case Key.Return:
                case Key.Space:
                    ListBoxItem breadCrumbListBoxItem = e.OriginalSource as ListBoxItem;
                    if (breadCrumbListBoxItem == null)
                    {
                        break;
                    }
                    BreadCrumbKeyboardEnterSpacePressed(breadCrumbListBoxItem);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Needs at least three crumbs. The keyboard flag is set before focusing and scrolling, so
        /// the scroll handler does not jump back to the last crumb.
        /// </summary>
        private void BreadCrumbListBoxItemMoveRight()
        {
            if (BreadCrumbListBox.Items.Count < 3)
            {
                return;
            }

            int currentBreadCrumbKeyboardFocusIndex = GetCurrBreadCrumbKeyboardFcsIndex();
            int nextBreadCrumbKeyboardFocusIndex = GetNextBreadCrumbKeyBoardFocusIndex(currentBreadCrumbKeyboardFocusIndex);
            if(nextBreadCrumbKeyboardFocusIndex < 0)
            {
                return;
            }

            breadCrumbSelectedFromKeyboardNav = true;
            Keyboard.Focus(GetBreadCrumbListBoxItem(nextBreadCrumbKeyboardFocusIndex));
            BreadCrumbListBox.ScrollIntoView(BreadCrumbListBox.Items[nextBreadCrumbKeyboardFocusIndex]);
        }

        /// <summary>
        /// Same as moving right, but it uses the previous-index rule.
        /// </summary>
        private void BreadCrumbListBoxItemMoveLeftt()
        {
            if (BreadCrumbListBox.Items.Count < 3)
            {
                return;
            }
            int currentBreadCrumbKeyboardFocusIndex = GetCurrBreadCrumbKeyboardFcsIndex();
            int nextBreadCrumbKeyboardFocusIndex = GetPreviousBreadCrumbKeyBoardFocusIndex(currentBreadCrumbKeyboardFocusIndex);
            if(nextBreadCrumbKeyboardFocusIndex < 0)
            {
                return;
            }

            breadCrumbSelectedFromKeyboardNav = true;
            Keyboard.Focus(GetBreadCrumbListBoxItem(nextBreadCrumbKeyboardFocusIndex));
            BreadCrumbListBox.ScrollIntoView(BreadCrumbListBox.Items[nextBreadCrumbKeyboardFocusIndex]);
        }

        /// <summary>
        /// Cycles over indexes 1 to Count - 2 and never reaches index 0 or the last crumb. With 5
        /// crumbs, focus on 2 gives 3, focus on 3 wraps to 1 because its next index is the last
        /// crumb, and no focus starts at 1.
        /// </summary>
        private int GetNextBreadCrumbKeyBoardFocusIndex(int currentBreadCrumbKeyboardFocusIndex)
        {
            // This means no files or folder has been opened, therefore no need to worry about next.
            if(BreadCrumbListBox.Items.Count < 3)
            {
                return -1;
            }

            // This means focus currently is not on any breadcrumb item or other breadcrumb
            // than library breadcrumb, which makes the focus shift to library.
            if(currentBreadCrumbKeyboardFocusIndex < 0 || currentBreadCrumbKeyboardFocusIndex + 1 == BreadCrumbListBox.Items.Count - 1)
            {
                return 1;
            }
            else
            {
                return currentBreadCrumbKeyboardFocusIndex + 1;
            }
        }

        /// <summary>
        /// Mirror of the next-index rule over the same range. With 5 crumbs, focus on 3 gives 2,
        /// focus on 1 wraps to 3 (Count - 2), and no focus starts at 3.
        /// </summary>
        private int GetPreviousBreadCrumbKeyBoardFocusIndex(int currentBreadCrumbKeyboardFocusIndex)
        {
            // This means no files or folder has been opened, therefore no need to worry about previous.
            if (BreadCrumbListBox.Items.Count < 3)
            {
                return -1;
            }

            // This means focus currently is not on any breadcrumb item or 1 (library 1 index from left), 
            // which makes the focus shift to right most breadcrumb.
            if (currentBreadCrumbKeyboardFocusIndex < 0 || currentBreadCrumbKeyboardFocusIndex - 1 == 0)
            {
                return BreadCrumbListBox.Items.Count - 2;
            }
            else
            {
                return currentBreadCrumbKeyboardFocusIndex - 1;
            }
        }

        /// <summary>
        /// Returns the index of the crumb container that itself holds keyboard focus, skipping
        /// disabled crumbs and ungenerated containers. It returns -1 when none qualifies, and the
        /// next and previous rules treat that as a fresh start.
        /// </summary>
        private int GetCurrBreadCrumbKeyboardFcsIndex()
        {

            if (BreadCrumbListBox == null || BreadCrumbListBox.ItemContainerGenerator == null)
            {
                return -1;
            }

            foreach(Object obj in BreadCrumbListBox.ItemContainerGenerator.Items)
            {
                IFilePickerToolBarBreadCrumbModel breadCrumbCntrlViewModel = obj as IFilePickerToolBarBreadCrumbModel;
                if (breadCrumbCntrlViewModel != null)
                {
                    if (BreadCrumbListBox.ItemContainerGenerator.ContainerFromItem(obj) is ListBoxItem  containerAsItem)
                    {
                        if(breadCrumbCntrlViewModel.IsEnabled && containerAsItem.IsKeyboardFocused)
                        {                            
                            return BreadCrumbListBox.ItemContainerGenerator.IndexFromContainer(containerAsItem);
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns null for a negative or out-of-range index, an empty list, or an ungenerated
        /// container. Example: with 4 items, index 4 returns null.
        /// </summary>
        private ListBoxItem GetBreadCrumbListBoxItem(int index)
        {
            if(index < 0 || BreadCrumbListBox == null || BreadCrumbListBox.ItemContainerGenerator == null ||
                BreadCrumbListBox.ItemContainerGenerator.Items.Count == 0 || index > BreadCrumbListBox.ItemContainerGenerator.Items.Count - 1)
            {
                return null;
            }
            if (!(BreadCrumbListBox.ItemContainerGenerator.ContainerFromIndex(index) is ListBoxItem breadCrumbCntrlContainer))
            {
                return null;
            }
            return breadCrumbCntrlContainer;
        }

        /// <summary>
        /// When focus arrives from Back, Next or Up and there are at least three crumbs, focus is
        /// moved to crumb 1 unless it is already there, and crumb 1 is scrolled into view. The
        /// keyboard flag keeps the scroll handler from jumping to the last crumb.
        /// </summary>
        private void BreadCrumbListBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!e.Handled)
            {
                // If focus comes from the navigation buttons, just update the focus to the library item.
                lordeTo.Buttons.weldaVoButton oldFocus = e.OldFocus as lordeTo.Buttons.weldaVoButton;
                if (oldFocus != null && (oldFocus.Name == "BtnBack" || oldFocus.Name == "BtnNext" || oldFocus.Name == "BtnUp"))
                {
                    if (BreadCrumbListBox != null && BreadCrumbListBox.ItemContainerGenerator != null && BreadCrumbListBox.ItemContainerGenerator.Items.Count >= 3)
                    {
                        int currentBreadCrumbKeyboardFocusIndex = GetCurrBreadCrumbKeyboardFcsIndex();
                        breadCrumbSelectedFromKeyboardNav = true;
                        if (currentBreadCrumbKeyboardFocusIndex != 1)
                        {
                            currentBreadCrumbKeyboardFocusIndex = 1;
                            e.Handled = true;
                            Keyboard.Focus(GetBreadCrumbListBoxItem(currentBreadCrumbKeyboardFocusIndex));
                        }
                        e.Handled = false;
                        BreadCrumbListBox.ScrollIntoView(BreadCrumbListBox.Items[currentBreadCrumbKeyboardFocusIndex]);
                    }
                }
            }
        }

        /// <summary>
        /// Needs the concrete FilePickerToolBarBreadCrumbModel type, not just the interface, and
        /// any other DataContext is ignored. Keyboard Return and Space reach the same event through
        /// BreadCrumbKeyboardEnterSpacePressed.
        /// </summary>
        private void BreadCrumb_Click(object sender, RoutedEventArgs e)
        {
            lordeTo.Buttons.weldaVoButton breadCrumb = sender as lordeTo.Buttons.weldaVoButton;
            if (breadCrumb == null)
            {
                return;
            }
            FilePickerToolBarBreadCrumbModel breadCrumbModel = breadCrumb.DataContext as FilePickerToolBarBreadCrumbModel;

            if (breadCrumbModel == null)
            {
                return;
            }

            SelectedBreadCrumb?.Invoke(this, breadCrumbModel);
        }

        private void BreadCrumbKeyboardEnterSpacePressed(ListBoxItem breadCrumb)
        {
            if (breadCrumb == null)
            {
                return;
            }
            FilePickerToolBarBreadCrumbModel breadCrumbModel = breadCrumb.DataContext as FilePickerToolBarBreadCrumbModel;
            if (breadCrumbModel == null)
            {
                return;
            }
            SelectedBreadCrumb?.Invoke(this, breadCrumbModel);
        }

        /// <summary>
        /// Return, Space and Down open the type list if it is closed and focus the first type. Home
        /// does the same, but only while the list is open. End jumps to the advanced search entry
        /// of the open list, and Escape closes the list and refocuses the button. Right is
        /// swallowed.
        /// </summary>
        private void SearchTypeButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                case Key.Space:
                case Key.Home:
                case Key.Down:
                    if (e.Key == Key.Home && !SearchTypePopUp.IsOpen)
                    {
                        break;
                    }

                    if (!SearchTypePopUp.IsOpen)
                    {
                        SearchTypePopUp.IsOpen = true;
                    }
                    ListBoxItem firstListBoxItem = SearchTypeListBox.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
                    if (firstListBoxItem != null && !firstListBoxItem.IsKeyboardFocused)
                    {
                        // Setting SelectedIndex raises SelectionChanged, which filters the history
                        // to the first type and notifies listeners.
                        SearchTypeListBox.SelectedIndex = 0;
                        firstListBoxItem.Focus();
                    }
                    e.Handled = true;
                    break;
                case Key.Escape:
                    if (SearchTypePopUp.IsOpen)
                    {
                        SearchTypePopUp.IsOpen = false;
                    }
                    Keyboard.Focus(SearchTypeButton);
                    break;
                case Key.End:
                    if (!SearchTypePopUp.IsOpen)
                    {
                        break;
                    }
                    Keyboard.Focus(SearchTypeAdvancedSearchweldaVoButton);
                    break;
                case Key.Tab:
                case Key.PageUp:
                case Key.PageDown:
                case Key.Left:
                case Key.Up:
                    // Do nothing.
                    break;
                case Key.Right:
                    e.Handled = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Return or Space on an item repeats the mouse press behaviour, filtering the history to
        /// that type and showing the history display, unless the text popup is already open. Tab
        /// shows the history display, and End or Down on the last type moves to the advanced search
        /// entry.
        /// </summary>
        private void SearchTypeListBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                case Key.Space:
                    ListBoxItem selectedListBoxItem = e.OriginalSource as ListBoxItem;
                    if (selectedListBoxItem != null)
                    {
                        // Simulate the mouse click on the selected item, mimicking the existing behaviour.
                        if (!SearchTextPopUp.IsOpen)
                        {
                            IFilePickerToolBarSearchByTypeModel searchByType = selectedListBoxItem.DataContext as IFilePickerToolBarSearchByTypeModel;
                            if (searchByType != null)
                            {
                                FilterSearchHistory(searchByType.Value);
                            }
                            SearchDisplay(SearchDisplayType.SearchTextBoxSearchHistoryUsers);
                        }
                    }
                    break;
                case Key.Tab:
                    e.Handled = true;
                    SearchDisplay(SearchDisplayType.SearchTextBoxSearchHistoryUsers);
                    break;
                case Key.Escape:
                    if (SearchTypePopUp.IsOpen)
                    {
                        SearchTypePopUp.IsOpen = false;
                    }
                    Keyboard.Focus(SearchTypeButton);
                    break;
                case Key.Home:
                    ListBoxItem firstListBoxItem = SearchTypeListBox.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
                    if (firstListBoxItem != null)
                    {
                        e.Handled = true;
                        Keyboard.Focus(firstListBoxItem);
                    }
                    break;
                case Key.End:
                    UpdateInputByFocusingAdvancedSearchButton();
                    break;
                case Key.Down:
                    ListBoxItem focusedListBoxItem = e.OriginalSource as ListBoxItem;
                    // Down on the last type moves focus to the advanced search entry. On any other
                    // item the default handling moves down.
                    if (focusedListBoxItem != null && SearchTypeListBox.ItemContainerGenerator.IndexFromContainer(focusedListBoxItem) == SearchTypeListBox.Items.Count - 1)
                    {
                        UpdateInputByFocusingAdvancedSearchButton();
                    }
                    break;
                case Key.PageUp:
                case Key.PageDown:
                case Key.Left:
                case Key.Right:
                case Key.Up:
                    // Do nothing.
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Return opens search in keyboard mode, or advanced search when ReadUseAdvanceSearchValue
        /// returns true, unless advanced search is already open. Other keys keep their default
        /// behaviour.
        /// </summary>
        private void DummySearchImageButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (IsAdvancedSearchOpen)
                {
                    return;
                }
                e.Handled = true;
                DummySearchweldaVoTextBox_GotFocus(true);
            }
        }

        /// <summary>
        /// Keys on the advanced search entry of the type list. Escape closes the list and refocuses
        /// the type button, Home goes to the first type, Up to the last type, and Tab to the
        /// history display.
        /// </summary>
        private void SearchTypeAdvancedSearchweldaVoButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    e.Handled = true;
                    if (SearchTypePopUp.IsOpen)
                    {
                        SearchTypePopUp.IsOpen = false;
                    }
                    Keyboard.Focus(SearchTypeButton);
                    break;
                case Key.Home:
                    UpdateInputByFocusingListBoxItemAtIndex(e, index: 0);
                    break;
                case Key.Up:
                    UpdateInputByFocusingListBoxItemAtIndex(e, index: SearchTypeListBox.Items.Count - 1);
                    break;
                case Key.Tab:
                    e.Handled = true;
                    SearchDisplay(SearchDisplayType.SearchTextBoxSearchHistoryUsers);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The key is marked handled only when a ListBoxItem container exists at the index.
        /// Otherwise it is left to default handling.
        /// </summary>
        private void UpdateInputByFocusingListBoxItemAtIndex(KeyEventArgs keyEventArgs, int index)
        {
            if (SearchTypeListBox.ItemContainerGenerator.ContainerFromIndex(index) is not ListBoxItem listBoxItem)
            {
                return;
            }
            keyEventArgs.Handled = true;
            Keyboard.Focus(listBoxItem);
        }

        private void UpdateInputByFocusingAdvancedSearchButton()
        {
            Keyboard.Focus(SearchTypeAdvancedSearchweldaVoButton);
        }

        /// <summary>
        /// Up from the clear-history button returns to the text box, closing the loop with the text
        /// box's Down handler.
        /// </summary>
        private void ClearRecentSearchHistoryButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                e.Handled = true;
                Keyboard.Focus(SearchTextweldaVoTextBox);
            }
        }

        /// <summary>
        /// Tab is swallowed so it cannot leave the history list. Right and Left move between an
        /// item and its close button, Up at the top goes to the clear button, Home and End jump to
        /// the ends, and Escape returns to the text box. Left is not marked handled, so the default
        /// handling also runs.
        /// </summary>
        private void SearchHistoryListBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Tab:
                    e.Handled = true;
                    break;
                case Key.Right:
                    e.Handled = true;
                    SearchHistoryRightKeyDown(e.OriginalSource);
                    break;
                case Key.Left:
                    SearchHistoryLeftKeyDown(e.OriginalSource);
                    break;
                case Key.Up:
                    SearchHistoryUpKeyDown(e);
                    break;
                case Key.Home:
                    e.Handled = true;
                    SearchHistoryHomeKeyDown();
                    break;
                case Key.End:
                    e.Handled = true;
                    SearchHistoryEndKeyDown();
                    break;
                case Key.Escape:
                    e.Handled = true;
                    Keyboard.Focus(SearchTextweldaVoTextBox);
                    break;
            }
        }
    }

}
