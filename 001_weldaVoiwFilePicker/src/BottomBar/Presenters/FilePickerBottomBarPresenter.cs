/*
 * Drives the bottom strip of a file-picker dialog: it turns the dialog mode, the current location
 * and the grid selection into the action button's text, enabled state and drop-down, and in save
 * modes builds a list of profile property rows (title, file type, author, class, subclass and
 * custom attributes) whose choices come from lookups through the server's REST agency. View events
 * arrive in handlers that find the matching row by control name, which is matched against
 * WSProfileAttributeID enum names, and then update that row, its dependent rows and the document.
 * Pairs of initial and user selection flags per attribute let programmatic selections pass without
 * triggering lookups. Clicking Save clears the document's profile attributes and rewrites them
 * from the rows before ActionSelected is raised, and Dispose detaches every view handler the
 * constructor attached.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.BottomBar.Models;
using weldaVo.iwFilePicker.BottomBar.ViewModels;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.ProfilePanel;
using weldaVo.iwFilePicker.SecurityPanel;
using weldaVo.iwFilePicker.WObjectWrappers;
using weldaVo.iwObjects;
using weldaVo.Work.Tools.WPickerData;
using lordeTo.ComboBox;
using lordeTo.CheckBoxes;
using lordeTo.TextBox;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using weldaVo.Common.Properties;

namespace weldaVo.iwFilePicker.BottomBar.Presenters
{
    /// <summary>
    /// Outcomes leave through events rather than return values; instances come from the
    /// CreateInstance factory because the constructor is protected, and the class also reports
    /// usage through IFilePickerAnalytic.
    /// </summary>
    public class FilePickerBottomBarPresenter : IFilePickerBottomBarPresenter, IDisposable, IFilePickerAnalytic
    {
        /// <summary>
        /// Set once in the constructor, which throws ArgumentNullException when it is null; several
        /// methods cast it to the concrete FilePickerBottomBar to reach named child controls, so
        /// another implementation of the interface would make those casts throw.
        /// </summary>
        private readonly IFilePickerBottomBarView _bottomBarView;
        /// <summary>
        /// Created by BottomBarViewModel.CreateInstance in the constructor and set as the view's
        /// DataContext; it holds every bound value (mode, title, lists, selections, visibilities
        /// and the property rows), while the presenter holds the logic.
        /// </summary>
        private readonly IFilePickerBottomBarViewModel _bottomBarViewModel;
        private IWWeldaVoServer _serverInstance;
        /// <summary>
        /// Set to true just before setup code pushes a value into the author combo, so
        /// OnProfileAuthorSelectionChanged ignores the selection that follows; the next author text
        /// change clears it without running a lookup.
        /// </summary>
        private bool _authorInitialSelectedValue;
        /// <summary>
        /// Set when the user picks an author; the next author text change consumes it and then runs
        /// a lookup only if the row holds no value.
        /// </summary>
        private bool _authorSelectedValue;
        /// <summary>
        /// Class and subclass use the same initial/user flag pair as the author: the initial flag
        /// marks a programmatic selection, the user flag a real pick, and both are read and reset
        /// by the text-change path in PopulateProfileItemsSource.
        /// </summary>
        private bool _classInitialSelectedValue;
        private bool _classUserSelectedValue;
        private bool _subClassInitialSelectedValue;
        private bool _subClassUserSelectedValue;
        /// <summary>
        /// The custom attribute flags work like the author pair but are reached through
        /// GetIntitialSelectedValue, GetUserSelectedValue, SetInitialSelectedValue and
        /// SetUserSelectedValue, which map a WSProfileAttributeID to its field; Custom2 and
        /// Custom30 are also passed by ref to PopulateCustomPropertyItemsSourceWithAlias.
        /// </summary>
        private bool _custom1InitialSelectedValue;
        private bool _custom1UserSelectedValue;
        private bool _custom2InitialSelectedValue;
        private bool _custom2UserSelectedValue;
        private bool _custom3InitialSelectedValue;
        private bool _custom3UserSelectedValue;
        private bool _custom4InitialSelectedValue;
        private bool _custom4UserSelectedValue;
        private bool _custom5InitialSelectedValue;
        private bool _custom5UserSelectedValue;
        private bool _custom6InitialSelectedValue;
        private bool _custom6UserSelectedValue;
        private bool _custom7InitialSelectedValue;
        private bool _custom7UserSelectedValue;
        private bool _custom8InitialSelectedValue;
        private bool _custom8UserSelectedValue;
        private bool _custom9InitialSelectedValue;
        private bool _custom9UserSelectedValue;
        private bool _custom10InitialSelectedValue;
        private bool _custom10UserSelectedValue;
        private bool _custom11InitialSelectedValue;
        private bool _custom11UserSelectedValue;
        private bool _custom12InitialSelectedValue;
        private bool _custom12UserSelectedValue;
        private bool _custom29InitialSelectedValue;
        private bool _custom29UserSelectedValue;
        private bool _custom30InitialSelectedValue;
        private bool _custom30UserSelectedValue;
        /// <summary>
        /// Backing field for ServerList; its current_server string is read and written through
        /// SelectedServer, and the length of its servers array is reported in the Server Updated
        /// analytics event.
        /// </summary>
        private IWFormServerList _iWFormServerList;
        /// <summary>
        /// Backing fields for Actions and DefaultAction; the actions become the drop-down entries,
        /// and DefaultAction supplies the button text and the action raised on a plain click.
        /// </summary>
        private WActions _wActions;
        private WAction _defaulWAction;
        /// <summary>
        /// Error bar handed in through the Validate setter; its ErrorText receives the first
        /// validation message.
        /// </summary>
        private IFilePickerErrorBarPresenter _validateProperties;
        /// <summary>
        /// Current location container handed in through the Location setter; its WObject decides
        /// where a document may be saved and supplies the database that every lookup is scoped to.
        /// </summary>
        private IFilePickerContainer _setUpProperties;
        private WSaveTypeFilters _wSaveTypeFilters;
        /// <summary>
        /// Backing field for Document; the document-writing helpers use this field directly and do
        /// nothing while it is null.
        /// </summary>
        private IWDocument _wDocument;
        private IFilePickerItem _gridSelectedItem;
        /// <summary>
        /// True when the action button should open the selected container instead of running an
        /// action; written by every button-layout routine and by GridSelectedItems, read by the
        /// click handler and by Validate, which skips validation while it is set.
        /// </summary>
        private bool _openFolderWorkSpace;

        /// <summary>
        /// Cleared and refilled by each ValidatePropertiesData run, in the order title, file type,
        /// then property rows; Validate shows the first entry with an error and the analytics call
        /// reports every entry with an error.
        /// </summary>
        private readonly List<FilePickerValidationResult> _validationResults = new List<FilePickerValidationResult>();

        /// <summary>
        /// Filled only on the first CopyOriginalProperties call, while it is still null; later
        /// calls leave it as it is. It holds the same row objects as the view model, not copies of
        /// them.
        /// </summary>
        private ObservableCollection<IFilePickerBottomBarPropertyModel> _originalProperties;
        /// <summary>
        /// Backing field for GridSelectedItems, the full multi-selection used to build the title
        /// text.
        /// </summary>
        private IFilePickerItem[] _gridSelectedItems;

        private const string _descriptionText = "Description";

        /// <summary>
        /// Resource keys handed to the view's SetOpenSaveDropDownButton, chosen by whether the
        /// button is enabled.
        /// </summary>
        private const string _dropDownButtonEnableStyle = "FilePickerBottomBarUserControlBaseweldaVoDropDownButtonEnabledStyle";
        private const string _dropDownButtonDisableStyle = "FilePickerBottomBarUserControlBaseweldaVoDropDownButtonDisabledStyle";

        /// <summary>
        /// Label style key given to every property row built by SetBottomBarPropertyModelItem.
        /// </summary>
        private const string _labelStyle = "FilePickerBottomBarUserControlPropertyLabelStyle";

        public string PresenterDocumentTitle
        {
            get => _bottomBarViewModel.DocumentTitle;
            set => _bottomBarViewModel.DocumentTitle = value;
        }

        /// <summary>
        /// Setting the list rebuilds the server combo: one model per URL with its position as
        /// AutomationId, and the position of the URL equal to current_server is selected. For
        /// servers [a, b, c] with current b the selected index becomes 1; when current_server
        /// matches none of them the previous selected index is left as it was.
        /// </summary>
        public IWFormServerList ServerList
        {
            get => _iWFormServerList;
            set
            {
                int recordIndex = -1;
                _iWFormServerList = value;

                if (value?.servers != null)
                {
                    var serversCollection = new ObservableCollection<BottomBarServerModel>();

                    for (int i = 0; i < value.servers.Length; i++)
                    {
                        serversCollection.Add(new BottomBarServerModel() { Url = value.servers[i], AutomationId = i.ToString() });

                        if (value.servers[i] == value.current_server)
                        {
                            recordIndex = i;
                        }
                    }

                    _bottomBarViewModel.ServerConnectionData = serversCollection;
                    SelectedServer = value.current_server;

                    if (recordIndex >= 0)
                    {
                        _bottomBarViewModel.ServerConnectionSelectedIndex = recordIndex;
                    }
                }
                else
                {
                    // Without a servers array the combo gets an empty collection and
                    // current_server is set to an empty string through SelectedServer, which
                    // writes into the list just stored.
                    var serversCollection = new ObservableCollection<BottomBarServerModel>();
                    _bottomBarViewModel.ServerConnectionData = serversCollection;
                    SelectedServer = "";
                }

                // In online modes the server combo is hidden when it would offer at most one
                // server; this class only ever hides it, so a later, longer list does not show it
                // again through this setter.
                if (FilePickerMode != DialogMode.OpenOffline && FilePickerMode != DialogMode.SaveOffline && _bottomBarViewModel.ServerConnectionData.Count <= 1)
                {
                    _bottomBarView.ServerConnectionVisibility = Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// Reads tolerate a missing list and return null; writes go straight to
        /// ServerList.current_server and need a list to be set.
        /// </summary>
        public string SelectedServer
        {
            get => ServerList?.current_server;
            set => ServerList.current_server = value;
        }

        /// <summary>
        /// Each action becomes a drop-down model whose Name is the action's Description and whose
        /// Value is its ID; a null collection leaves the drop-down empty, which SetDropDownButton
        /// treats as having no actions.
        /// </summary>
        public WActions Actions
        {
            get => _wActions;
            set
            {
                _wActions = value;

                if (value != null)
                {
                    var openOptionData = new ObservableCollection<BottomBarOpenOptionModel>();

                    foreach (WAction actionItem in value)
                    {
                        openOptionData.Add(new BottomBarOpenOptionModel() { Name = actionItem.Description, Value = actionItem.ID });
                    }

                    _bottomBarViewModel.ActionsData = openOptionData;
                }
                else
                {
                    var openOptionData = new ObservableCollection<BottomBarOpenOptionModel>();
                    _bottomBarViewModel.ActionsData = openOptionData;
                }
            }
        }
        /// <summary>
        /// A non-null default action is also handed to the view's SetOpenButtonDropDownFilter; a
        /// null one is stored without telling the view.
        /// </summary>
        public WAction DefaultAction
        {
            get => _defaulWAction;
            set
            {
                _defaulWAction = value;

                if(value != null)
                {
                    _bottomBarView.SetOpenButtonDropDownFilter(value);
                }
            }
        }

        /// <summary>
        /// Object types the user may pick in online modes; AllowSelectionType returns false for
        /// every type while this is null and ignores it altogether in offline modes.
        /// </summary>
        public WSTypes[] AllowSelectionTypes { get; set; }

        /// <summary>
        /// Result of the last Validate assignment that ran validation; it is reset to false at the
        /// start of each non-null assignment.
        /// </summary>
        public bool HasErrors { get; private set; }

        /// <summary>
        /// Changed properties reported by the new-profile dialog after it closes with OK; sent with
        /// the Optional Properties Updated analytics event.
        /// </summary>
        private List<weldaVo.iwFilePicker.ProfilePanel.FilePickerProfPropSegmentModel> _segmentOptPropUpdated = new List<weldaVo.iwFilePicker.ProfilePanel.FilePickerProfPropSegmentModel>();
        /// <summary>
        /// Missing required properties collected for analytics; cleared at the start of every
        /// Validate assignment, and each Track of the missing-properties event appends the current
        /// errors to it.
        /// </summary>
        private readonly List<weldaVo.iwFilePicker.ProfilePanel.FilePickerProfPropSegmentModel> _segmentErrProps = new List<weldaVo.iwFilePicker.ProfilePanel.FilePickerProfPropSegmentModel>();
        /// <summary>
        /// Assigning an error bar runs validation as a side effect. A null assignment clears the
        /// analytics list and returns, leaving HasErrors and the stored error bar untouched.
        /// Otherwise the bar's text is blanked and validation runs only in Save and SaveOffline
        /// modes while no container is about to be opened.
        /// </summary>
        public IFilePickerErrorBarPresenter Validate
        {
            get => _validateProperties;
            set
            {
                _segmentErrProps.Clear();

                if (value == null)
                {
                    return;
                }

                HasErrors = false;
                _validateProperties =  value;
                value.ErrorText = string.Empty;

                if (_openFolderWorkSpace)
                {
                    return;
                }

                if (_bottomBarViewModel.FilePickerMode != DialogMode.Save && _bottomBarViewModel.FilePickerMode != DialogMode.SaveOffline)
                {
                    return;
                }

                ValidatePropertiesData();

                // Results are in the order title, file type, property rows, so with both a missing
                // title and a missing author the bar shows the title message.
                FilePickerValidationResult filePickerValidationResult = _validationResults.Find((v) => v.HasError);

                if (filePickerValidationResult == null)
                {
                    return;
                }

                HasErrors = true;
                value.ErrorText = filePickerValidationResult.ErrorMessage;
                // Track reads _validationResults, so it has to come after ValidatePropertiesData.
                Track("Required Properties are Missing");
            }
        }
        /// <summary>
        /// Setting the location first copies the folder's default profile values into the document,
        /// in Save mode only, and then rebuilds the property rows from the document. Any exception
        /// in these steps is swallowed, so a failed lookup leaves the rows as far as they were
        /// built.
        /// </summary>
        public IFilePickerContainer Location
        {
            get => _setUpProperties;
            set
            {
                _setUpProperties = value;
                try
                {
                    if (_bottomBarViewModel.FilePickerMode == DialogMode.Save)
                    {
                        ApplyDefaultDocumentProfiles(value?.WObject, Document);
                    }

                    // Without a document the rows are left as they were.
                    if (Document == null)
                    {
                        return;
                    }

                    // In modes other than Save, SetPropertiesControls ignores the item passed here
                    // and only clears the rows and reruns the layout.
                    SetPropertiesControls(new CFilePickerDocument(ServerInstance, Document));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Title text of the document being saved; the getter returns an empty string when no view
        /// model exists and the setter turns null into an empty string.
        /// </summary>
        public string SaveFileName
        {
            get => _bottomBarViewModel == null ? "" : _bottomBarViewModel.DocumentTitle;
            set => _bottomBarViewModel.DocumentTitle = value ?? "";
        }

        /// <summary>
        /// Each filter becomes a combo model named by its Description with its FilterIndex as
        /// value; null empties the combo. The selected file type is tracked separately, by
        /// position, in SelectedFileTypeFilterIndex.
        /// </summary>
        public WSaveTypeFilters FileTypeFilters
        {
            get => _wSaveTypeFilters;
            set
            {
                _wSaveTypeFilters = value;

                if (value != null)
                {
                    var saveTypeFilterData = new ObservableCollection<BottomBarFileTypeModel>();

                    foreach (WSaveTypeFilter wFileType in value)
                    {
                        saveTypeFilterData.Add(new BottomBarFileTypeModel() { Name = wFileType.Description, Value = wFileType.FilterIndex });
                    }

                    _bottomBarViewModel.FileTypeData = saveTypeFilterData;
                }
                else
                {
                    var saveTypeFilterData = new ObservableCollection<BottomBarFileTypeModel>();
                    _bottomBarViewModel.FileTypeData = saveTypeFilterData;
                }
            }
        }
        /// <summary>
        /// Position in the file-type combo, not a FilterIndex value; -1 means nothing is selected,
        /// which validation reports as an error, and UpdateDocumentProperty stores the position as
        /// the document's native type index.
        /// </summary>
        public int SelectedFileTypeFilterIndex
        {
            get => _bottomBarViewModel.FileTypeSelectedIndex;
            set => _bottomBarViewModel.FileTypeSelectedIndex = value;
        }

        /// <summary>
        /// The first non-null document assigned is cloned into OriginalWDocument; later assignments
        /// keep that snapshot until OriginalWDocument is cleared, and assigning null clears both.
        /// Setting A and then B leaves a clone of A as the original with B current.
        /// </summary>
        public IWDocument Document
        {
            get => _wDocument;
            set
            {
                if (OriginalWDocument == null && value != null)
                {
                    OriginalWDocument = value.Clone();
                }

                _wDocument = value;

                if (_wDocument == null)
                {
                    OriginalWDocument = null;
                }
            }
        }

        /// <summary>
        /// Snapshot of the document as first assigned; ServerInstance sets it to null before
        /// creating a new document so the new one is snapshotted instead.
        /// </summary>
        public IWDocument OriginalWDocument { get; set; }

        /// <summary>
        /// The item is held only while the button layout is recomputed; the setter clears it
        /// afterwards, so the getter returns null and IsGridRecordSelected is false outside that
        /// call.
        /// </summary>
        public IFilePickerItem GridSelectedItem
        {
            get => _gridSelectedItem;
            set
            {
                _gridSelectedItem = value;
                SetControlsViewOnNavigationChange();
                _gridSelectedItem = null;
            }
        }

        /// <summary>
        /// Reads fall back to Open if no view model exists; writes rerun the whole control layout
        /// for the new mode, whereas SetFilePickerMode changes the mode alone.
        /// </summary>
        public DialogMode FilePickerMode
        {
            get => _bottomBarViewModel?.FilePickerMode ?? DialogMode.Open;
            set
            {
                _bottomBarViewModel.FilePickerMode = value;
                SetControlsViewOnDialogModeChange(value);
            }
        }

        public string ActionButtonText
        {
            get => _bottomBarViewModel.SaveOpenDropDownButtonText;
            set => _bottomBarViewModel.SaveOpenDropDownButtonText = value;
        }

        /// <summary>
        /// Returns the view model's current collection; SetUpRequiredPropertiesControls replaces
        /// that collection, so a reference taken earlier stops tracking the rows shown.
        /// </summary>
        public ObservableCollection<IFilePickerBottomBarPropertyModel> PropertyData => _bottomBarViewModel.PropertiesData;

        /// <summary>
        /// Three-state: null while a server switch is being checked, then the result of
        /// TryGetServerByName.
        /// </summary>
        public bool? IsServerConnected
        {
            get => _bottomBarViewModel?.IsServerConnected;
            set
            {
                if (_bottomBarViewModel != null)
                {
                    _bottomBarViewModel.IsServerConnected = value;
                }
            }
        }

        /// <summary>
        /// True when an item is selected, except when it is the location itself: an item with the
        /// same object type and ID as the location counts as not selected. For a location folder
        /// with ID 7 and a selected folder with ID 7 this gives false; a selected item without a
        /// WObject counts as selected.
        /// </summary>
        public bool IsGridRecordSelected
        {
            get
            {
                if (_gridSelectedItem == null)
                {
                    return false;
                }

                if (_gridSelectedItem.WObject != null)
                {
                    if (Location?.WObject != null && _gridSelectedItem.WObject.ObjectType == Location.WObject.ObjectType)
                    {
                        return _gridSelectedItem.WObject.ID != Location.WObject.ID;
                    }
                }

                return true;
            }
        }
        
        /// <summary>
        /// The open and browse layout routines read its ObjectType only after checking
        /// IsGridRecordSelected; the save layout switches on it directly, where null matches no
        /// case.
        /// </summary>
        public IWObject SelectedGridRecordIWObject
        {
            get
            {
                if (!IsGridRecordSelected)
                {
                    return null;
                }

                return GridSelectedItem.WObject;
            }
        }
        
        public bool AreInsideLocation => Location?.WObject != null;
        
        /// <summary>
        /// In Save and SaveOffline modes assigning a server replaces the document with a new
        /// placeholder (ID new, the server's display name, public default security and full access
        /// rights) wrapped for that server. OriginalWDocument is cleared first so the Document
        /// setter snapshots the new placeholder.
        /// </summary>
        public IWWeldaVoServer ServerInstance
        {
            get => _serverInstance;
            set
            {
                _serverInstance = value;

                if (!SaveMode())
                {
                    return;
                }

                if (_serverInstance == null)
                {
                    return;
                }

                OriginalWDocument = null;
                Document = new WDocumentWrapper(
                    new WDocument() 
                    {
                        ID = "new",
                        ServerName = ServerInstance.Display_name,
                        DefaultSecurity = "public", 
                        EffectiveRights = WSAccessRights.full_access
                    }, ServerInstance);
            }
        }

        /// <summary>
        /// Written only by SetDropDownButton, so it reflects the last layout pass.
        /// </summary>
        public bool IsSaveOpenButtonEnabled { get; private set; } = false;

        /// <summary>
        /// Mirrors the button text in the view model, or an empty string without one.
        /// </summary>
        public string SaveOpenButtonText => _bottomBarViewModel == null ? "" : _bottomBarViewModel.SaveOpenDropDownButtonText;

        /// <summary>
        /// Acts only while the read-only title label is shown (open and browse layouts): the title
        /// becomes the names of the selected documents and emails, each in double quotes and
        /// separated by spaces, with containers skipped. Two documents give "a.docx" "b.pdf"; a
        /// single name has its quotes stripped and shows as a.docx.
        /// </summary>
        public IFilePickerItem[] GridSelectedItems
        {
            get => _gridSelectedItems;
            set
            {
                _gridSelectedItems = value;

                if (_bottomBarViewModel == null || _bottomBarViewModel.DocTitleLabelVisibility != Visibility.Visible)
                {
                    return;
                }

                // The title is blanked before the checks below, so an empty selection leaves an
                // empty title and also leaves _openFolderWorkSpace as it was.
                _bottomBarViewModel.DocumentTitle = "";
                
                if (_gridSelectedItems == null || _gridSelectedItems.Length == 0)
                {
                    return;
                }
                
                int countNames = 0;
                StringBuilder stringBuilder = new StringBuilder("");
                
                foreach (var filePickerItem in _gridSelectedItems)
                {
                    string name = GetWObjectNameExtension(filePickerItem);
                    
                    if(name != "")
                    {
                        if (stringBuilder.ToString() == "")
                        {
                            stringBuilder.Append("\"" + name + "\"");
                        }
                        else
                        {
                            stringBuilder.Append(" \"" + name + "\"");
                        }
                        countNames++;
                    }
                }

                // Replace removes every double quote in the text, including any that were part of
                // the single name.
                if (countNames == 1)
                {
                    stringBuilder.Replace("\"", "");
                }
                
                _bottomBarViewModel.DocumentTitle = stringBuilder.ToString();
                // True only when every selected item is a container, which makes the action button
                // open it.
                _openFolderWorkSpace = IsOnlyContainerSelected(_gridSelectedItems);
            }
        }
        
        /// <summary>
        /// Raised with the URL now in effect, which after a failed connection is the previously
        /// shown server's.
        /// </summary>
        public event EventHandler<string> ServerConnectionSelectionChanged;
        /// <summary>
        /// Raised with the chosen action, either from the drop-down or from a plain click in open
        /// and save modes.
        /// </summary>
        public event EventHandler<WAction> ActionSelected;
        /// <summary>
        /// Raised after the view loads and the server selection has been reapplied.
        /// </summary>
        public event EventHandler BottomBarLoaded;
        public event EventHandler CancelClicked;

        /// <summary>
        /// Raised instead of ActionSelected when the selection is a container to open; carries
        /// DefaultAction, which may be null.
        /// </summary>
        public event EventHandler<WAction> OpenWorkSpaceFolder;

        /// <summary>
        /// The form type picks the dialog mode (Open, Open offline, Save, Save offline or Browse);
        /// any other value throws ArgumentOutOfRangeException. The layout is applied before the
        /// view handlers are attached and before the view model becomes the DataContext.
        /// </summary>
        protected FilePickerBottomBarPresenter(IFilePickerBottomBarView BottomBarView, IWEnumFormType formType)
        {
            _bottomBarView = BottomBarView ?? throw new ArgumentNullException("BottomBarView");

            _bottomBarViewModel = BottomBarViewModel.CreateInstance();
            _bottomBarViewModel.FilePickerMode = DialogMode.Open;

            switch (formType)
            {
                case IWEnumFormType.FormType_Open:
                    _bottomBarViewModel.FilePickerMode = DialogMode.Open;
                    break;
                case IWEnumFormType.FormType_Open_Offline:
                    _bottomBarViewModel.FilePickerMode = DialogMode.OpenOffline;
                    break;
                case IWEnumFormType.FormType_Save:
                    _bottomBarViewModel.FilePickerMode = DialogMode.Save;
                    break;
                case IWEnumFormType.FormType_Save_Offline:
                    _bottomBarViewModel.FilePickerMode = DialogMode.SaveOffline;
                    break;
                case IWEnumFormType.FormType_Browse:
                    _bottomBarViewModel.FilePickerMode = DialogMode.Browse;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(formType), formType, null);
            }
                        
            // At this point there is no location or selection, so every mode ends with a disabled
            // action button.
            SetControlsViewOnDialogModeChange(_bottomBarViewModel.FilePickerMode);
            
            // Offline modes never show the server combo; the ServerList setter hides it in online
            // modes only when it has at most one entry.
            if (formType == IWEnumFormType.FormType_Save_Offline || formType == IWEnumFormType.FormType_Open_Offline)
            {
                _bottomBarView.ServerConnectionVisibility = Visibility.Hidden;
            }

            // Every handler attached here is detached in UnregisterEventHandlers; adding one means
            // adding it there as well.
            _bottomBarView.BottomBar_Loaded += BottomBarPresenter_Loaded;
            _bottomBarView.BottomBar_ServerSelectionChanged += BottomBarPresenter_ServerSelectionChanged;
            _bottomBarView.BottomBar_OpenPropertiesClicked += BottomBarPresenter_OpenPropertiesClicked;
            _bottomBarView.BottomBar_OpenSaveClicked += BottomBarPresenter_OpenSaveClicked;
            _bottomBarView.BottomBar_CancelClicked += BottomBarPresenter_CancelClicked;
            _bottomBarView.OpenOptionSelected += OnOpenOptionSelected;
            _bottomBarView.BottomBar_weldaVoComboBoxSelectionChanged += BottomBarPresenter_weldaVoComboBoxSelectionChanged;
            _bottomBarView.BottomBar_weldaVoComboBoxweldaVoTextChanged += BottomBarPresenter_weldaVoComboBoxweldaVoTextChanged;
            _bottomBarView.BottomBar_weldaVoComboBoxDropDownClosed += BottomBar_weldaVoComboBoxDropDownClosed;
            _bottomBarView.BottomBar_weldaVoTextBoxTextChanged += BottomBarPresenter_weldaVoTextBoxTextChanged;
            _bottomBarView.BottomBar_weldaVoCheckBoxChecked += BottomBarPresenter_weldaVoCheckBoxChecked;
            _bottomBarView.BottomBar_weldaVoCheckBoxUnChecked += BottomBarPresenter_weldaVoCheckBoxUnChecked;
            _bottomBarView.BottomBar_DatePickerSelectedDateChanged += BottomBarPresenter_DatePickerSelectedDateChanged;
            _bottomBarView.BottomBar_weldaVoComboBoxGotFocus += BottomBarPresenter_weldaVoComboBoxGotFocus;
            _bottomBarView.ViewDataContext = _bottomBarViewModel;
        }

        /// <summary>
        /// After loading, the combo index is set again to the entry whose URL equals
        /// current_server; a null, empty or whitespace current_server leaves the selection alone.
        /// </summary>
        private void BottomBarPresenter_Loaded(object sender, RoutedEventArgs e)
        {
            if (ServerList?.current_server != null
                && ServerList.current_server.Trim() != string.Empty)
            {
                for (int i = 0; i < _bottomBarViewModel.ServerConnectionData.Count; i++)
                {

                    if (ServerList.current_server == _bottomBarViewModel.ServerConnectionData[i].Url)
                    {
                        _bottomBarViewModel.ServerConnectionSelectedIndex = i;
                        break;
                    }
                }
            }

            BottomBarLoaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Checks the newly chosen server and, if it cannot be found, puts the combo back on the
        /// previously shown entry. IsServerConnected is null while checking, then true or false.
        /// </summary>
        private void BottomBarPresenter_ServerSelectionChanged(object sender, RoutedEventArgs e)
        {
            string url = string.Empty;
            lordeTo.ComboBox.weldaVoComboBox comboBox = null;
            string previousServerURL = string.Empty;

            IsServerConnected = null;

            // Only a server combo with a BottomBarServerModel selected supplies a URL; any other
            // source leaves the URL empty and no combo to restore.
            if (e.Source is lordeTo.ComboBox.weldaVoComboBox serverComboBox)
            {
                if (((Selector)serverComboBox).SelectedValue is BottomBarServerModel selectedValue)
                {
                    url = selectedValue.Url;
                    comboBox = serverComboBox;
                    // The combo's Text is taken as the URL shown before this change and serves as
                    // the fallback.
                    previousServerURL = serverComboBox.Text;
                }
            }

            IWFormServer selectedServer;
            // The result becomes the connection state shown by the view; selectedServer itself is
            // not used further here.
            IsServerConnected = ServerList.TryGetServerByName(url, null, out selectedServer);

            // On failure the combo is set back to the item whose Url equals the earlier text, the
            // connection state is rechecked for that URL, and listeners get that URL; the Server
            // Updated analytics event is not sent in this case.
            if (IsServerConnected == false && comboBox != null)
            {
                ((Selector)comboBox).SelectedValue = GetPreviousSelectedItem(comboBox, previousServerURL);

                IsServerConnected = ServerList.TryGetServerByName(previousServerURL, null, out selectedServer);
                ServerConnectionSelectionChanged?.Invoke(this, previousServerURL);
                return;
            }

            ServerConnectionSelectionChanged?.Invoke(this, url);
            Track("Server Updated");
        }

        /// <summary>
        /// Linear search of the combo's items for the first server model with that exact URL; null
        /// when none matches, which clears the combo's selection when assigned.
        /// </summary>
        private static BottomBarServerModel GetPreviousSelectedItem(lordeTo.ComboBox.weldaVoComboBox comboBox, string previousServerURL)
        {
            foreach (var itemBoxItem in comboBox.Items)
            {
                if (!(itemBoxItem is BottomBarServerModel item))
                {
                    continue;
                }
                
                if (item.Url == previousServerURL)
                {
                    return item;
                }
            }

            return null;
        }
        
        /// <summary>
        /// A drop-down choice relabels the action button and raises ActionSelected with a new
        /// WAction built from the option's Name and Value, not with an entry taken from Actions.
        /// The cast ties this to the concrete FilePickerBottomBar view.
        /// </summary>
        private void OnOpenOptionSelected(IFilePickerBottomBarOpenOptionModel openOptionModel)
        {
            if (openOptionModel == null)
            {
                return;
            }

            ((FilePickerBottomBar)_bottomBarView).FilePickerBottomBarUserControlweldaVoButtonSaveOpenButton.weldaVoDropDownButtonLabel = openOptionModel.Name;
            ActionSelected?.Invoke(this, new WAction(openOptionModel.Name, openOptionModel.Value));
        }

        /// <summary>
        /// On focus the combo's list is reloaded with every entry (query *) while the current
        /// choice stays selected. The row's focus flag is raised meanwhile so that a selection
        /// change handled during the reload does not reload the Custom2 or Custom30 child list in
        /// ProfileCustom1To30Custom1_weldaVoComboBoxSelectionChanged. This handler uses
        /// OriginalSource where the others use Source.
        /// </summary>
        private void BottomBarPresenter_weldaVoComboBoxGotFocus(object sender, RoutedEventArgs e)
        {
            if (!(e.OriginalSource is lordeTo.ComboBox.weldaVoComboBox comboBox))
            {
                return;
            }

            // Rows are found by the control's Name, which has to equal a WSProfileAttributeID enum
            // name; an unknown name gives null and the event is ignored, as it is without a REST
            // agency.
            IFilePickerBottomBarPropertyModel propertyDataItem = GetPropertiesDataRecord(((FrameworkElement)comboBox).Name);

            if (propertyDataItem == null || ServerInstance?.RestAgency == null)
            {
                return;
            }

            propertyDataItem.TempControlSelectedValue = ((Selector)comboBox).SelectedValue;
            propertyDataItem.IsControlGotOnFocusSetUp = true;
            PopulateProfileItemsSourceOnFocus(comboBox, propertyDataItem);
            propertyDataItem.TempControlSelectedValue = null;
            propertyDataItem.IsControlGotOnFocusSetUp = false;
        }

        /// <summary>
        /// Routes a combo pick to the handler for its attribute. A class pick is ignored in
        /// SaveOffline, where the class is fixed; every listed custom attribute, Custom2 and
        /// Custom30 included, goes to the shared custom handler.
        /// </summary>
        private void BottomBarPresenter_weldaVoComboBoxSelectionChanged(object sender, RoutedEventArgs e)
        {
            if (!(e.Source is lordeTo.ComboBox.weldaVoComboBox comboBox))
            {
                return;
            }

            IFilePickerBottomBarPropertyModel propertyDataItem = GetPropertiesDataRecord(((FrameworkElement)comboBox).Name);

            if (propertyDataItem == null || ServerInstance?.RestAgency == null)
            {
                return;
            }

            // Index into PropertiesData, or -1 when the row is missing; the author and class
            // handlers return on -1.
            int propertyDataItemIndex = GetPropertiesDataRecordIndex(propertyDataItem.ProfileAttributeId);
            switch (propertyDataItem.ProfileAttributeId)
            {
                case WSProfileAttributeID.imProfileAuthor:
                    OnProfileAuthorSelectionChanged(propertyDataItemIndex, ((Selector)comboBox).SelectedItem);
                    break;
                
                case WSProfileAttributeID.imProfileClass:
                    if (FilePickerMode != DialogMode.SaveOffline)
                    {
                        OnProfileClassSelectionChanged(propertyDataItemIndex, ((Selector)comboBox).SelectedValue);
                    }
                    break;
                
                case WSProfileAttributeID.imProfileSubClass:
                    ProfileSubClass_weldaVoComboBoxSelectionChanged(propertyDataItemIndex, ((Selector)comboBox).SelectedValue);
                    break;
                
                case WSProfileAttributeID.imProfileCustom1:
                case WSProfileAttributeID.imProfileCustom3:
                case WSProfileAttributeID.imProfileCustom4:
                case WSProfileAttributeID.imProfileCustom5:
                case WSProfileAttributeID.imProfileCustom6:
                case WSProfileAttributeID.imProfileCustom7:
                case WSProfileAttributeID.imProfileCustom8:
                case WSProfileAttributeID.imProfileCustom9:
                case WSProfileAttributeID.imProfileCustom10:
                case WSProfileAttributeID.imProfileCustom11:
                case WSProfileAttributeID.imProfileCustom12:
                case WSProfileAttributeID.imProfileCustom2:
                case WSProfileAttributeID.imProfileCustom29:
                case WSProfileAttributeID.imProfileCustom30:
                    ProfileCustom1To30_weldaVoComboBoxSelectionChanged(propertyDataItem.ProfileAttributeId, propertyDataItemIndex,((Selector)comboBox).SelectedValue, comboBox);
                    break;
            }
        }

        /// <summary>
        /// Runs the lookup for a combo whose text changed, unless the change came from a
        /// programmatic selection. Author, class and subclass use their dedicated flag fields;
        /// Custom2 and Custom30 are looked up with their parent's value (Custom1 and Custom29) as
        /// alias; the other listed customs use the plain custom lookup.
        /// </summary>
        private void BottomBarPresenter_weldaVoComboBoxweldaVoTextChanged(object sender, RoutedEventArgs e)
        {
            if (!(e.Source is lordeTo.ComboBox.weldaVoComboBox comboBox))
            {
                return;
            }

            IFilePickerBottomBarPropertyModel propertyDataItem = GetPropertiesDataRecord(((FrameworkElement)comboBox).Name);

            if (propertyDataItem == null || ServerInstance?.RestAgency == null)
            {
                return;
            }
            
            // Null when the attribute is not supported; the custom lookups read its
            // CustomAttributeType.
            IFilePickerBottomBarAttributeModel supportedAttribute = GetSupportedAttribute(propertyDataItem.ProfileAttributeId);
            int propertyDataItemIndex = GetPropertiesDataRecordIndex(propertyDataItem.ProfileAttributeId);
            switch (propertyDataItem.ProfileAttributeId)
            {
                case WSProfileAttributeID.imProfileAuthor:
                    PopulateProfileItemsSource(comboBox, propertyDataItem.ProfileAttributeId, propertyDataItemIndex, ref _authorInitialSelectedValue, ref _authorSelectedValue);
                    break;
                
                case WSProfileAttributeID.imProfileClass:
                    PopulateProfileItemsSource(comboBox, propertyDataItem.ProfileAttributeId, propertyDataItemIndex, ref _classInitialSelectedValue, ref _classUserSelectedValue);
                    break;
                
                case WSProfileAttributeID.imProfileSubClass:
                    PopulateProfileItemsSource(comboBox, propertyDataItem.ProfileAttributeId, propertyDataItemIndex, ref _subClassInitialSelectedValue, ref _subClassUserSelectedValue);
                    break;
                
                case WSProfileAttributeID.imProfileCustom1:
                case WSProfileAttributeID.imProfileCustom3:
                case WSProfileAttributeID.imProfileCustom4:
                case WSProfileAttributeID.imProfileCustom5:
                case WSProfileAttributeID.imProfileCustom6:
                case WSProfileAttributeID.imProfileCustom7:
                case WSProfileAttributeID.imProfileCustom8:
                case WSProfileAttributeID.imProfileCustom9:
                case WSProfileAttributeID.imProfileCustom10:
                case WSProfileAttributeID.imProfileCustom11:
                case WSProfileAttributeID.imProfileCustom12:
                case WSProfileAttributeID.imProfileCustom29:
                    PopulateCustomPropertyItemsSource(comboBox, propertyDataItem.ProfileAttributeId, propertyDataItemIndex, supportedAttribute);
                    break;
                
                case WSProfileAttributeID.imProfileCustom2:
                    PopulateCustomPropertyItemsSourceWithAlias(comboBox, propertyDataItem.ProfileAttributeId, WSProfileAttributeID.imProfileCustom1, propertyDataItemIndex, supportedAttribute, ref _custom2InitialSelectedValue, ref _custom2UserSelectedValue);
                    break;
                
                case WSProfileAttributeID.imProfileCustom30:
                    PopulateCustomPropertyItemsSourceWithAlias(comboBox, propertyDataItem.ProfileAttributeId, WSProfileAttributeID.imProfileCustom29, propertyDataItemIndex, supportedAttribute, ref _custom30InitialSelectedValue, ref _custom30UserSelectedValue);
                    break;
            }
        }

        /// <summary>
        /// Empty text is sent as the wildcard *, so clearing the box lists every entry; subclass
        /// lookups are narrowed by the selected class's Id and Custom2/Custom30 lookups by the
        /// parent attribute's Name.
        /// </summary>
        private void PopulateProfileItemsSource(lordeTo.ComboBox.weldaVoComboBox comboBox, WSProfileAttributeID wsProfileAttributeId)
        {
            string queryText = string.IsNullOrEmpty(comboBox.Text) ? ("*") : (comboBox.Text);
            comboBox.ItemsSource = (IEnumerable)GetBottomBarPropertyDropDownData(queryText, wsProfileAttributeId, ServerInstance.RestAgency, GetParentId(wsProfileAttributeId), GetCustomAttributeType(wsProfileAttributeId), GetParentAlias(wsProfileAttributeId));
        }

        /// <summary>
        /// Decision table on (user flag, initial flag): (true, false) consumes the user flag and
        /// looks up only while the row has no value; (false, false) always looks up; any case with
        /// the initial flag set clears it without a lookup. So after setup sets the initial flag
        /// and selects a value, a following text change only clears the flag, and the next one
        /// triggers a lookup with the typed text.
        /// </summary>
        private void PopulateProfileItemsSource(lordeTo.ComboBox.weldaVoComboBox source, WSProfileAttributeID wsProfileAttributeId, int propertyDataRecordIndex, ref bool initialSelectedValue, ref bool selectedValue)
        {
            if (selectedValue == true && initialSelectedValue == false)
            {
                selectedValue = false;

                if (propertyDataRecordIndex < 0)
                {
                    return;
                }

                if (_bottomBarViewModel.PropertiesData[propertyDataRecordIndex].ControlSelectedValue != null)
                {
                    return;
                }

                PopulateProfileItemsSource(source, wsProfileAttributeId);
            }
            else if (selectedValue == false && initialSelectedValue == false)
            {
                PopulateProfileItemsSource(source, wsProfileAttributeId);
            }
            else
            {
                initialSelectedValue = false;
            }
        }

        /// <summary>
        /// Fills the list with every entry and keeps the previous choice selected; a null lookup
        /// result gives an empty list. When the previous choice is missing from the results it is
        /// inserted at the top. For results [A, B] and previous C the list becomes [C, A, B] with
        /// index 0; with previous B the index is 1.
        /// </summary>
        private void PopulateProfileItemsSourceOnFocus(lordeTo.ComboBox.weldaVoComboBox comboBox, IFilePickerBottomBarPropertyModel filePickerBottomBarPropertyModel)
        {
            string queryText = "*";
            List<object> sourceList = new List<object>();
            // A lookup that returns null, as Custom2 and Custom30 do without a parent alias, adds
            // nothing, so the list is empty as on the other lookup paths.
            sourceList.AddRange((IEnumerable<object>)GetBottomBarPropertyDropDownData(queryText, filePickerBottomBarPropertyModel.ProfileAttributeId, ServerInstance.RestAgency, GetParentId(filePickerBottomBarPropertyModel.ProfileAttributeId), GetCustomAttributeType(filePickerBottomBarPropertyModel.ProfileAttributeId), GetParentAlias(filePickerBottomBarPropertyModel.ProfileAttributeId)) ?? Array.Empty<object>());

            // With nothing selected before the focus, the list is set without selecting anything.
            if (filePickerBottomBarPropertyModel.TempControlSelectedValue == null)
            {
                comboBox.ItemsSource = sourceList.ToArray();
                return;
            }
            
            int tempControlSelectedValueRecordIndex = GetItemsSourceRecordIndex(sourceList, filePickerBottomBarPropertyModel.TempControlSelectedValue);
            
            if (tempControlSelectedValueRecordIndex < 0)
            {
                // Reformats the stored choice's display text the same way FormatPropertyResult
                // treats fetched records before it joins them.
                FormatPropertyRecord(filePickerBottomBarPropertyModel.TempControlSelectedValue);
                sourceList.Insert(0, filePickerBottomBarPropertyModel.TempControlSelectedValue);
            }
            
            comboBox.ItemsSource = sourceList.ToArray();
            
            if (tempControlSelectedValueRecordIndex < 0)
            {
                tempControlSelectedValueRecordIndex = 0;
            }
            
            comboBox.SelectedIndex = tempControlSelectedValueRecordIndex;
        }

        /// <summary>
        /// Only subclass lookups have a parent: the Id of the class currently selected in the class
        /// row. Any other attribute, a missing class row, a non-class value or an empty Id give
        /// null.
        /// </summary>
        private string GetParentId(WSProfileAttributeID wSProfileAttributeID)
        {
            if (wSProfileAttributeID == WSProfileAttributeID.imProfileSubClass)
            {
                IFilePickerBottomBarPropertyModel controlSelectedValue = GetPropertiesDataRecord(WSProfileAttributeID.imProfileClass);
                
                if (!(controlSelectedValue?.ControlSelectedValue is IWDocumentClass controlSelectedClass) || string.IsNullOrEmpty(controlSelectedClass.Id))
                {
                    return null;
                }   
                
                return controlSelectedClass.Id;
            }

            return null;
        }

        /// <summary>
        /// Custom attribute type from the supported-attribute table, or null for unsupported
        /// attributes; GetBottomBarCustomPropertyDropDownData returns null without one.
        /// </summary>
        private object GetCustomAttributeType(WSProfileAttributeID wSProfileAttributeID)
        {
            IFilePickerBottomBarAttributeModel supportedAttribute = GetSupportedAttribute(wSProfileAttributeID);
            
            if (supportedAttribute == null)
            {
                return null;
            }

            return supportedAttribute.CustomAttributeType;
        }

        /// <summary>
        /// Custom2 depends on Custom1 and Custom30 on Custom29: the alias is the Name of the custom
        /// attribute selected in the parent row. Any other attribute, or a parent without an
        /// IWCustomAttribute value or with an empty Name, gives null, and Custom2/Custom30 lookups
        /// then return null.
        /// </summary>
        private string GetParentAlias(WSProfileAttributeID wSProfileAttributeID)
        {
            IFilePickerBottomBarPropertyModel controlSelectedValue = null;
            switch (wSProfileAttributeID)
            {
                case WSProfileAttributeID.imProfileCustom2:
                    controlSelectedValue = GetPropertiesDataRecord(WSProfileAttributeID.imProfileCustom1);
                    break;
                case WSProfileAttributeID.imProfileCustom30:
                    controlSelectedValue = GetPropertiesDataRecord(WSProfileAttributeID.imProfileCustom29);
                    break;
            }
            if (!(controlSelectedValue?.ControlSelectedValue is IWCustomAttribute controlSelectedClass) || string.IsNullOrEmpty(controlSelectedClass.Name))
            {
                return null;
            }
            return controlSelectedClass.Name;
        }

        /// <summary>
        /// Same decision table as PopulateProfileItemsSource, but the flags are read and written
        /// through the per-attribute helpers instead of ref fields.
        /// </summary>
        private void PopulateCustomPropertyItemsSource(lordeTo.ComboBox.weldaVoComboBox comboBox, WSProfileAttributeID wsProfileAttributeId, int propertyDataRecordIndex,  IFilePickerBottomBarAttributeModel attributeRecord)
        {
            bool initialSelectedValue = GetIntitialSelectedValue(wsProfileAttributeId);
            bool selectedValue = GetUserSelectedValue(wsProfileAttributeId);

            if (initialSelectedValue == false && selectedValue == true)
            {
                SetUserSelectedValue(wsProfileAttributeId, false);

                if (propertyDataRecordIndex < 0)
                {
                    return;
                }

                if (_bottomBarViewModel.PropertiesData[propertyDataRecordIndex].ControlSelectedValue != null)
                {
                    return;
                }

                PopulateCustomPropertyItemsSource(comboBox, wsProfileAttributeId, attributeRecord);
            }
            else if (selectedValue == false && initialSelectedValue == false)
            {
                PopulateCustomPropertyItemsSource(comboBox, wsProfileAttributeId, attributeRecord);
            }
            else
            {
                SetInitialSelectedValue(wsProfileAttributeId, false);
            }
        }

        /// <summary>
        /// On cloud servers an empty box is sent as the wildcard *; on other servers it is sent as
        /// null, which GetBottomBarCustomPropertyDropDownData turns into a request without a query
        /// value. The attribute record must be non-null because its CustomAttributeType is read.
        /// </summary>
        private void PopulateCustomPropertyItemsSource(lordeTo.ComboBox.weldaVoComboBox comboBox, WSProfileAttributeID wsProfileAttributeId,  IFilePickerBottomBarAttributeModel attributeRecord)
        {
            string query = ServerInstance.CloudWeldaVo ? "*" : null;
            
            string queryText = !string.IsNullOrEmpty(comboBox.Text) ? (comboBox.Text) : query;

            comboBox.ItemsSource = (IEnumerable)GetBottomBarPropertyDropDownData(queryText,
                wsProfileAttributeId, ServerInstance.RestAgency, null,
                attributeRecord.CustomAttributeType, null);
        }

        /// <summary>
        /// Reads the parent row's selected Name first: Custom1 for Custom2 or Custom29 for
        /// Custom30. Without a parent row or an IWCustomAttribute value the alias stays empty and
        /// the lookup returns null, which empties the list. The flag handling matches
        /// PopulateProfileItemsSource.
        /// </summary>
        private void PopulateCustomPropertyItemsSourceWithAlias(lordeTo.ComboBox.weldaVoComboBox comboBox, WSProfileAttributeID wsProfileAttributeId, WSProfileAttributeID aliasProfileAttributeId, int propertyDataRecordIndex,  IFilePickerBottomBarAttributeModel attributeRecord, ref bool initialSelectedValue, ref bool selectedValue)
        {
            int parentCustom1Record = GetPropertiesDataRecordIndex(aliasProfileAttributeId);
            string parentAlias = string.Empty;
            if(parentCustom1Record >= 0)
            {
                if(_bottomBarViewModel.PropertiesData[parentCustom1Record].ControlSelectedValue is IWCustomAttribute)
                {
                    parentAlias = ((IWCustomAttribute)_bottomBarViewModel.PropertiesData[parentCustom1Record].ControlSelectedValue).Name;
                }
            }
           
            if (initialSelectedValue == false && selectedValue == true)
            {
                selectedValue = false;

                if (propertyDataRecordIndex < 0)
                {
                    return;
                }

                if (_bottomBarViewModel.PropertiesData[propertyDataRecordIndex].ControlSelectedValue != null)
                {
                    return;
                }

                PopulateCustomPropertyItemsSourceWithAlias(comboBox, wsProfileAttributeId, attributeRecord, parentAlias);
            }
            else if (selectedValue == false && initialSelectedValue == false)
            {
                PopulateCustomPropertyItemsSourceWithAlias(comboBox, wsProfileAttributeId, attributeRecord, parentAlias);
            }
            else
            {
                initialSelectedValue = false;
            }
        }

        /// <summary>
        /// Unlike the plain custom lookup, an empty box is always sent as the wildcard *; on
        /// non-cloud servers the lookup then sends no query value.
        /// </summary>
        private void PopulateCustomPropertyItemsSourceWithAlias(lordeTo.ComboBox.weldaVoComboBox comboBox, WSProfileAttributeID wsProfileAttributeId,  IFilePickerBottomBarAttributeModel attributeRecord, string parentAlias)
        {
            string queryText = string.IsNullOrEmpty(comboBox.Text) ? ("*") : (comboBox.Text);
            comboBox.ItemsSource = (IEnumerable)GetBottomBarPropertyDropDownData(queryText,
                wsProfileAttributeId, ServerInstance.RestAgency, null,
                attributeRecord.CustomAttributeType, parentAlias);
        }

        /// <summary>
        /// Ignored while the initial flag marks the selection as programmatic or the row is
        /// missing. Otherwise the row takes the new value, null included, and a picked IWUser is
        /// written to the document as its id, with its full_name in the author's description
        /// attribute when one is configured.
        /// </summary>
        private void OnProfileAuthorSelectionChanged(int propertyDataRecordIndex, object selectedValue)
        {
            if (_authorInitialSelectedValue)
            {
                return;
            }

            if (propertyDataRecordIndex < 0)
            {
                return;
            }

            _authorSelectedValue = true;

            _bottomBarViewModel.PropertiesData[propertyDataRecordIndex].ControlSelectedValue = selectedValue;

            if (!(selectedValue is IWUser selectedUser))
            {
                return;
            }

            Document.SetAttributeByID(WSProfileAttributeID.imProfileAuthor, selectedUser.id);
            UpdateDocComboBoxAttriDesc(WSProfileAttributeID.imProfileAuthor, selectedUser.full_name);
        }

        /// <summary>
        /// Stores a user pick in the class row, then rebuilds or removes the dependent rows based
        /// on what the row now holds; a programmatic selection keeps the row's existing value for
        /// that decision. A picked IWDocumentClass is written to the document as its Id with its
        /// Description.
        /// </summary>
        private void OnProfileClassSelectionChanged(int propertyDataRecordIndex, object selectedValue)
        {
            if (propertyDataRecordIndex < 0)
            {
                return;
            }

            IFilePickerBottomBarPropertyModel propertyDataItem = _bottomBarViewModel.PropertiesData[propertyDataRecordIndex];

            if (_classInitialSelectedValue == false)
            {
                _classUserSelectedValue = true;
                propertyDataItem.ControlSelectedValue = selectedValue;
            }

            // The subclass row, if any, is removed by both branches below, together with the rows
            // it required.
            IFilePickerBottomBarPropertyModel subClassPropertyDataItem = GetPropertiesDataRecord(WSProfileAttributeID.imProfileSubClass);
            
            if (propertyDataItem.ControlSelectedValue != null)
            {
                ProfileClassNotSeltValRecIdx_weldaVoComboBoxSelectionChanged(subClassPropertyDataItem, propertyDataRecordIndex);
            }
            else
            {
                ProfileClassSeltValRecIdx_weldaVoComboBoxSelectionChanged(subClassPropertyDataItem, propertyDataRecordIndex);
            }

            if (!(selectedValue is IWDocumentClass selectedClass))
            {
                return;
            }
            
            Document.SetAttributeByID(WSProfileAttributeID.imProfileClass, selectedClass.Id);
            UpdateDocComboBoxAttriDesc(WSProfileAttributeID.imProfileClass, selectedClass.Description);
        }

        /// <summary>
        /// For a selected class: removes the subclass row and the rows required by the subclass and
        /// by the class, then either adds a subclass row when the class requires a subclass or adds
        /// the class's own required rows. The class row is addressed by the index taken before the
        /// removals.
        /// </summary>
        private void ProfileClassNotSeltValRecIdx_weldaVoComboBoxSelectionChanged(IFilePickerBottomBarPropertyModel subClassPropertyDataItem, int propertyDataRecordIndex)
        {
            if (subClassPropertyDataItem != null)
            {
                foreach (WSProfileAttributeID requiredProperty in subClassPropertyDataItem.ControlRequiredProperties)
                {
                    RemovePropertyPropertyData(requiredProperty);
                }

                RemovePropertyPropertyData(WSProfileAttributeID.imProfileSubClass);
            }

            foreach (WSProfileAttributeID requiredProperty in _bottomBarViewModel.PropertiesData[propertyDataRecordIndex].ControlRequiredProperties)
            {
                RemovePropertyPropertyData(requiredProperty);
            }

            // A class that needs a subclass shows only the subclass row here; the class's other
            // required rows are not added on this branch.
            if (((IWDocumentClass)_bottomBarViewModel.PropertiesData[propertyDataRecordIndex].ControlSelectedValue).RequiredSubClass)
            {
                _bottomBarViewModel.PropertiesData[propertyDataRecordIndex].ControlRequiredProperties.Add(WSProfileAttributeID.imProfileSubClass);
                SetUpSubClassProperty(_bottomBarViewModel.PropertiesData[propertyDataRecordIndex].WObject,
                    ((IWDocumentClass)_bottomBarViewModel.PropertiesData[propertyDataRecordIndex].ControlSelectedValue).Id);
            }
            else
            {
                SetUpClassOrSubClassRequiredProperties(_bottomBarViewModel.PropertiesData[propertyDataRecordIndex]);
            }
        }
        
        /// <summary>
        /// For a cleared class: removes the subclass row with its required rows and the class's
        /// required rows, and empties both required-property lists.
        /// </summary>
        private void ProfileClassSeltValRecIdx_weldaVoComboBoxSelectionChanged(IFilePickerBottomBarPropertyModel subClassPropertyDataItem, int propertyDataRecordIndex)
        {
            if (subClassPropertyDataItem != null)
            {
                foreach (WSProfileAttributeID requiredProperty in subClassPropertyDataItem.ControlRequiredProperties)
                {
                    RemovePropertyPropertyData(requiredProperty);
                }

                subClassPropertyDataItem.ControlRequiredProperties.Clear();
                RemovePropertyPropertyData(WSProfileAttributeID.imProfileSubClass);
            }

            foreach (WSProfileAttributeID requiredProperty in _bottomBarViewModel.PropertiesData[propertyDataRecordIndex].ControlRequiredProperties)
            {
                RemovePropertyPropertyData(requiredProperty);
            }

            _bottomBarViewModel.PropertiesData[propertyDataRecordIndex].ControlRequiredProperties.Clear();
        }

        /// <summary>
        /// Stores a user pick in the subclass row; when the row then holds a value its required
        /// rows are removed and rebuilt from the subclass's RequiredFields and the row is set to
        /// the event's value, otherwise its required rows are only removed. A picked
        /// IWDocumentSubClass is written to the document as its Id with its Description.
        /// </summary>
        private void ProfileSubClass_weldaVoComboBoxSelectionChanged(int propertyDataRecordIndex, object selectedValue)
        {
            if (_subClassInitialSelectedValue == false)
            {
                _subClassUserSelectedValue = true;
                _bottomBarViewModel.PropertiesData[propertyDataRecordIndex].ControlSelectedValue = selectedValue;
            }

            if (_bottomBarViewModel.PropertiesData[propertyDataRecordIndex].ControlSelectedValue != null && propertyDataRecordIndex >= 0)
            {
                foreach (WSProfileAttributeID requiredProperty in _bottomBarViewModel.PropertiesData[propertyDataRecordIndex].ControlRequiredProperties)
                {
                    RemovePropertyPropertyData(requiredProperty);
                }
                SetUpClassOrSubClassRequiredProperties(_bottomBarViewModel.PropertiesData[propertyDataRecordIndex]);
                
                
                _bottomBarViewModel.PropertiesData[propertyDataRecordIndex].ControlSelectedValue = selectedValue;
            }
            else
            {
                foreach (WSProfileAttributeID requiredProperty in _bottomBarViewModel.PropertiesData[propertyDataRecordIndex].ControlRequiredProperties)
                {
                    RemovePropertyPropertyData(requiredProperty);
                }
            }
                
            if (!(selectedValue is IWDocumentSubClass selectedSubClass))
            {
                return;
            }

            Document.SetAttributeByID(WSProfileAttributeID.imProfileSubClass, selectedSubClass.Id);
            UpdateDocComboBoxAttriDesc(WSProfileAttributeID.imProfileSubClass, selectedSubClass.Description);
        }

        /// <summary>
        /// Shared handler for custom attribute combos. A user pick is stored and sets the user
        /// flag; for Custom1 and Custom29 the child list (Custom2 or Custom30) is then reloaded
        /// with the new parent alias, also after programmatic picks. A picked IWCustomAttribute is
        /// written to the document as its Name with its Description.
        /// </summary>
        private void ProfileCustom1To30_weldaVoComboBoxSelectionChanged(WSProfileAttributeID wSProfileAttributeID, int propertyDataRecordIndex, object selectedValue, object source)
        {
            bool IntitialSelectedValue = GetIntitialSelectedValue(wSProfileAttributeID);

            int customChildMataDataRecordIndex = -1;
            IFilePickerBottomBarAttributeModel customChildAttributeRecord = null;

            // Only Custom1 and Custom29 have a child; for other attributes the index stays -1 and
            // the record null, so the child reload returns early.
            switch (wSProfileAttributeID)
            {
                case WSProfileAttributeID.imProfileCustom1:
                    customChildMataDataRecordIndex = GetPropertiesDataRecordIndex(WSProfileAttributeID.imProfileCustom2);
                    customChildAttributeRecord = GetSupportedAttribute(WSProfileAttributeID.imProfileCustom2);
                    break;
                case WSProfileAttributeID.imProfileCustom29:
                    customChildMataDataRecordIndex = GetPropertiesDataRecordIndex(WSProfileAttributeID.imProfileCustom30);
                    customChildAttributeRecord = GetSupportedAttribute(WSProfileAttributeID.imProfileCustom30);
                    break;
            }

            // Programmatic selections keep the row's value and flags; only the child reload below
            // still runs for them.
            if (IntitialSelectedValue == false)
            {
                SetUserSelectedValue(wSProfileAttributeID, true);
                _bottomBarViewModel.PropertiesData[propertyDataRecordIndex].ControlSelectedValue = selectedValue;
                ProfileCustom1To30Custom2_weldaVoComboBoxSelectionChanged(wSProfileAttributeID, propertyDataRecordIndex, source);
            }

            // Runs after the row update so the child list is built from the value just stored.
            ProfileCustom1To30Custom1_weldaVoComboBoxSelectionChanged(wSProfileAttributeID, propertyDataRecordIndex, customChildMataDataRecordIndex, customChildAttributeRecord);

            if (!(selectedValue is IWCustomAttribute selectedCustomAttribute))
            {
                return;
            }

            Document.SetAttributeByID(wSProfileAttributeID, selectedCustomAttribute.Name);
            UpdateDocComboBoxAttriDesc(wSProfileAttributeID, selectedCustomAttribute.Description);
        }

        /// <summary>
        /// Applies to Custom2 only: when its row holds no value after the pick, the combo text is
        /// blanked; Custom30 has no such step.
        /// </summary>
        private void ProfileCustom1To30Custom2_weldaVoComboBoxSelectionChanged(WSProfileAttributeID wSProfileAttributeID, int propertyDataRecordIndex, object source)
        {
            if ((wSProfileAttributeID != WSProfileAttributeID.imProfileCustom2) || (propertyDataRecordIndex < 0))
            {
                return;
            }

            if (_bottomBarViewModel.PropertiesData[propertyDataRecordIndex].ControlSelectedValue == null)
            {
                //Clear Text
                if( source is lordeTo.ComboBox.weldaVoComboBox sourceComboBox)
                    sourceComboBox.Text = "";
            }
        }


        /// <summary>
        /// Reloads the child list from the parent row's value, without query text. A non-custom
        /// parent value leaves the child untouched. Skipped without a REST agency, while the
        /// parent's list is being reloaded on focus, or when the child row has no combo control.
        /// </summary>
        private void ProfileCustom1To30Custom1_weldaVoComboBoxSelectionChanged(WSProfileAttributeID wSProfileAttributeID, int propertyDataRecordIndex, int customChildPropertyDataRecordIndex, IFilePickerBottomBarAttributeModel customChildAttributeRecord)
        {
            if ( (wSProfileAttributeID != WSProfileAttributeID.imProfileCustom1 && wSProfileAttributeID != WSProfileAttributeID.imProfileCustom29) || (propertyDataRecordIndex < 0) || (customChildPropertyDataRecordIndex < 0) || (customChildAttributeRecord == null))
            {
                return;
            }

            if (ServerInstance == null || ServerInstance.RestAgency == null)
            {
                return;
            }

            if (_bottomBarViewModel.PropertiesData[propertyDataRecordIndex].IsControlGotOnFocusSetUp)
            {
                return;
            }
            
            if (!(_bottomBarViewModel.PropertiesData[customChildPropertyDataRecordIndex].PropertyControl is lordeTo.ComboBox.weldaVoComboBox customChildComboBoxControl))
            {
                return;
            }

            object controlSelectedValue = _bottomBarViewModel.PropertiesData[propertyDataRecordIndex].ControlSelectedValue;

            // An empty alias makes the custom lookup return null, so the child combo ends up with
            // no items.
            if (controlSelectedValue == null)
            {
                customChildComboBoxControl.ItemsSource = (IEnumerable)GetBottomBarPropertyDropDownData(null, _bottomBarViewModel.PropertiesData[customChildPropertyDataRecordIndex].ProfileAttributeId, ServerInstance.RestAgency, null, customChildAttributeRecord.CustomAttributeType, "");
                return;
            }

            if (!(controlSelectedValue is IWCustomAttribute selectedCustomAttribute))
            {
                return;
            }

            customChildComboBoxControl.ItemsSource = (IEnumerable)GetBottomBarPropertyDropDownData(null, _bottomBarViewModel.PropertiesData[customChildPropertyDataRecordIndex].ProfileAttributeId, ServerInstance.RestAgency, null, customChildAttributeRecord.CustomAttributeType, selectedCustomAttribute.Name);
        }

        /// <summary>
        /// A checkbox change is recorded in the row's ControlIsChecked; the value reaches the
        /// document only on Save or when the properties dialog opens, through
        /// UpdateDocPropAttrBoolean. The casts assume the concrete checkbox, row and view-model
        /// types.
        /// </summary>
        private void BottomBarPresenter_weldaVoCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            if (e.Source != null)
            {
                object propertyDataItem = GetPropertiesDataRecord(((FrameworkElement)((weldaVoCheckBox)e.Source)).Name);

                if (propertyDataItem != null)
                {
                    int propertyDataRecordIndex = GetPropertiesDataRecordIndex(((BottomBarPropertyModel)propertyDataItem).ProfileAttributeId);
                    if (propertyDataRecordIndex >= 0)
                    {
                        ((BottomBarViewModel)_bottomBarViewModel).PropertiesData[propertyDataRecordIndex].ControlIsChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of the checked handler, storing false.
        /// </summary>
        private void BottomBarPresenter_weldaVoCheckBoxUnChecked(object sender, RoutedEventArgs e)
        {
            if (e.Source != null)
            {
                object propertyDataItem = GetPropertiesDataRecord(((FrameworkElement)((weldaVoCheckBox)e.Source)).Name);

                if (propertyDataItem != null)
                {
                    int propertyDataRecordIndex = GetPropertiesDataRecordIndex(((BottomBarPropertyModel)propertyDataItem).ProfileAttributeId);
                    if (propertyDataRecordIndex >= 0)
                    {
                        ((BottomBarViewModel)_bottomBarViewModel).PropertiesData[propertyDataRecordIndex].ControlIsChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the picker's date, null when cleared, for UpdateDocPropAttrDate.
        /// </summary>
        private void BottomBarPresenter_DatePickerSelectedDateChanged(object sender, RoutedEventArgs e)
        {
            if (e.Source != null)
            {
                object propertyDataItem = GetPropertiesDataRecord(((DatePicker)e.Source).Name);

                if (propertyDataItem != null)
                {
                    int propertyDataRecordIndex = GetPropertiesDataRecordIndex(((BottomBarPropertyModel)propertyDataItem).ProfileAttributeId);
                    if (propertyDataRecordIndex >= 0)
                    {
                        ((BottomBarViewModel)_bottomBarViewModel).PropertiesData[propertyDataRecordIndex].ControlSelectedDate = ((DatePicker)e.Source).SelectedDate;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the box text for UpdateDocPropAttr; validation reads the control's text directly
        /// instead.
        /// </summary>
        private void BottomBarPresenter_weldaVoTextBoxTextChanged(object sender, RoutedEventArgs e)
        {
            if (e.Source != null)
            {
                object propertyDataItem = GetPropertiesDataRecord(((FrameworkElement)((weldaVoTextBox)e.Source)).Name);

                if (propertyDataItem != null)
                {
                    int propertyDataRecordIndex = GetPropertiesDataRecordIndex(((BottomBarPropertyModel)propertyDataItem).ProfileAttributeId);
                    if (propertyDataRecordIndex >= 0)
                    {
                        ((BottomBarViewModel)_bottomBarViewModel).PropertiesData[propertyDataRecordIndex].ControlText = ((TextBox)((weldaVoTextBox)e.Source)).Text;
                    }
                }
            }
        }

        /// <summary>
        /// Routes the main button by mode. When _openFolderWorkSpace is set every mode raises
        /// OpenWorkSpaceFolder. Otherwise Browse decides through ProcessBrowseActionEvent, open
        /// modes raise ActionSelected with DefaultAction, and save modes first write the rows into
        /// the document and then raise ActionSelected.
        /// </summary>
        private void BottomBarPresenter_OpenSaveClicked(object sender, RoutedEventArgs e)
        {
            switch (_bottomBarViewModel.FilePickerMode)
            {
                case DialogMode.Browse:
                    if (_openFolderWorkSpace)
                    {
                        OpenWorkSpaceFolder?.Invoke(this, DefaultAction ?? null);
                    }
                    else
                    {
                        ProcessBrowseActionEvent();
                    }
                    break;
                
                case DialogMode.Open:
                case DialogMode.OpenOffline:
                    if (_openFolderWorkSpace)
                    {
                        OpenWorkSpaceFolder?.Invoke(this, DefaultAction);
                    }
                    else
                    {
                        ActionSelected?.Invoke(this, DefaultAction);
                    }
                    break;
                
                case DialogMode.Save:
                case DialogMode.SaveOffline:
                    if (_openFolderWorkSpace)
                    {
                        OpenWorkSpaceFolder?.Invoke(this, DefaultAction);
                    }
                    else
                    {
                        UpdateDocumentProperty();
                        ActionSelected?.Invoke(this, DefaultAction);
                    }
                    break;
            }
        }

        /// <summary>
        /// Raised with null event arguments.
        /// </summary>
        private void BottomBarPresenter_CancelClicked(object sender, RoutedEventArgs e)
        {
            CancelClicked?.Invoke(this, null);
        }

        /// <summary>
        /// Only for a folder location: the rows are written into the document first so the dialog
        /// starts from them, and the dialog gets the distinct union of every row's
        /// required-property list. OK stores the changed properties, tracks them when there are any
        /// and rebuilds the rows; cancel only tracks. The dialog presenter is disposed at the end.
        /// </summary>
        private async void BottomBarPresenter_OpenPropertiesClicked(object sender, RoutedEventArgs e)
        {
            if (!(Location.WObject is IWFolder selectedFolder))
            {
                return;
            }

            UpdateDocumentProperty();
            INewProfileDialogView newProfileDialogView = NewProfileDialog.CreateInstance();
            INewProfileDialogPresenter newProfilePresenter = NewProfileDialogPresenter.CreateInstance(newProfileDialogView, FilePickerProfileDataService.Instance, FilePickerSecurityDataService.Instance);
            newProfilePresenter.Folder = selectedFolder;
            newProfilePresenter.Document = Document;
            newProfilePresenter.FileTypes = FileTypeFilters;
            newProfilePresenter.InitialRequiredFields = _bottomBarViewModel.PropertiesData.SelectMany(vm => vm.ControlRequiredProperties).Distinct().ToList();
            bool? dialogResult = await newProfilePresenter.ShowDialog(sender);

            if (dialogResult ?? false)
            {
                _segmentOptPropUpdated = newProfilePresenter.GetChangedPropertis();
                if (_segmentOptPropUpdated.Count > 0)
                {
                    Track("Optional Properties Updated");
                }
                // In Save mode a null item rebuilds the rows from Document; in the other modes it
                // clears them and reruns the layout.
                SetPropertiesControls(null);
            }
            else
            {
                Track("New Document Properties Dialog Cancelled");
            }

            newProfilePresenter.Dispose();
        }

        /// <summary>
        /// When a combo closes with a value selected its error mark is cleared. Without a value,
        /// subclass and custom combos are marked in error and their text cleared, while author and
        /// class are rebuilt and keyboard focus is cleared.
        /// </summary>
        private void BottomBar_weldaVoComboBoxDropDownClosed(object sender, RoutedEventArgs e)
        {
            if (e.Source == null)
            {
                return;
            }

            if (ServerInstance == null || ServerInstance.RestAgency == null)
            {
                return;
            }
            
            IFilePickerBottomBarPropertyModel propertyDataItem = GetPropertiesDataRecord(((FrameworkElement)((weldaVoComboBox)e.Source)).Name);
            
            if (propertyDataItem == null)
            {
                return;
            }
            
            if (propertyDataItem.ControlSelectedValue != null)
            {
                if (((weldaVoComboBox)propertyDataItem.PropertyControl).weldaVoHasError)
                {
                    ((weldaVoComboBox)propertyDataItem.PropertyControl).weldaVoHasError = false;
                }

                return;
            }
            // Matched on the control Name, the enum name of the row's attribute; any combo not
            // listed, such as author and class, takes the default branch.
            switch (((FrameworkElement)(lordeTo.ComboBox.weldaVoComboBox)propertyDataItem.PropertyControl).Name)
            {
                case "imProfileSubClass":
                case "imProfileCustom10":
                case "imProfileCustom30":
                case "imProfileCustom11":
                case "imProfileCustom12":
                case "imProfileCustom29":
                case "imProfileCustom1":
                case "imProfileCustom2":
                case "imProfileCustom3":
                case "imProfileCustom4":
                case "imProfileCustom5":
                case "imProfileCustom6":
                case "imProfileCustom7":
                case "imProfileCustom8":
                case "imProfileCustom9":
                    ((weldaVoComboBox)propertyDataItem.PropertyControl).weldaVoHasError = true;
                    ((weldaVoComboBox)propertyDataItem.PropertyControl).Text = "";
                    break;
                default:
                    SetUpAuthorClassDropDownClosed(propertyDataItem);
                    Keyboard.ClearFocus();
                    break;
            }
        }

        /// <summary>
        /// Needs either a document or a location object. The rebuild reads values from the location
        /// when it is a plain folder (not a shortcut) and from Document otherwise; only the author
        /// and class rows are rebuilt, and an author empty on that object gets the current user
        /// merged ahead of the full list.
        /// </summary>
        private void SetUpAuthorClassDropDownClosed(IFilePickerBottomBarPropertyModel propertyDataRecord)
        {
            if (Document == null)
            {
                if (_setUpProperties == null || _setUpProperties.WObject == null)
                {
                    return;
                }
            }
            
            IWObject obj;
            if (_setUpProperties != null && _setUpProperties.WObject != null && _setUpProperties.WObject.ObjectType == WSTypes.WST_FOLDER)
            {
                obj = _setUpProperties.WObject;
            }
            else
            {
                obj = Document;
            }
            if (((FrameworkElement)(lordeTo.ComboBox.weldaVoComboBox)propertyDataRecord.PropertyControl).Name == "imProfileAuthor")
            {
                SetUpProfileAuthorProperty(obj, true);
            }
            else if (((FrameworkElement)(lordeTo.ComboBox.weldaVoComboBox)propertyDataRecord.PropertyControl).Name == "imProfileClass")
            {
                SetUpClassProperty(obj);
            }
        }

        /// <summary>
        /// Sets the action button's text, style and drop-down toggle. Without a drop-down the given
        /// text is used and the toggle hidden. With one, the toggle shows only for two or more
        /// actions, and the text comes from the default action, else the fallback text when there
        /// are no actions, else the action selected in the button, choosing the default action when
        /// none is selected.
        /// </summary>
        private void SetDropDownButton(bool displayDropDown, WAction defaultAction, string saveOpenText, bool isEnabled)
        {
            IsSaveOpenButtonEnabled = isEnabled;

            if (!displayDropDown)
            {
                _bottomBarViewModel.DropDownButtonSeparatorVisibility = Visibility.Collapsed;
                _bottomBarViewModel.DropDownButtonToggleButtonVisibility = Visibility.Collapsed;
                _bottomBarViewModel.SaveOpenDropDownButtonText = saveOpenText;
   
                _bottomBarView.SetOpenSaveDropDownButton(isEnabled ? _dropDownButtonEnableStyle : _dropDownButtonDisableStyle, isEnabled);
                return;
            }

            if (_bottomBarViewModel.ActionsData.Count <= 1)
            {
                _bottomBarViewModel.DropDownButtonSeparatorVisibility = Visibility.Collapsed;
                _bottomBarViewModel.DropDownButtonToggleButtonVisibility = Visibility.Collapsed;
            }
            else
            {
                _bottomBarViewModel.DropDownButtonSeparatorVisibility = Visibility.Visible;
                _bottomBarViewModel.DropDownButtonToggleButtonVisibility = Visibility.Visible;
            }

            if (defaultAction != null)
            {
                // Reads the DefaultAction property rather than the parameter; every caller passes
                // either null or DefaultAction, so both are the same here.
                _bottomBarViewModel.SaveOpenDropDownButtonText = DefaultAction.Description;
                _bottomBarView.SetOpenSaveDropDownButton(isEnabled ? _dropDownButtonEnableStyle : _dropDownButtonDisableStyle, isEnabled);
                return;
            }

            if (_bottomBarViewModel.ActionsData.Count <= 0)
            {
                _bottomBarViewModel.SaveOpenDropDownButtonText = saveOpenText;
                _bottomBarView.SetOpenSaveDropDownButton(isEnabled ? _dropDownButtonEnableStyle : _dropDownButtonDisableStyle, isEnabled);
                return;
            }

            // A negative SelectedIndex means the button has no chosen action yet.
            if (((FilePickerBottomBar)_bottomBarView).FilePickerBottomBarUserControlweldaVoButtonSaveOpenButton.SelectedIndex < 0)
            {
                SetDropDownActionTextButton();
                _bottomBarView.SetOpenSaveDropDownButton(isEnabled ? _dropDownButtonEnableStyle : _dropDownButtonDisableStyle, isEnabled);
                return;
            }

            // With three actions and the button's SelectedIndex at 2, the text becomes the third
            // action's Name.
            _bottomBarViewModel.SaveOpenDropDownButtonText = _bottomBarViewModel.ActionsData[((FilePickerBottomBar)_bottomBarView).FilePickerBottomBarUserControlweldaVoButtonSaveOpenButton.SelectedIndex].Name;
            _bottomBarView.SetOpenSaveDropDownButton(isEnabled ? _dropDownButtonEnableStyle : _dropDownButtonDisableStyle, isEnabled);
        }

        /// <summary>
        /// Selects the default action in the button by searching ActionsData for a model built from
        /// its ID and Description, which finds it only if the model type compares equal by value;
        /// otherwise the first action is selected and its name shown.
        /// </summary>
        private void SetDropDownActionTextButton()
        {
            int filterIndex = _bottomBarViewModel.ActionsData.IndexOf(new BottomBarOpenOptionModel() { Value = DefaultAction.ID, Name = DefaultAction.Description });
            ((FilePickerBottomBar)_bottomBarView).FilePickerBottomBarUserControlweldaVoButtonSaveOpenButton.SelectedIndex = (filterIndex >= 0) ? filterIndex : 0;
            _bottomBarViewModel.SaveOpenDropDownButtonText = (filterIndex >= 0) ? DefaultAction.Description : _bottomBarViewModel.ActionsData[0].Name;
        }

        /// <summary>
        /// Each of the three helpers acts only on its own modes, so one layout applies: open modes
        /// get the shared top part and the open bottom part, Browse the shared top part and the
        /// browse bottom part, save modes their own top and bottom parts.
        /// </summary>
        private void SetControlsViewOnDialogModeChange(DialogMode dialogMode)
        {
            if (_bottomBarViewModel == null)
            {
                return;
            }

            _bottomBarViewModel.FilePickerMode = dialogMode;

            SetOpenOpenOffLineControls(dialogMode);
            SetBrowseControls(dialogMode);
            SetSaveSaveOffLineControls(dialogMode);
        }

        private void SetOpenOpenOffLineControls(DialogMode dialogMode)
        {
            switch (dialogMode)
            {
                case DialogMode.Browse:
                    SetOpenOpenOffLineBrowseTopControls();
                    break;
                
                case DialogMode.Open:
                case DialogMode.OpenOffline:
                    SetOpenOpenOffLineBrowseTopControls();
                    SetOpenOpenOffLineBottomControls();
                    break;
            }
        }

        private void SetBrowseControls(DialogMode dialogMode)
        {
            switch (dialogMode)
            {
                case DialogMode.Browse:
                    SetBrowseBottomControls();
                    break;
            }
        }

        private void SetSaveSaveOffLineControls(DialogMode dialogMode)
        {
            switch (dialogMode)
            {
                case DialogMode.Save:
                case DialogMode.SaveOffline:
                    SetSaveSaveOfflineTopControls();
                    SetSaveSaveOffLineBottomControls();
                    break;
            }
        }
        
        /// <summary>
        /// Open and browse layouts show the title as a label and hide the file-type row; they also
        /// reset _openFolderWorkSpace before the bottom part decides.
        /// </summary>
        private void SetOpenOpenOffLineBrowseTopControls()
        {
            _openFolderWorkSpace = false;
            _bottomBarViewModel.TitleFileTypePropertiesRowVisibility = Visibility.Visible;
            _bottomBarViewModel.weldaVoLabelTitleVisibility = Visibility.Visible;
            _bottomBarViewModel.DocTitleweldaVoTextBoxVisibility = Visibility.Collapsed;
            _bottomBarViewModel.DocTitleLabelVisibility = Visibility.Visible;
            _bottomBarViewModel.weldaVoLabelFileTypeVisibility = Visibility.Collapsed;
            _bottomBarViewModel.FileTypeweldaVoComboBoxVisibility = Visibility.Collapsed;
            _bottomBarViewModel.EditAllPropertiesButtonVisibility = Visibility.Hidden;
        }
        
        /// <summary>
        /// The save layout shows an editable title and the file-type combo, empties the action list
        /// through Actions = null, and clears the title and file-type error marks.
        /// </summary>
        private void SetSaveSaveOfflineTopControls()
        {
            _openFolderWorkSpace = false;
            _bottomBarViewModel.TitleFileTypePropertiesRowVisibility = Visibility.Visible;
            _bottomBarViewModel.weldaVoLabelTitleVisibility = Visibility.Visible;
            _bottomBarViewModel.DocTitleweldaVoTextBoxVisibility = Visibility.Visible;
            _bottomBarViewModel.DocTitleLabelVisibility = Visibility.Collapsed;
            _bottomBarViewModel.weldaVoLabelFileTypeVisibility = Visibility.Visible;
            _bottomBarViewModel.FileTypeweldaVoComboBoxVisibility = Visibility.Visible;
            _bottomBarViewModel.EditAllPropertiesButtonVisibility = Visibility.Hidden;

            _bottomBarViewModel.DropDownButtonSeparatorVisibility = Visibility.Collapsed;
            _bottomBarViewModel.DropDownButtonToggleButtonVisibility = Visibility.Collapsed;

            Actions = null;

            _bottomBarView.WeldaVoTextBoxErrorText = "";
            _bottomBarView.WeldaVoTextBoxHasError = false;
            _bottomBarView.WeldaVoErrorText = "";
            _bottomBarView.WeldaVoHasError = false;

        }
        
        /// <summary>
        /// Starts from a disabled Open button and then decides from location and selection. Nothing
        /// selected, or a selection that is the location itself, keeps it disabled. Outside any
        /// location containers are opened and other items use the action drop-down; inside one, the
        /// location's type picks the rule.
        /// </summary>
        private void SetOpenOpenOffLineBottomControls()
        {
            SetDropDownButton(false, null, _bottomBarViewModel.OpenButtonText, false);
            _openFolderWorkSpace = false;

            if (!AreInsideLocation && IsGridRecordSelected)
            {
                SetOpnOpnOffLineNotInLocGrdSelcRecrd();
                return;
            }

            if (AreInsideLocation && IsGridRecordSelected)
            {
                switch (Location.WObject.ObjectType)
                {
                    case WSTypes.WST_Client:
                        SetOpnOpnOffLineInLocGrdSelRecrdClient();
                        break;
                    case WSTypes.WST_TAB:
                        SetOpnOpnOffLineInLocGrdSelRecrdTab();
                        break;
                    case WSTypes.WST_WORKSPACE:
                    case WSTypes.WST_WORKSPACE_SHORTCUT:
                        SetUpOpneWorkSpaceControls();
                        break;
                    case WSTypes.WST_FOLDER:
                    case WSTypes.WST_FOLDER_SHORTCUT:
                        SetOpnOpnOffLineInLocGrdSelRecrdFldrFldrShrt();
                        break;
                    default:
                        SetDropDownButton(false, null, _bottomBarViewModel.OpenButtonText, false);
                        _openFolderWorkSpace = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Outside any location: workspaces, folders, tabs and clients, with their shortcuts,
        /// enable a plain Open that navigates into them; anything else shows the action drop-down,
        /// enabled only when its type is allowed.
        /// </summary>
        private void SetOpnOpnOffLineNotInLocGrdSelcRecrd()
        {
            switch (SelectedGridRecordIWObject.ObjectType)
            {
                case WSTypes.WST_WORKSPACE:
                case WSTypes.WST_WORKSPACE_SHORTCUT:
                case WSTypes.WST_FOLDER:
                case WSTypes.WST_FOLDER_SHORTCUT:
                case WSTypes.WST_TAB:
                case WSTypes.WST_Client:
                    SetDropDownButton(false, null, _bottomBarViewModel.OpenButtonText, true);
                    _openFolderWorkSpace = true;
                    break;
                default:
                    SetDropDownButton(true, DefaultAction, _bottomBarViewModel.OpenButtonText, AllowSelectionType(SelectedGridRecordIWObject.ObjectType));
                    _openFolderWorkSpace = false;
                    break;
            }
        }
        
        /// <summary>
        /// Inside a client the rules match those used outside any location.
        /// </summary>
        private void SetOpnOpnOffLineInLocGrdSelRecrdClient()
        {
            switch (SelectedGridRecordIWObject.ObjectType)
            {
                case WSTypes.WST_WORKSPACE:
                case WSTypes.WST_WORKSPACE_SHORTCUT:
                case WSTypes.WST_FOLDER:
                case WSTypes.WST_FOLDER_SHORTCUT:
                case WSTypes.WST_TAB:
                case WSTypes.WST_Client:
                    SetDropDownButton(false, null, _bottomBarViewModel.OpenButtonText, true);
                    _openFolderWorkSpace = true;
                    break;
                default:
                    SetDropDownButton(true, DefaultAction, _bottomBarViewModel.OpenButtonText, AllowSelectionType(SelectedGridRecordIWObject.ObjectType));
                    _openFolderWorkSpace = false;
                    break;
            }
        }

        /// <summary>
        /// Inside a workspace: offline mode enables a plain Open that does not navigate; online,
        /// folders and tabs navigate, documents and emails use the action drop-down gated by
        /// AllowSelectionType, and any other type leaves the button disabled.
        /// </summary>
        private void SetUpOpneWorkSpaceControls()
        {
            if (_bottomBarViewModel.FilePickerMode == DialogMode.OpenOffline)
            {
                SetDropDownButton(false, null, _bottomBarViewModel.OpenButtonText, true);
                _openFolderWorkSpace = false;
                return;
            }

            switch (SelectedGridRecordIWObject.ObjectType)
            {
                case WSTypes.WST_FOLDER:
                case WSTypes.WST_FOLDER_SHORTCUT:
                case WSTypes.WST_TAB:
                    SetDropDownButton(false, null, _bottomBarViewModel.OpenButtonText, true);
                    _openFolderWorkSpace = true;
                    break;
                
                case WSTypes.WSTypes_Document:
                case WSTypes.WST_Email:
                    SetDropDownButton(true, DefaultAction, _bottomBarViewModel.OpenButtonText, AllowSelectionType(SelectedGridRecordIWObject.ObjectType));
                    _openFolderWorkSpace = false;
                    break;
                default:
                    SetDropDownButton(false, null, _bottomBarViewModel.OpenButtonText, false);
                    _openFolderWorkSpace = false;
                    break;
            }
        }
        
        /// <summary>
        /// Inside a folder: subfolders and folder shortcuts navigate; anything else uses the action
        /// drop-down gated by AllowSelectionType.
        /// </summary>
        private void SetOpnOpnOffLineInLocGrdSelRecrdFldrFldrShrt()
        {
            if (SelectedGridRecordIWObject.ObjectType == WSTypes.WST_FOLDER || SelectedGridRecordIWObject.ObjectType == WSTypes.WST_FOLDER_SHORTCUT)
            {
                SetDropDownButton(false, null, _bottomBarViewModel.OpenButtonText, true);
                _openFolderWorkSpace = true;
            }
            else
            {
                SetDropDownButton(true, DefaultAction, _bottomBarViewModel.OpenButtonText, AllowSelectionType(SelectedGridRecordIWObject.ObjectType));
                _openFolderWorkSpace = false;
            }
        }
        
        /// <summary>
        /// Inside a tab: workspaces, folders and clients navigate; any other type, a tab included,
        /// uses the action drop-down gated by AllowSelectionType.
        /// </summary>
        private void SetOpnOpnOffLineInLocGrdSelRecrdTab()
        {
            switch (SelectedGridRecordIWObject.ObjectType)
            {
                case WSTypes.WST_WORKSPACE:
                case WSTypes.WST_WORKSPACE_SHORTCUT:
                case WSTypes.WST_FOLDER:
                case WSTypes.WST_FOLDER_SHORTCUT:
                case WSTypes.WST_Client:
                    SetDropDownButton(false, null, _bottomBarViewModel.OpenButtonText, true);
                    _openFolderWorkSpace = true;
                    break;
                default:
                    SetDropDownButton(true, DefaultAction, _bottomBarViewModel.OpenButtonText, AllowSelectionType(SelectedGridRecordIWObject.ObjectType));
                    _openFolderWorkSpace = false;
                    break;
            }
        }
        
        /// <summary>
        /// Starts from a disabled Select button. Outside any location a selected item decides;
        /// inside one with nothing selected the location itself may be selected; inside one with a
        /// selection the location's type picks the rule.
        /// </summary>
        private void SetBrowseBottomControls()
        {
            SetDropDownButton(false, null, _bottomBarViewModel.SelectButtonText, false);
            _openFolderWorkSpace = false;

            if (!AreInsideLocation && IsGridRecordSelected)
            {
                SetBrowseNotInLocGrdSelcRecrd();
                return;
            }

            if (AreInsideLocation && !IsGridRecordSelected)
            {
                SetBrowseInLocNotGrdSelcRecrd();
                return;
            }

            if (AreInsideLocation && IsGridRecordSelected)
            {
                switch (Location.WObject.ObjectType)
                {
                    case WSTypes.WST_TAB:
                    case WSTypes.WST_Client:
                        SetBrowseInLocGrdSelRecrdClientTab();
                        break;
                    
                    case WSTypes.WST_WORKSPACE:
                    case WSTypes.WST_WORKSPACE_SHORTCUT:
                        SetBrowseInLocGrdSelRecrdWrkSpcWrkSpcShrt();
                        break;
                    
                    case WSTypes.WST_FOLDER:
                    case WSTypes.WST_FOLDER_SHORTCUT:
                        SetBrowseInLocGrdSelRecrdFldrFldrShrt();
                        break;
                    default:
                        SetDropDownButton(false, null, _bottomBarViewModel.SelectButtonText, false);
                        _openFolderWorkSpace = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Folders show Open and are both enabled and navigable only when folders are an allowed
        /// type; workspaces, tabs and clients always navigate; anything else disables Select.
        /// </summary>
        private void SetBrowseNotInLocGrdSelcRecrd()
        {
            switch (SelectedGridRecordIWObject.ObjectType)
            {
                case WSTypes.WST_FOLDER:
                case WSTypes.WST_FOLDER_SHORTCUT:
                    SetDropDownButton(false, null, _bottomBarViewModel.OpenButtonText, AllowSelectionType(SelectedGridRecordIWObject.ObjectType));
                    _openFolderWorkSpace = AllowSelectionType(SelectedGridRecordIWObject.ObjectType);
                    break;
                
                case WSTypes.WST_WORKSPACE:
                case WSTypes.WST_TAB:
                case WSTypes.WST_Client:
                case WSTypes.WST_WORKSPACE_SHORTCUT:
                    SetDropDownButton(false, null, _bottomBarViewModel.OpenButtonText, true);
                    _openFolderWorkSpace = true;
                    break;
                default:
                    SetDropDownButton(false, null, _bottomBarViewModel.SelectButtonText, false);
                    _openFolderWorkSpace = false;
                    break;
            }
        }
        
        /// <summary>
        /// With nothing selected, a folder location can itself be chosen when its type is allowed;
        /// it is never opened from here.
        /// </summary>
        private void SetBrowseInLocNotGrdSelcRecrd()
        {
            switch (Location.WObject.ObjectType)
            {
                case WSTypes.WST_FOLDER:
                case WSTypes.WST_FOLDER_SHORTCUT:
                    SetDropDownButton(false, null, _bottomBarViewModel.SelectButtonText, AllowSelectionType(Location.WObject.ObjectType));
                    _openFolderWorkSpace = false;
                    break;
                default:
                    SetDropDownButton(false, null, _bottomBarViewModel.SelectButtonText, false);
                    _openFolderWorkSpace = false;
                    break;
            }
        }

        /// <summary>
        /// Inside a client or tab the browse rules match those used outside any location.
        /// </summary>
        private void SetBrowseInLocGrdSelRecrdClientTab()
        {
            SetBrowseNotInLocGrdSelcRecrd();
        }
        
        /// <summary>
        /// Inside a workspace: folders follow the same allowed-type rule as outside, tabs use the
        /// outside rules, anything else disables Select.
        /// </summary>
        private void SetBrowseInLocGrdSelRecrdWrkSpcWrkSpcShrt()
        {
            switch (SelectedGridRecordIWObject.ObjectType)
            {
                case WSTypes.WST_FOLDER:
                case WSTypes.WST_FOLDER_SHORTCUT:
                    SetDropDownButton(false, null, _bottomBarViewModel.OpenButtonText, AllowSelectionType(SelectedGridRecordIWObject.ObjectType));
                    _openFolderWorkSpace = AllowSelectionType(SelectedGridRecordIWObject.ObjectType);
                    break;
                
                case WSTypes.WST_TAB:
                    SetBrowseInLocGrdSelRecrdClientTab();
                    break;
                default:
                    SetDropDownButton(false, null, _bottomBarViewModel.SelectButtonText, false);
                    _openFolderWorkSpace = false;
                    break;
            }
        }
        
        /// <summary>
        /// Inside a folder: a selected subfolder enables the button when allowed but does not set
        /// _openFolderWorkSpace, so a click goes to ProcessBrowseActionEvent; anything else
        /// disables Select.
        /// </summary>
        private void SetBrowseInLocGrdSelRecrdFldrFldrShrt()
        {
            switch (SelectedGridRecordIWObject.ObjectType)
            {
                case WSTypes.WST_FOLDER:
                case WSTypes.WST_FOLDER_SHORTCUT:
                    SetDropDownButton(false, null, _bottomBarViewModel.OpenButtonText, AllowSelectionType(SelectedGridRecordIWObject.ObjectType));
                    _openFolderWorkSpace = false;
                    break;
                default:
                    SetDropDownButton(false, null, _bottomBarViewModel.SelectButtonText, false);
                    _openFolderWorkSpace = false;
                    break;
            }
        }
        
        /// <summary>
        /// Starts from a disabled Save button with the properties button hidden. A selected folder
        /// or client enables a plain Open that navigates. A selected document, or no selection,
        /// enables Save only when the location is a valid save target, and then shows the
        /// properties button when online.
        /// </summary>
        private void SetSaveSaveOffLineBottomControls()
        {
            SetDropDownButton(false, null, _bottomBarViewModel.SaveButtonText, false);
            _bottomBarViewModel.EditAllPropertiesButtonVisibility = Visibility.Hidden;
            _openFolderWorkSpace = false;

            switch (SelectedGridRecordIWObject)
            {
                case IWFolder _:
                case IWClient _:
                    SetDropDownButton(false, null, _bottomBarViewModel.OpenButtonText, true);
                    _bottomBarViewModel.EditAllPropertiesButtonVisibility = Visibility.Hidden;
                    _openFolderWorkSpace = true;
                    return;
                
                // A document with an invalid location falls through to the check below, which
                // gives the same false result and leaves the button disabled.
                case IWDocument _ when IsValidSaveLocation(Location?.WObject, IsOfflineMode):
                    SetDropDownButton(false, null, _bottomBarViewModel.SaveButtonText, true);
                    _bottomBarViewModel.EditAllPropertiesButtonVisibility = IsOfflineMode ? Visibility.Hidden : Visibility.Visible;
                    _openFolderWorkSpace = false;
                    return;
            }
            
            if (IsValidSaveLocation(Location?.WObject, IsOfflineMode))
            {
                SetDropDownButton(false, null, _bottomBarViewModel.SaveButtonText, true);
                _bottomBarViewModel.EditAllPropertiesButtonVisibility = IsOfflineMode ? Visibility.Hidden : Visibility.Visible;
                _openFolderWorkSpace = false;
            }
        }

        /// <summary>
        /// A location is a valid save target when it is a folder that is not a saved search, and
        /// either is a workspace in offline mode (rights not checked) or is a folder or folder
        /// shortcut with rights above read. An online workspace with full access therefore gives
        /// false.
        /// </summary>
        private static bool IsValidSaveLocation(IWObject location, bool offlineMode)
        {
            if (!(location is IWFolder selectedFolder) || selectedFolder.Is_Content_Saved_Search || selectedFolder.Is_Container_Saved_Search)
            {
                return false;
            }

            if (offlineMode && (selectedFolder.ObjectType == WSTypes.WST_WORKSPACE || selectedFolder.ObjectType == WSTypes.WST_WORKSPACE_SHORTCUT))
            {
                return true;
            }

            if (selectedFolder.EffectiveRights == WSAccessRights.no_access || selectedFolder.EffectiveRights == WSAccessRights.read)
            {
                return false;
            }

            return (selectedFolder.ObjectType == WSTypes.WST_FOLDER || selectedFolder.ObjectType == WSTypes.WST_FOLDER_SHORTCUT);
        }
        
        /// <summary>
        /// Offline modes allow every type; online modes allow only types listed in
        /// AllowSelectionTypes, and nothing when it is null.
        /// </summary>
        private bool AllowSelectionType(WSTypes wSType)
        {
            bool isAllowSelectionType = false;

            if (FilePickerMode == DialogMode.OpenOffline || FilePickerMode == DialogMode.SaveOffline)
            {
                return true;
            }

            if (AllowSelectionTypes != null)
            {
                isAllowSelectionType = AllowSelectionTypes.Contains(wSType);
            }

            return isAllowSelectionType;
        }
        
        /// <summary>
        /// Navigation reruns the full layout for the current mode.
        /// </summary>
        private void SetControlsViewOnNavigationChange()
        {
            SetControlsViewOnDialogModeChange(_bottomBarViewModel.FilePickerMode);
        }

        /// <summary>
        /// Maps the listed custom attributes to their initial flag; any other attribute, including
        /// author, class and subclass, reads as false because those use their own fields.
        /// </summary>
        private bool GetIntitialSelectedValue(WSProfileAttributeID wSProfileAttributeID)
        {
            bool result = false;

            switch (wSProfileAttributeID)
            {
                case WSProfileAttributeID.imProfileCustom1:
                    result = _custom1InitialSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom2:
                    result = _custom2InitialSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom3:
                    result = _custom3InitialSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom4:
                    result = _custom4InitialSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom5:
                    result = _custom5InitialSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom6:
                    result = _custom6InitialSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom7:
                    result = _custom7InitialSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom8:
                    result = _custom8InitialSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom9:
                    result = _custom9InitialSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom10:
                    result = _custom10InitialSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom11:
                    result = _custom11InitialSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom12:
                    result = _custom12InitialSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom29:
                    result = _custom29InitialSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom30:
                    result = _custom30InitialSelectedValue;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Same mapping for the user flags, with the same false default.
        /// </summary>
        private bool GetUserSelectedValue(WSProfileAttributeID wSProfileAttributeID)
        {
            bool result = false;

            switch (wSProfileAttributeID)
            {
                case WSProfileAttributeID.imProfileCustom1:
                    result = _custom1UserSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom2:
                    result = _custom2UserSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom3:
                    result = _custom3UserSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom4:
                    result = _custom4UserSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom5:
                    result = _custom5UserSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom6:
                    result = _custom6UserSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom7:
                    result = _custom7UserSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom8:
                    result = _custom8UserSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom9:
                    result = _custom9UserSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom10:
                    result = _custom10UserSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom11:
                    result = _custom11UserSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom12:
                    result = _custom12UserSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom29:
                    result = _custom29UserSelectedValue;
                    break;
                case WSProfileAttributeID.imProfileCustom30:
                    result = _custom30UserSelectedValue;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Writes the initial flag for a listed custom attribute; other attributes are ignored.
        /// </summary>
        private void SetInitialSelectedValue(WSProfileAttributeID wSProfileAttributeID, bool value)
        {
            switch (wSProfileAttributeID)
            {
                case WSProfileAttributeID.imProfileCustom1:
                    _custom1InitialSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom2:
                    _custom2InitialSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom3:
                    _custom3InitialSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom4:
                    _custom4InitialSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom5:
                    _custom5InitialSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom6:
                    _custom6InitialSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom7:
                    _custom7InitialSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom8:
                    _custom8InitialSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom9:
                    _custom9InitialSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom10:
                    _custom10InitialSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom11:
                    _custom11InitialSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom12:
                    _custom12InitialSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom29:
                    _custom29InitialSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom30:
                    _custom30InitialSelectedValue = value;
                    break;
            }
        }
        
        /// <summary>
        /// Writes the user flag for a listed custom attribute; other attributes are ignored.
        /// </summary>
        private void SetUserSelectedValue(WSProfileAttributeID wSProfileAttributeID, bool value)
        {
            switch (wSProfileAttributeID)
            {
                case WSProfileAttributeID.imProfileCustom1:
                    _custom1UserSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom2:
                    _custom2UserSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom3:
                    _custom3UserSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom4:
                    _custom4UserSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom5:
                    _custom5UserSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom6:
                    _custom6UserSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom7:
                    _custom7UserSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom8:
                    _custom8UserSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom9:
                    _custom9UserSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom10:
                    _custom10UserSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom11:
                    _custom11UserSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom12:
                    _custom12UserSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom29:
                    _custom29UserSelectedValue = value;
                    break;
                case WSProfileAttributeID.imProfileCustom30:
                    _custom30UserSelectedValue = value;
                    break;
            }
        }

        /// <summary>
        /// Changes the mode without rerunning the layout, unlike the FilePickerMode setter.
        /// </summary>
        public void SetFilePickerMode(DialogMode dialogMode)
        {
            _bottomBarViewModel.FilePickerMode = dialogMode;
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task.
        /// </summary>
        public Task TaskSetPropertiesControls(IFilePickerItem filePickerItem)
        {
            SetPropertiesControls(filePickerItem);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only Save (not SaveOffline) builds document-based rows; every other mode clears the
        /// rows, adding the fixed author and class rows in SaveOffline, and reruns the layout.
        /// </summary>
        public void SetPropertiesControls(IFilePickerItem filePickerItem)
        {
            if (_bottomBarViewModel.FilePickerMode == DialogMode.Save)
            {
                SetSavePropertiesControls(filePickerItem);
            }
            else
            {
                SetUpRequiredPropertiesControls(null);
                SetControlsViewOnNavigationChange();
            }
        }

        /// <summary>
        /// A folder item builds rows from that folder. Any other item, or none, builds them from
        /// Document when a server with a REST agency is available; with a non-folder item and no
        /// document the rows are left as they were, and with no item they are cleared. The first
        /// document-based build is remembered in _originalProperties.
        /// </summary>
        public void SetSavePropertiesControls(IFilePickerItem filePickerItem)
        {
            if (filePickerItem != null && filePickerItem.WObject != null)
            {
                if (filePickerItem.WObject.ObjectType == WSTypes.WST_FOLDER)
                {
                    SetUpRequiredPropertiesControls(filePickerItem.WObject);
                    SetControlsViewOnNavigationChange();
                    return;
                }
                else
                {
                    if (Document != null && ServerInstance != null && ServerInstance.RestAgency != null)
                    {
                        SetUpRequiredPropertiesControls(Document);
                        CopyOriginalProperties();
                    }
                    SetControlsViewOnNavigationChange();
                    return;
                }

            }
            
            if(Document != null && ServerInstance != null && ServerInstance.RestAgency != null)
            {
                SetUpRequiredPropertiesControls(Document);
                CopyOriginalProperties();
            }
            else
            {
                SetUpRequiredPropertiesControls(null);
            }
            SetControlsViewOnNavigationChange();
        }

        /// <summary>
        /// Copies each non-null value of a folder's default document profile into the document,
        /// following a folder shortcut to its target first. Nothing happens without a folder, a
        /// document or an enumerable profile; entries whose key is not a WSProfileAttributeID are
        /// skipped.
        /// </summary>
        private static void ApplyDefaultDocumentProfiles(IWObject wObject, IWDocument document)
        {
            var folder = wObject as IWFolder;
            if (folder == null || document == null)
            {
                return;
            }

            if (folder is IWFolderShortcut)
            {
                folder = FilePickerDataServiceBase.ResolveShortcut(wObject) as IWFolder;
            }

            if(!(folder?.DocumentProfile is IWEnumerableProfile profile))
            {
                return;
            }

            foreach (DictionaryEntry item in profile)
            {
                if (item.Key is WSProfileAttributeID key)
                {
                    var value = profile.GetAttributeValueByID(key);
                    if (value != null)
                    {
                        document.SetAttributeByID(key, value);
                    }
                }
            }
        }

        /// <summary>
        /// Copies only once; later calls keep the first set of row references.
        /// </summary>
        private void CopyOriginalProperties()
        {
            if(_originalProperties == null)
            {
                _originalProperties = new ObservableCollection<IFilePickerBottomBarPropertyModel>();
                foreach(IFilePickerBottomBarPropertyModel item in _bottomBarViewModel.PropertiesData)
                {
                    _originalProperties.Add(item);
                }
            }
        }
        
        /// <summary>
        /// Throws away every row and rebuilds them: title, file type, author and class. Without a
        /// server, agency or object none of these are built and only the SaveOffline rows are
        /// added. The order matters because later rows find earlier ones by index.
        /// </summary>
        private void SetUpRequiredPropertiesControls(IWObject wObject)
        {
            _bottomBarViewModel.PropertiesData = null;
            _bottomBarViewModel.PropertiesData = new ObservableCollection<IFilePickerBottomBarPropertyModel>();

            if (ServerInstance != null && ServerInstance.RestAgency != null && wObject != null)
            {
                SetUpDocumeTitleProperty(wObject);
                SetUpFileTypeProperty(wObject);
                SetUpProfileAuthorProperty(wObject);
                SetUpClassProperty(wObject);
            }

            // SaveOffline rows are appended whatever the server state.
            if (FilePickerMode == DialogMode.SaveOffline)
            {
                SetUpOffLineProfileAuthorProperty();
                SetUpOffLineClassProperty();
            }
        }

        /// <summary>
        /// Copies a non-empty name attribute into the title; an empty or missing name leaves the
        /// current title.
        /// </summary>
        private void SetUpDocumeTitleProperty(IWObject wObject)
        {
            if (wObject == null)
            {
                return;
            }


            if (GetPropertyValue(wObject, WSProfileAttributeID.imProfileName) == null || string.IsNullOrEmpty(GetPropertyValue(wObject, WSProfileAttributeID.imProfileName).ToString()))
            {
                return;
            }

            PresenterDocumentTitle = GetPropertyValue(wObject, WSProfileAttributeID.imProfileName).ToString();
        }

        /// <summary>
        /// True for Save and SaveOffline.
        /// </summary>
        private bool SaveMode()
        {
            return FilePickerMode == DialogMode.SaveOffline || FilePickerMode == DialogMode.Save;
        }
        
        /// <summary>
        /// Selects the document's native type when it is a valid position in the filter list: with
        /// three filters, index 2 selects the third and index 3 is ignored.
        /// </summary>
        private void SetUpFileTypeProperty(IWObject wObject)
        {
            if (wObject == null || _wDocument == null)
            {
                return;
            }

            if (_wDocument.NativeTypeIndex >= 0 && _wDocument.NativeTypeIndex < FileTypeFilters.Count)
            {
                SelectedFileTypeFilterIndex = _wDocument.NativeTypeIndex;
            }
        }

        /// <summary>
        /// Builds or refreshes the author row, only when author is supported and required. An
        /// object without an author gets the current user preselected when a login user ID exists,
        /// or a wildcard list without setting a selection otherwise; an object with an author gets
        /// a list queried by that author and preselected. The initial flag is set before the value
        /// is pushed into the combo so its selection handler ignores it.
        /// </summary>
        private void SetUpProfileAuthorProperty(IWObject wObject, bool isOnDropDownClosing = false)
        {
            if (ServerInstance == null || ServerInstance.RestAgency == null || wObject == null)
            {
                return;
            }

            if (!IsSupportedAttribute(WSProfileAttributeID.imProfileAuthor)
                || !IsRequiredAttribute(WSProfileAttributeID.imProfileAuthor))
            {
                return;
            }

            int propertyDataItemIndex = GetPropertiesDataRecordIndex(WSProfileAttributeID.imProfileAuthor);

            IFilePickerBottomBarPropertyModel propertyDataItem;

            if (propertyDataItemIndex < 0)
            {
                propertyDataItem = SetBottomBarPropertyModelItem(WSProfileAttributeID.imProfileAuthor);
                propertyDataItem.BindControlItemsSource = true;
                propertyDataItem.BindControlSelectedValue = false;
                propertyDataItem.WObject = wObject;
                // A null caption gives a label made of the colon alone.
                propertyDataItem.LabelText = $"{GetPropertyLabelId(WSProfileAttributeID.imProfileAuthor, wObject)}:";

            }
            else
            {
                propertyDataItem = GetPropertiesDataRecord(WSProfileAttributeID.imProfileAuthor);
            }

            if (GetPropertyValue(wObject, WSProfileAttributeID.imProfileAuthor) == null
                || string.IsNullOrEmpty(GetPropertyValue(wObject, WSProfileAttributeID.imProfileAuthor).ToString()))
            {
                if (string.IsNullOrEmpty(ServerInstance.LoginUserID))
                {
                    propertyDataItem.ControlItemsSource = (IEnumerable)GetBottomBarPropertyDropDownData(null, WSProfileAttributeID.imProfileAuthor, ServerInstance.RestAgency);
                }
                else
                {
                    propertyDataItem.ControlItemsSource = SetUpAuthorOnDropDownClosed(isOnDropDownClosing);
                    // GetItemsSourceRecord matches the login user ID against each user's id.
                    propertyDataItem.ControlSelectedValue = GetItemsSourceRecord(propertyDataItem.ControlItemsSource, ServerInstance.LoginUserID);
                }
            }
            else
            {
                propertyDataItem.ControlItemsSource = (IEnumerable)GetBottomBarPropertyDropDownData(GetPropertyValue(wObject, WSProfileAttributeID.imProfileAuthor).ToString(), WSProfileAttributeID.imProfileAuthor, ServerInstance.RestAgency);
                propertyDataItem.ControlSelectedValue = GetItemsSourceRecord(propertyDataItem.ControlItemsSource, GetPropertyValue(wObject, WSProfileAttributeID.imProfileAuthor));
            }

            // New rows get their display path and are appended, and the index is looked up again
            // so the control check below sees the new row.
            if (propertyDataItemIndex < 0)
            {
                propertyDataItem.ControlDisplayMemberPath = "full_name";
                _bottomBarViewModel.PropertiesData.Add(propertyDataItem);
                propertyDataItemIndex = GetPropertiesDataRecordIndex(WSProfileAttributeID.imProfileAuthor);
            }

            // When the row has no control yet, the value stays in the row only and the initial
            // flag is not set.
            if (propertyDataItemIndex >= 0 && _bottomBarViewModel.PropertiesData[propertyDataItemIndex].PropertyControl != null)
            {
                _authorInitialSelectedValue = true;
                ((Selector)(lordeTo.ComboBox.weldaVoComboBox)_bottomBarViewModel.PropertiesData[propertyDataItemIndex].PropertyControl).SelectedValue = _bottomBarViewModel.PropertiesData[propertyDataItemIndex].ControlSelectedValue;
            }
        }

        /// <summary>
        /// Without the drop-down flag this is just a lookup for the login user ID. With it, the
        /// login user's matches come first, followed by every other user from a wildcard lookup,
        /// skipping ids already present: for matches [u2] and all users [u1, u2, u3] the result is
        /// [u2, u1, u3].
        /// </summary>
        private IEnumerable SetUpAuthorOnDropDownClosed(bool isDropDownClosed)
        {
            if (isDropDownClosed == false)
            {
                return (IEnumerable)GetBottomBarPropertyDropDownData(ServerInstance.LoginUserID, WSProfileAttributeID.imProfileAuthor, ServerInstance.RestAgency);
            }

            List<object> userSourceList = new List<object>();
            userSourceList.AddRange((IEnumerable<object>)GetBottomBarPropertyDropDownData(ServerInstance.LoginUserID, WSProfileAttributeID.imProfileAuthor, ServerInstance.RestAgency));

            object[] resultList = (object[])GetBottomBarPropertyDropDownData("*", WSProfileAttributeID.imProfileAuthor, ServerInstance.RestAgency);

            if (resultList == null)
            {
                return userSourceList.ToArray();
            }

            foreach (object item in resultList)
            {
                if (item is IWUser user)
                {
                    if (GetItemsSourceRecord((object[])userSourceList.ToArray(), user.id) == null)
                    {
                        userSourceList.Add(item);
                    }
                }
            }

            return userSourceList.ToArray();
        }

        /// <summary>
        /// In SaveOffline the author is fixed to the logged-in user: a one-entry list, preselected
        /// and disabled.
        /// </summary>
        private void SetUpOffLineProfileAuthorProperty()
        {
            if (FilePickerMode != DialogMode.SaveOffline || ServerInstance == null || ServerInstance.LoginUser == null)
            {
                return;
            }

            IWUser[] controlItemsSource = { ServerInstance.LoginUser };
            IFilePickerBottomBarPropertyModel propertyDataItem = SetBottomBarPropertyModelItem(WSProfileAttributeID.imProfileAuthor);
            propertyDataItem.BindControlItemsSource = true;
            propertyDataItem.BindControlSelectedValue = false;
            propertyDataItem.WObject = null;
            propertyDataItem.LabelText = "Author:";
            propertyDataItem.ControlItemsSource = controlItemsSource;
            propertyDataItem.ControlSelectedValue = ServerInstance.LoginUser;
            propertyDataItem.ControlDisplayMemberPath = "full_name";

            _bottomBarViewModel.PropertiesData.Add(propertyDataItem);
            int propertyDataItemIndex = GetPropertiesDataRecordIndex(WSProfileAttributeID.imProfileAuthor);

            if (propertyDataItemIndex >= 0 && _bottomBarViewModel.PropertiesData[propertyDataItemIndex].PropertyControl != null)
            {
                _authorInitialSelectedValue = true;
                ((Selector)(lordeTo.ComboBox.weldaVoComboBox)_bottomBarViewModel.PropertiesData[propertyDataItemIndex].PropertyControl).SelectedValue = _bottomBarViewModel.PropertiesData[propertyDataItemIndex].ControlSelectedValue;
                _bottomBarViewModel.PropertiesData[propertyDataItemIndex].PropertyControl.IsEnabled = false;
            }
        }

        /// <summary>
        /// Builds or refreshes the class row, only when class is supported and required. An object
        /// without a class falls back to DOC; the list is queried by that value and the matching
        /// entry is preselected, with the initial flag set before it is pushed into the combo.
        /// </summary>
        private void SetUpClassProperty(IWObject wObject)
        {
            if (ServerInstance == null || ServerInstance.RestAgency == null)
            {
                return;
            }
            
            if (!IsSupportedAttribute(WSProfileAttributeID.imProfileClass)
                || !IsRequiredAttribute(WSProfileAttributeID.imProfileClass))
            {
                return;
            }

            int propertyDataItemIndex = GetPropertiesDataRecordIndex(WSProfileAttributeID.imProfileClass);

            IFilePickerBottomBarPropertyModel propertyDataItem;

            if (propertyDataItemIndex < 0)
            {
                propertyDataItem = SetBottomBarPropertyModelItem(WSProfileAttributeID.imProfileClass);
                propertyDataItem.BindControlItemsSource = true;
                propertyDataItem.BindControlSelectedValue = false;
                propertyDataItem.WObject = wObject;
                propertyDataItem.LabelText = $"{GetPropertyLabelId(WSProfileAttributeID.imProfileClass, wObject)}:";
            }
            else
            {
                propertyDataItem = GetPropertiesDataRecord(WSProfileAttributeID.imProfileClass);
            }

            object controlSelectedValue;

            if (GetPropertyValue(wObject, WSProfileAttributeID.imProfileClass) == null
                || string.IsNullOrEmpty(GetPropertyValue(wObject, WSProfileAttributeID.imProfileClass).ToString()))
            {
                // With DOC as fallback, a server without a class of that Id leaves the row without
                // a selection.
                controlSelectedValue = "DOC";
            }
            else
            {
                controlSelectedValue = GetPropertyValue(wObject, WSProfileAttributeID.imProfileClass);
            }

            propertyDataItem.ControlItemsSource = (IEnumerable)GetBottomBarPropertyDropDownData(controlSelectedValue.ToString(), WSProfileAttributeID.imProfileClass, ServerInstance.RestAgency);
            propertyDataItem.ControlSelectedValue = GetItemsSourceRecord(propertyDataItem.ControlItemsSource, controlSelectedValue);

            if (propertyDataItemIndex < 0)
            {
                propertyDataItem.ControlDisplayMemberPath = "Description";
                _bottomBarViewModel.PropertiesData.Add(propertyDataItem);
            }

            propertyDataItemIndex = GetPropertiesDataRecordIndex(WSProfileAttributeID.imProfileClass);

            if (propertyDataItemIndex >= 0 && _bottomBarViewModel.PropertiesData[propertyDataItemIndex].PropertyControl != null)
            {
                _classInitialSelectedValue = true;
                ((Selector)(lordeTo.ComboBox.weldaVoComboBox)_bottomBarViewModel.PropertiesData[propertyDataItemIndex].PropertyControl).SelectedValue = _bottomBarViewModel.PropertiesData[propertyDataItemIndex].ControlSelectedValue;
            }
        }

        /// <summary>
        /// In SaveOffline the class is fixed to a local DOC class without a required subclass: a
        /// one-entry list, preselected and disabled.
        /// </summary>
        private void SetUpOffLineClassProperty()
        {
            if (FilePickerMode != DialogMode.SaveOffline)
            {
                return;
            }

            IWDocumentClass offLineClass = new WDocumentClass() { Id = "DOC", Description = "DOC", RequiredSubClass = false };
            IWDocumentClass[] controlItemsSource = { offLineClass };
            IFilePickerBottomBarPropertyModel propertyDataItem = SetBottomBarPropertyModelItem(WSProfileAttributeID.imProfileClass);
            propertyDataItem.BindControlItemsSource = true;
            propertyDataItem.BindControlSelectedValue = false;
            propertyDataItem.WObject = null;
            propertyDataItem.LabelText = "Class:";
            propertyDataItem.ControlItemsSource = controlItemsSource;
            propertyDataItem.ControlSelectedValue = offLineClass;
            propertyDataItem.ControlDisplayMemberPath = "Description";

            _bottomBarViewModel.PropertiesData.Add(propertyDataItem);
            int propertyDataItemIndex = GetPropertiesDataRecordIndex(WSProfileAttributeID.imProfileClass);

            if (propertyDataItemIndex >= 0 && _bottomBarViewModel.PropertiesData[propertyDataItemIndex].PropertyControl != null)
            {
                _classInitialSelectedValue = true;
                ((Selector)(lordeTo.ComboBox.weldaVoComboBox)_bottomBarViewModel.PropertiesData[propertyDataItemIndex].PropertyControl).SelectedValue = _bottomBarViewModel.PropertiesData[propertyDataItemIndex].ControlSelectedValue;
                _bottomBarViewModel.PropertiesData[propertyDataItemIndex].PropertyControl.IsEnabled = false;
            }
        }

        /// <summary>
        /// Adds a subclass row for the given class Id; unlike author and class it always creates a
        /// new row. An object without a subclass gets the class's full list without a selection;
        /// one with a subclass gets a list queried by it and preselected.
        /// </summary>
        private void SetUpSubClassProperty(IWObject wObject, string id)
        {
            if (ServerInstance != null && ServerInstance.RestAgency != null && wObject != null)
            {
                IFilePickerBottomBarPropertyModel propertyDataItem = SetBottomBarPropertyModelItem(WSProfileAttributeID.imProfileSubClass);
                propertyDataItem.BindControlItemsSource = true;
                propertyDataItem.BindControlSelectedValue = false;
                propertyDataItem.WObject = wObject;
                propertyDataItem.LabelText = $"{GetPropertyLabelId(WSProfileAttributeID.imProfileSubClass, wObject)}:";

                if (GetPropertyValue(wObject, WSProfileAttributeID.imProfileSubClass) == null
                    || string.IsNullOrEmpty(GetPropertyValue(wObject, WSProfileAttributeID.imProfileSubClass).ToString()))
                {
                    propertyDataItem.ControlItemsSource = (IEnumerable)GetBottomBarPropertyDropDownData(null, WSProfileAttributeID.imProfileSubClass, ServerInstance.RestAgency, id);
                }
                else
                {
                    propertyDataItem.ControlItemsSource = (IEnumerable)GetBottomBarPropertyDropDownData(GetPropertyValue(wObject, WSProfileAttributeID.imProfileSubClass).ToString(), WSProfileAttributeID.imProfileSubClass, ServerInstance.RestAgency, id);
                    propertyDataItem.ControlSelectedValue = GetItemsSourceRecord(propertyDataItem.ControlItemsSource, GetPropertyValue(wObject, WSProfileAttributeID.imProfileSubClass));
                }

                propertyDataItem.ControlDisplayMemberPath = "Description";

                _bottomBarViewModel.PropertiesData.Add(propertyDataItem);
                int propertyDataItemIndex = GetPropertiesDataRecordIndex(WSProfileAttributeID.imProfileSubClass);

                if (propertyDataItemIndex >= 0 && _bottomBarViewModel.PropertiesData[propertyDataItemIndex].PropertyControl != null)
                {
                    _subClassInitialSelectedValue = true;
                    ((Selector)(lordeTo.ComboBox.weldaVoComboBox)_bottomBarViewModel.PropertiesData[propertyDataItemIndex].PropertyControl).SelectedValue = _bottomBarViewModel.PropertiesData[propertyDataItemIndex].ControlSelectedValue;
                    _bottomBarViewModel.PropertiesData[propertyDataItemIndex].ControlSelectedValue = propertyDataItem.ControlSelectedValue;
                }
            }
        }

        /// <summary>
        /// Adds the rows required by the selected class or subclass; a row without a value, or any
        /// other attribute, adds nothing.
        /// </summary>
        private void SetUpClassOrSubClassRequiredProperties(IFilePickerBottomBarPropertyModel propertyDataItem)
        {
            if (propertyDataItem != null && propertyDataItem.ControlSelectedValue != null)
            {
                int propertyDataItemIndex = _bottomBarViewModel.PropertiesData.IndexOf(propertyDataItem);

                switch (propertyDataItem.ProfileAttributeId)
                {
                    case WSProfileAttributeID.imProfileClass:
                        ProfileClassRequiredProp(propertyDataItem, propertyDataItemIndex);
                        break;
                    
                    case WSProfileAttributeID.imProfileSubClass:
                        ProfileSubClassRequiredProp(propertyDataItem, propertyDataItemIndex);
                        break;
                }
            }
        }

        /// <summary>
        /// Adds a row for each of the class's required fields in the class's order. Unsupported
        /// fields get no row; combo customs go to their builders, other combo attributes get no
        /// row, and non-combo fields are appended directly. Each added field is recorded in the
        /// class row's required list, which the removal paths read. As the order is not sorted
        /// here, Custom2 gets a row only if Custom1's row exists by then.
        /// </summary>
        private void ProfileClassRequiredProp(IFilePickerBottomBarPropertyModel propertyDataItem, int propertyDataItemIndex)
        {
            foreach (WSProfileAttributeID item in ((IWDocumentClass)propertyDataItem.ControlSelectedValue).RequiredFields)
            {
                IFilePickerBottomBarPropertyModel propertyItem = SetBottomBarPropertyModelItem(item);

                if (propertyItem != null && ServerInstance != null && ServerInstance.RestAgency != null && propertyDataItemIndex >= 0)
                {
                    propertyItem.WObject = propertyDataItem.WObject;
                    propertyItem.LabelText = $"{GetPropertyLabelId(item, propertyDataItem.WObject)}:";
                    // Non-null because SetBottomBarPropertyModelItem only returns rows for
                    // supported attributes.
                    IFilePickerBottomBarAttributeModel attributeRecord = GetSupportedAttribute(propertyItem.ProfileAttributeId);

                    if (attributeRecord.IsComboBoxAttribute)
                    {
                        switch (propertyItem.ProfileAttributeId)
                        {
                            case WSProfileAttributeID.imProfileCustom1:
                            case WSProfileAttributeID.imProfileCustom3:
                            case WSProfileAttributeID.imProfileCustom4:
                            case WSProfileAttributeID.imProfileCustom5:
                            case WSProfileAttributeID.imProfileCustom6:
                            case WSProfileAttributeID.imProfileCustom7:
                            case WSProfileAttributeID.imProfileCustom8:
                            case WSProfileAttributeID.imProfileCustom9:
                            case WSProfileAttributeID.imProfileCustom10:
                            case WSProfileAttributeID.imProfileCustom11:
                            case WSProfileAttributeID.imProfileCustom12:
                            case WSProfileAttributeID.imProfileCustom29:
                                ProfileClassRequiredCustomProperties(item, propertyDataItemIndex, propertyItem, attributeRecord);
                                break;
                            
                            case WSProfileAttributeID.imProfileCustom2:
                                ProfileRequiredCustom2Property(item, propertyDataItemIndex, propertyItem, attributeRecord);
                                break;
                            
                            case WSProfileAttributeID.imProfileCustom30:
                                ProfileRequiredCustom29Property(item, propertyDataItemIndex, propertyItem, attributeRecord);
                                break;
                        }
                    }
                    else
                    {
                        _bottomBarViewModel.PropertiesData.Add(propertyItem);
                        _bottomBarViewModel.PropertiesData[propertyDataItemIndex].ControlRequiredProperties.Add(item);
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds a required custom row: an object without the value gets the full list, one with
        /// it gets a list queried by it and preselected. The row is then appended, recorded in the
        /// owner's required list, and its value pushed into the combo under the initial flag.
        /// </summary>
        private void ProfileClassRequiredCustomProperties(WSProfileAttributeID item, int propertyDataItemIndex, IFilePickerBottomBarPropertyModel propertyItem, IFilePickerBottomBarAttributeModel attributeRecord)
        {
            if (propertyDataItemIndex < 0 || ServerInstance == null || ServerInstance.RestAgency == null)
            {
                return;
            }

            propertyItem.BindControlItemsSource = true;
            propertyItem.BindControlSelectedValue = false;

            if (GetPropertyValue(propertyItem.WObject, propertyItem.ProfileAttributeId) == null
                || string.IsNullOrEmpty(GetPropertyValue(propertyItem.WObject, propertyItem.ProfileAttributeId).ToString()))
            {
                propertyItem.ControlItemsSource = (IEnumerable)GetBottomBarPropertyDropDownData(null , propertyItem.ProfileAttributeId , ServerInstance.RestAgency, null, attributeRecord.CustomAttributeType);
            }
            else
            {
                propertyItem.ControlItemsSource = (IEnumerable)GetBottomBarPropertyDropDownData(GetPropertyValue(propertyItem.WObject, propertyItem.ProfileAttributeId).ToString() , propertyItem.ProfileAttributeId , ServerInstance.RestAgency, null, attributeRecord.CustomAttributeType);
                propertyItem.ControlSelectedValue = GetItemsSourceRecord(propertyItem.ControlItemsSource, GetPropertyValue(propertyItem.WObject, propertyItem.ProfileAttributeId));
            }

            switch (propertyItem.ProfileAttributeId)
            {
                case WSProfileAttributeID.imProfileCustom3:
                    // Custom3 displays its Name, while the other custom attributes display
                    // their Description.
                    propertyItem.ControlDisplayMemberPath = "Name";
                    break;
                
                case WSProfileAttributeID.imProfileCustom1:
                case WSProfileAttributeID.imProfileCustom4:
                case WSProfileAttributeID.imProfileCustom5:
                case WSProfileAttributeID.imProfileCustom6:
                case WSProfileAttributeID.imProfileCustom7:
                case WSProfileAttributeID.imProfileCustom8:
                case WSProfileAttributeID.imProfileCustom9:
                case WSProfileAttributeID.imProfileCustom10:
                case WSProfileAttributeID.imProfileCustom11:
                case WSProfileAttributeID.imProfileCustom12:
                case WSProfileAttributeID.imProfileCustom29:
                    propertyItem.ControlDisplayMemberPath = "Description";
                    break;
            }

            _bottomBarViewModel.PropertiesData.Add(propertyItem);
            _bottomBarViewModel.PropertiesData[propertyDataItemIndex].ControlRequiredProperties.Add(item);

            int propertyItemIndex = GetPropertiesDataRecordIndex(propertyItem.ProfileAttributeId);

            if (propertyItemIndex >= 0 && _bottomBarViewModel.PropertiesData[propertyItemIndex].PropertyControl != null)
            {
                SetInitialSelectedValue(propertyItem.ProfileAttributeId, true);
                ((Selector)(lordeTo.ComboBox.weldaVoComboBox)_bottomBarViewModel.PropertiesData[propertyItemIndex].PropertyControl).SelectedValue = _bottomBarViewModel.PropertiesData[propertyItemIndex].ControlSelectedValue;
            }
        }
        
        /// <summary>
        /// Custom2 needs a Custom1 row; without one nothing is added. The alias is the Name of
        /// Custom1's current value, or empty, in which case the lookup returns null and the list
        /// starts empty.
        /// </summary>
        private void ProfileRequiredCustom2Property(WSProfileAttributeID item, int propertyDataItemIndex, IFilePickerBottomBarPropertyModel propertyItem, IFilePickerBottomBarAttributeModel attributeRecord)
        {
            int propertyCustom1Record = GetPropertiesDataRecordIndex(WSProfileAttributeID.imProfileCustom1);

            if (propertyCustom1Record < 0 || propertyDataItemIndex < 0 || ServerInstance == null || ServerInstance.RestAgency == null)
            {
                return;
            }

            IFilePickerBottomBarPropertyModel custom1ControlValue = _bottomBarViewModel.PropertiesData[propertyCustom1Record];
            string aliasName = "";

            if (custom1ControlValue.ControlSelectedValue != null)
            {
                aliasName = ((IWCustomAttribute)custom1ControlValue.ControlSelectedValue).Name;
            }

            propertyItem.BindControlItemsSource = true;
            propertyItem.BindControlSelectedValue = false;

            if (GetPropertyValue(propertyItem.WObject, propertyItem.ProfileAttributeId) == null
                || string.IsNullOrEmpty(GetPropertyValue(propertyItem.WObject, propertyItem.ProfileAttributeId).ToString()))
            {
                propertyItem.ControlItemsSource = (IEnumerable)GetBottomBarPropertyDropDownData(null, propertyItem.ProfileAttributeId, ServerInstance.RestAgency, null, attributeRecord.CustomAttributeType, aliasName);
            }
            else
            {
                propertyItem.ControlItemsSource = (IEnumerable)GetBottomBarPropertyDropDownData(GetPropertyValue(propertyItem.WObject, propertyItem.ProfileAttributeId).ToString(), propertyItem.ProfileAttributeId, ServerInstance.RestAgency, null, attributeRecord.CustomAttributeType, aliasName);
                propertyItem.ControlSelectedValue = GetItemsSourceRecord(propertyItem.ControlItemsSource, GetPropertyValue(propertyItem.WObject, propertyItem.ProfileAttributeId));
            }

            propertyItem.ControlDisplayMemberPath = "Description";
            _bottomBarViewModel.PropertiesData.Add(propertyItem);
            _bottomBarViewModel.PropertiesData[propertyDataItemIndex].ControlRequiredProperties.Add(item);

            int propertyItemIndex = GetPropertiesDataRecordIndex(propertyItem.ProfileAttributeId);

            if (propertyItemIndex >= 0 && _bottomBarViewModel.PropertiesData[propertyItemIndex].PropertyControl != null)
            {
                _custom2InitialSelectedValue = true;
                ((Selector)(lordeTo.ComboBox.weldaVoComboBox)_bottomBarViewModel.PropertiesData[propertyItemIndex].PropertyControl).SelectedValue = _bottomBarViewModel.PropertiesData[propertyItemIndex].ControlSelectedValue;
            }
        }
        
        /// <summary>
        /// Counterpart of ProfileRequiredCustom2Property for Custom30, whose parent is Custom29.
        /// </summary>
        private void ProfileRequiredCustom29Property(WSProfileAttributeID item, int propertyDataItemIndex, IFilePickerBottomBarPropertyModel propertyItem, IFilePickerBottomBarAttributeModel attributeRecord)
        {
            int propertyCustom29Record = GetPropertiesDataRecordIndex(WSProfileAttributeID.imProfileCustom29);

            if (propertyCustom29Record < 0 || propertyDataItemIndex < 0 || ServerInstance == null || ServerInstance.RestAgency == null)
            {
                return;
            }

            IFilePickerBottomBarPropertyModel custom29ControlValue = _bottomBarViewModel.PropertiesData[propertyCustom29Record];
            string aliasName = "";

            if (custom29ControlValue.ControlSelectedValue != null)
            {
                aliasName = ((IWCustomAttribute)custom29ControlValue.ControlSelectedValue).Name;
            }

            propertyItem.BindControlItemsSource = true;
            propertyItem.BindControlSelectedValue = false;

            if (GetPropertyValue(propertyItem.WObject, propertyItem.ProfileAttributeId) == null
                || string.IsNullOrEmpty(GetPropertyValue(propertyItem.WObject, propertyItem.ProfileAttributeId).ToString()))
            {
                propertyItem.ControlItemsSource = (IEnumerable)GetBottomBarPropertyDropDownData(null, propertyItem.ProfileAttributeId, ServerInstance.RestAgency, null, attributeRecord.CustomAttributeType, aliasName);
            }
            else
            {
                propertyItem.ControlItemsSource = (IEnumerable)GetBottomBarPropertyDropDownData(GetPropertyValue(propertyItem.WObject, propertyItem.ProfileAttributeId).ToString(), propertyItem.ProfileAttributeId, ServerInstance.RestAgency, null, attributeRecord.CustomAttributeType, aliasName);
                propertyItem.ControlSelectedValue = GetItemsSourceRecord(propertyItem.ControlItemsSource, GetPropertyValue(propertyItem.WObject, propertyItem.ProfileAttributeId));
            }

            propertyItem.ControlDisplayMemberPath = "Description";
            _bottomBarViewModel.PropertiesData.Add(propertyItem);
            _bottomBarViewModel.PropertiesData[propertyDataItemIndex].ControlRequiredProperties.Add(item);

            var propertyItemIndex = GetPropertiesDataRecordIndex(propertyItem.ProfileAttributeId);

            if (propertyItemIndex >= 0 && _bottomBarViewModel.PropertiesData[propertyItemIndex].PropertyControl != null)
            {
                _custom30InitialSelectedValue = true;
                ((Selector)(lordeTo.ComboBox.weldaVoComboBox)_bottomBarViewModel.PropertiesData[propertyItemIndex].PropertyControl).SelectedValue = _bottomBarViewModel.PropertiesData[propertyItemIndex].ControlSelectedValue;
            }
        }
        
        /// <summary>
        /// Adds a row for each of the subclass's required fields, sorted by enum value, using the
        /// same builders as the class path; a subclass without RequiredFields adds nothing.
        /// </summary>
        private void ProfileSubClassRequiredProp(IFilePickerBottomBarPropertyModel propertyDataItem, int propertyDataItemIndex)
        {
            if (!(propertyDataItem.ControlSelectedValue is IWDocumentSubClass selectedSubClass) || selectedSubClass.RequiredFields == null)
            {
                return;
            }

            // The list is copied before sorting so the subclass's own collection keeps its order.
            List<WSProfileAttributeID> tempTypeAttributeIds = selectedSubClass.RequiredFields.ToList();
            tempTypeAttributeIds.Sort();

            foreach (WSProfileAttributeID item in tempTypeAttributeIds)
            {
                IFilePickerBottomBarPropertyModel propertyItem = SetBottomBarPropertyModelItem(item);

                if (propertyItem != null && ServerInstance != null && ServerInstance.RestAgency != null && propertyDataItemIndex >= 0)
                {
                    propertyItem.WObject = propertyDataItem.WObject;
                    propertyItem.LabelText = $"{GetPropertyLabelId(item, propertyDataItem.WObject)}:";

                    IFilePickerBottomBarAttributeModel attributeRecord = GetSupportedAttribute(propertyItem.ProfileAttributeId);
                    
                    if (attributeRecord.IsComboBoxAttribute)
                    {
                        switch (propertyItem.ProfileAttributeId)
                        {
                            case WSProfileAttributeID.imProfileCustom1:
                            case WSProfileAttributeID.imProfileCustom3:
                            case WSProfileAttributeID.imProfileCustom4:
                            case WSProfileAttributeID.imProfileCustom5:
                            case WSProfileAttributeID.imProfileCustom6:
                            case WSProfileAttributeID.imProfileCustom7:
                            case WSProfileAttributeID.imProfileCustom8:
                            case WSProfileAttributeID.imProfileCustom9:
                            case WSProfileAttributeID.imProfileCustom10:
                            case WSProfileAttributeID.imProfileCustom11:
                            case WSProfileAttributeID.imProfileCustom12:
                            case WSProfileAttributeID.imProfileCustom29:
                                ProfileSubClassRequiredCustomProperties(item, propertyDataItemIndex, propertyItem, attributeRecord);
                                break;
                            
                            case WSProfileAttributeID.imProfileCustom2:
                                ProfileRequiredCustom2Property(item, propertyDataItemIndex, propertyItem, attributeRecord);
                                break;
                            
                            case WSProfileAttributeID.imProfileCustom30:
                                ProfileRequiredCustom29Property(item, propertyDataItemIndex, propertyItem, attributeRecord);
                                break;
                        }
                        continue;
                    }
                    
                    _bottomBarViewModel.PropertiesData.Add(propertyItem);
                    _bottomBarViewModel.PropertiesData[propertyDataItemIndex].ControlRequiredProperties.Add(item);
                }
            }
        }
        
        /// <summary>
        /// Same as ProfileClassRequiredCustomProperties, applied to a subclass row.
        /// </summary>
        private void ProfileSubClassRequiredCustomProperties(WSProfileAttributeID item, int propertyDataItemIndex, IFilePickerBottomBarPropertyModel propertyItem, IFilePickerBottomBarAttributeModel attributeRecord)
        {
            if (propertyDataItemIndex < 0 || ServerInstance == null || ServerInstance.RestAgency == null)
            {
                return;
            }

            propertyItem.BindControlItemsSource = true;
            propertyItem.BindControlSelectedValue = false;

            if (GetPropertyValue(propertyItem.WObject, propertyItem.ProfileAttributeId) == null
                || string.IsNullOrEmpty(GetPropertyValue(propertyItem.WObject, propertyItem.ProfileAttributeId).ToString()))
            {
                propertyItem.ControlItemsSource = (IEnumerable)GetBottomBarPropertyDropDownData(null, propertyItem.ProfileAttributeId, ServerInstance.RestAgency, null, attributeRecord.CustomAttributeType);
            }
            else
            {
                propertyItem.ControlItemsSource = (IEnumerable)GetBottomBarPropertyDropDownData(GetPropertyValue(propertyItem.WObject, propertyItem.ProfileAttributeId).ToString(), propertyItem.ProfileAttributeId, ServerInstance.RestAgency, null, attributeRecord.CustomAttributeType);
                propertyItem.ControlSelectedValue = GetItemsSourceRecord(propertyItem.ControlItemsSource, GetPropertyValue(propertyItem.WObject, propertyItem.ProfileAttributeId));
            }

            switch (propertyItem.ProfileAttributeId)
            {
                case WSProfileAttributeID.imProfileCustom3:
                    propertyItem.ControlDisplayMemberPath = "Name";
                    break;
                
                case WSProfileAttributeID.imProfileCustom1:
                case WSProfileAttributeID.imProfileCustom4:
                case WSProfileAttributeID.imProfileCustom5:
                case WSProfileAttributeID.imProfileCustom6:
                case WSProfileAttributeID.imProfileCustom7:
                case WSProfileAttributeID.imProfileCustom8:
                case WSProfileAttributeID.imProfileCustom9:
                case WSProfileAttributeID.imProfileCustom10:
                case WSProfileAttributeID.imProfileCustom11:
                case WSProfileAttributeID.imProfileCustom12:
                case WSProfileAttributeID.imProfileCustom29:
                    propertyItem.ControlDisplayMemberPath = "Description";
                    break;
            }

            _bottomBarViewModel.PropertiesData.Add(propertyItem);
            _bottomBarViewModel.PropertiesData[propertyDataItemIndex].ControlRequiredProperties.Add(item);

            int propertyItemIndex = GetPropertiesDataRecordIndex(propertyItem.ProfileAttributeId);

            if (propertyItemIndex >= 0 && _bottomBarViewModel.PropertiesData[propertyItemIndex].PropertyControl != null)
            {
                SetInitialSelectedValue(propertyItem.ProfileAttributeId, true);
                ((Selector)(lordeTo.ComboBox.weldaVoComboBox)_bottomBarViewModel.PropertiesData[propertyItemIndex].PropertyControl).SelectedValue = _bottomBarViewModel.PropertiesData[propertyItemIndex].ControlSelectedValue;
            }
        }

        /// <summary>
        /// All attribute facts come from the view model's SupportedAttributes table; an attribute
        /// absent from it is unsupported and the helpers below then return null or false.
        /// </summary>
        private bool IsSupportedAttribute(object wSProfileAttributeId)
        {
            return _bottomBarViewModel.SupportedAttributes.ContainsKey(wSProfileAttributeId);
        }
        
        private IFilePickerBottomBarAttributeModel GetSupportedAttribute(object wSProfileAttributeId)
        {
            if (!IsSupportedAttribute(wSProfileAttributeId))
            {
                return null;
            }

            return ((IFilePickerBottomBarAttributeModel)_bottomBarViewModel.SupportedAttributes[wSProfileAttributeId]);
        }

        private bool IsRequiredAttribute(object wSProfileAttributeId)
        {
            return (GetSupportedAttribute(wSProfileAttributeId)?.IsRequired ?? false);
        }
        
        /// <summary>
        /// The related attribute that stores an attribute's description text, or null when it has
        /// none or is unsupported.
        /// </summary>
        private object GetDescriptionProfileAttributeId(object wSProfileAttributeId)
        {
            return GetSupportedAttribute(wSProfileAttributeId)?.DescriptionProfileAttributeId;
        }

        private bool HasDescriptionProfileAttributeId(object wSProfileAttributeId)
        {
            return (!(GetDescriptionProfileAttributeId(wSProfileAttributeId) is null));
        }
        
        private bool IsSupportedAttributeComboBox(object wSProfileAttributeId)
        {
            return (GetSupportedAttribute(wSProfileAttributeId)?.IsComboBoxAttribute ?? false);
        }

        private bool IsSupportedAttributeBoolean(object wSProfileAttributeId)
        {
            return (GetSupportedAttribute(wSProfileAttributeId)?.IsBooleanAttribute ?? false);
        }

        private bool IsSupportedAttributeDate(object wSProfileAttributeId)
        {
            return (GetSupportedAttribute(wSProfileAttributeId)?.IsDateAttribute ?? false);
        }

        /// <summary>
        /// Fetches drop-down entries. Offline modes do no lookup and return the query string
        /// itself. Author, class and subclass use the user and document agents, sending * for an
        /// empty query and scoping to the location's database (null without a location); subclass
        /// also passes the class Id. Other attributes go to the custom lookup. Fetched entries have
        /// their display text reformatted.
        /// </summary>
        private object GetBottomBarPropertyDropDownData(string query, WSProfileAttributeID wSProfileAttributeId, IWRestAgency agency, string parentId = null, object customAttributeType = null, string parentAlias = null)
        {
            if (IsOfflineMode)
            {
                return query;
            }

            object dropDownData;
            switch (wSProfileAttributeId)
            {
                case WSProfileAttributeID.imProfileAuthor:
                    var userResult = agency.UserAgent.LookupUsers(new WRestQuery().Add("query", string.IsNullOrEmpty(query) ? "*" : query));
                    dropDownData = FormatPropertyResult(userResult);
                    break;
                case WSProfileAttributeID.imProfileClass:
                    var docClassResult = agency.DocumentAgent.GetDocumentClasses(Location?.WObject?.Database, new WRestQuery().Add("query", string.IsNullOrEmpty(query) ? "*" : query));
                    dropDownData = FormatPropertyResult(docClassResult);
                    break;
                case WSProfileAttributeID.imProfileSubClass:
                    var docSubClassResult = agency.DocumentAgent.GetDocumentSubClasses(Location?.WObject?.Database, parentId, new WRestQuery().Add("query", string.IsNullOrEmpty(query) ? "*" : query));
                    dropDownData = FormatPropertyResult(docSubClassResult);
                    break;
                default:
                    dropDownData = GetBottomBarCustomPropertyDropDownData(query, wSProfileAttributeId, agency, customAttributeType, parentAlias);
                    break;
            }

            return dropDownData;
        }

        /// <summary>
        /// Offline covers OpenOffline and SaveOffline.
        /// </summary>
        private bool IsOfflineMode => FilePickerMode == DialogMode.OpenOffline || FilePickerMode == DialogMode.SaveOffline;

        /// <summary>
        /// Reformats each record in place and returns the same array; null passes through.
        /// </summary>
        private static object FormatPropertyResult(object[] objectArray)
        {
            if (objectArray == null)
            {
                return null;
            }

            foreach (var item in objectArray)
            {
                FormatPropertyRecord(item);
            }

            return objectArray;
        }

        /// <summary>
        /// Rewrites the display text of users, classes, subclasses and custom attributes with the
        /// shared formatters, keyed by the record's id, Id or Name; other objects are left alone.
        /// </summary>
        private static void FormatPropertyRecord(object item)
        {
            switch (item)
            {
                case IWUser user:
                    user.full_name = FilePickerDataServiceBase.FormatUserIdFullName(user.id, user.full_name);
                    break;
                case IWDocumentClass @class:
                    @class.Description = FilePickerDataServiceBase.FormatAliasDescription(@class.Id, @class.Description);
                    break;
                case IWDocumentSubClass subclass:
                    subclass.Description = FilePickerDataServiceBase.FormatAliasDescription(subclass.Id, subclass.Description);
                    break;
                case IWCustomAttribute customAttribute:
                    customAttribute.Description = FilePickerDataServiceBase.FormatAliasDescription(customAttribute.Name, customAttribute.Description);
                    break;
            }
        }

        /// <summary>
        /// Custom2 and Custom30 need a parent alias and return null without one. Cloud servers
        /// always send a query, * when empty; others send one only when it is neither empty nor *,
        /// so on such a server * sends none and ab sends ab. A missing custom attribute type
        /// returns null.
        /// </summary>
        private object GetBottomBarCustomPropertyDropDownData(string query, WSProfileAttributeID wSProfileAttributeID, IWRestAgency agency, object customAttributeType = null, string parentAlias = null)
        {

            if(wSProfileAttributeID == WSProfileAttributeID.imProfileCustom2 || wSProfileAttributeID == WSProfileAttributeID.imProfileCustom30 )
            {
                if (string.IsNullOrEmpty(parentAlias))
                {
                    return null;
                }
            }

            var restQuery = new WRestQuery();
            if( ServerInstance.CloudWeldaVo )
            {
                restQuery.Add("query", string.IsNullOrEmpty(query) ? ("*") : query);
            }
            else if ((string.IsNullOrEmpty(query) == false) && (query != "*"))
            {
                restQuery.Add("query", query);
            }

            if (wSProfileAttributeID == WSProfileAttributeID.imProfileCustom2 || wSProfileAttributeID == WSProfileAttributeID.imProfileCustom30)
            {
                if (!string.IsNullOrEmpty(parentAlias))
                {
                    restQuery.Add("parent_alias", parentAlias);
                }
            }

            if (customAttributeType != null)
            {
                var dropDownData = agency.SearchAgent.SearchCustomProperty(Location?.WObject?.Database, (WCustomAttributType)customAttributeType, restQuery);
                return FormatPropertyResult(dropDownData);
            }
            return null;
        }

        /// <summary>
        /// Finds the first user, class, subclass or custom attribute whose id, Id or Name equals
        /// value.ToString() exactly; a null value or no match gives null.
        /// </summary>
        private static object GetItemsSourceRecord(IEnumerable itemsSource, object value)
        {
            object result = null;

            foreach (var item in itemsSource)
            {
                if (value != null)
                {
                    if ((item is IWUser user) && user.id == value.ToString())
                    {
                        return item;
                    }
                    if ((item is IWDocumentClass documentClass) && documentClass.Id == value.ToString())
                    {
                        return item;
                    }
                    if ((item is IWDocumentSubClass documentSubClass) && documentSubClass.Id == value.ToString())
                    {
                        return item;
                    }
                    if ((item is IWCustomAttribute customAttribute) && customAttribute.Name == value.ToString())
                    {
                        return item;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The string must be an exact enum name; anything else, or no rows, gives null. Otherwise
        /// the first row with that attribute is returned.
        /// </summary>
        private IFilePickerBottomBarPropertyModel GetPropertiesDataRecord(string wSProfileAttributeId)
        {
            // Enum.IsDefined with a string compares the exact, case-sensitive name.
            if (!Enum.IsDefined(typeof(WSProfileAttributeID), wSProfileAttributeId)
                || _bottomBarViewModel.PropertiesData == null)
            {
                return null;
            }

            foreach (IFilePickerBottomBarPropertyModel item in _bottomBarViewModel.PropertiesData)
            {
                if ((WSProfileAttributeID)Enum.Parse(typeof(WSProfileAttributeID), wSProfileAttributeId) == item.ProfileAttributeId)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Converts the attribute to its enum name and looks it up.
        /// </summary>
        private IFilePickerBottomBarPropertyModel GetPropertiesDataRecord(WSProfileAttributeID wSProfileAttributeId)
        {
            return GetPropertiesDataRecord(Enum.GetName(typeof(WSProfileAttributeID), wSProfileAttributeId));
        }

        private int GetPropertiesDataRecordIndex(WSProfileAttributeID wSProfileAttributeId)
        {
            return GetPropertiesDataRecordIndex(Enum.GetName(typeof(WSProfileAttributeID), wSProfileAttributeId));
        }

        /// <summary>
        /// Position of the attribute's row, or -1 for an unknown name, no rows, or no row for it.
        /// </summary>
        private int GetPropertiesDataRecordIndex(string wSProfileAttributeId)
        {
            IFilePickerBottomBarPropertyModel propertyRecord = GetPropertiesDataRecord(wSProfileAttributeId);

            if (!Enum.IsDefined(typeof(WSProfileAttributeID), wSProfileAttributeId)
                || _bottomBarViewModel.PropertiesData == null)
            {
                return -1;
            }

            if (propertyRecord == null)
            {
                return -1;
            }

            return _bottomBarViewModel.PropertiesData.IndexOf(propertyRecord);
        }

        /// <summary>
        /// The control kind follows the attribute's flags in the order combo, checkbox, date, and
        /// text box by default; unsupported attributes give null.
        /// </summary>
        private IFilePickerBottomBarPropertyModel SetBottomBarPropertyModelItem(WSProfileAttributeID wSProfileAttributeId)
        {
            if (!IsSupportedAttribute(wSProfileAttributeId))
            {
                return null;
            }

            if (((IFilePickerBottomBarAttributeModel)_bottomBarViewModel.SupportedAttributes[wSProfileAttributeId]).IsComboBoxAttribute)
            {
                return SetBottomBarPropertyModelItem(wSProfileAttributeId, "weldaVoComboBox", "FilePickerBottomBarUserControlPropertyweldaVoComboBoxStyle", _labelStyle);
            }

            if (((IFilePickerBottomBarAttributeModel)_bottomBarViewModel.SupportedAttributes[wSProfileAttributeId]).IsBooleanAttribute)
            {
                return SetBottomBarPropertyModelItem(wSProfileAttributeId, "weldaVoCheckBox", "FilePickerBottomBarUserControlPropertiesweldaVoCheckBoxStyle", _labelStyle);
            }

            if (((IFilePickerBottomBarAttributeModel)_bottomBarViewModel.SupportedAttributes[wSProfileAttributeId]).IsDateAttribute)
            {
                return SetBottomBarPropertyModelItem(wSProfileAttributeId, "DatePicker", "FilePickerBottomBarUserControlBaseDatePickerStyle", _labelStyle);
            }

            return SetBottomBarPropertyModelItem(wSProfileAttributeId, "weldaVoTextBox", "FilePickerBottomBarUserControlPropertyweldaVoTextBoxStyle", _labelStyle);
        }

        /// <summary>
        /// New rows start with every binding flag off, an empty required list and no error; the
        /// builders turn on the bindings they need. ControlName is the enum name the event handlers
        /// match against.
        /// </summary>
        private BottomBarPropertyModel SetBottomBarPropertyModelItem(WSProfileAttributeID wSProfileAttributeId, string controlType, string controlStyleKey, string labelStyleKey)
        {
            if (!IsSupportedAttribute(wSProfileAttributeId))
            {
                return null;
            }

            return new BottomBarPropertyModel()
            {
                ProfileAttributeId = wSProfileAttributeId,
                ControlName = Enum.GetName(typeof(WSProfileAttributeID), wSProfileAttributeId),
                ControlType = controlType,
                ControlStyleKey = controlStyleKey,
                LabelStyleKey = labelStyleKey,
                ControlRequiredProperties = new ObservableCollection<WSProfileAttributeID>(),
                BindControlItemsSource = false,
                BindControlSelectedValue = false,
                BindControlIsChecked = false,
                BindControlSelectedDate = false,
                BindControlText = false,
                ErrorMessage = ""
            };
        }

        /// <summary>
        /// Removes the first row for the attribute; without a row nothing changes.
        /// </summary>
        private void RemovePropertyPropertyData(WSProfileAttributeID wSProfileAttributeId)
        {
            object propertyDataRecord = GetPropertiesDataRecord(wSProfileAttributeId);

            if (propertyDataRecord != null)
            {
                _bottomBarViewModel.PropertiesData.Remove((IFilePickerBottomBarPropertyModel)propertyDataRecord);
            }
        }

        /// <summary>
        /// Label from the server's captions. For documents a missing caption table gives null; for
        /// other objects it gives an empty string.
        /// </summary>
        private string GetPropertyLabelId(WSProfileAttributeID wSProfileAttributeID, object wObject)
        {
            if (wObject is IWDocument)
            {
                return ServerInstance.Captions?.GetLabelByID(wSProfileAttributeID, "");
            }

            return ServerInstance.Captions?.GetLabelByID(wSProfileAttributeID, "") ?? string.Empty;

        }

        /// <summary>
        /// Documents and folders are read through their own GetAttributeValueByID; any other object
        /// type makes the cast throw.
        /// </summary>
        private static object GetPropertyValue(IWObject wObject, WSProfileAttributeID wSProfileAttributeId)
        {
            if (wObject is IWDocument document)
            {
                return document.GetAttributeValueByID(wSProfileAttributeId);
            }

            return ((IWFolder)wObject).GetAttributeValueByID(wSProfileAttributeId);
        }

        /// <summary>
        /// Writes one value into the document. Null only clears the attribute's description; the
        /// file type stores the selected position as NativeTypeIndex; users, classes, subclasses
        /// and custom attributes go to typed writers; any other value is written as it is. Nothing
        /// happens without a document.
        /// </summary>
        private void UpdateWDocumentProperty(WSProfileAttributeID wSProfileAttributeID, object obj)
        {
            if (obj == null)
            {
                if (_wDocument != null)
                {
                    ClearWDocumentProperty(wSProfileAttributeID);
                }
            }
            else if (wSProfileAttributeID == WSProfileAttributeID.imProfileType)
            {
                if (_wDocument != null)
                {
                    _wDocument.NativeTypeIndex = SelectedFileTypeFilterIndex;
                }
            }
            else if (obj != null && _wDocument != null && obj is IWUser user)
            {
                SetWDocumentUserPoperty(wSProfileAttributeID, user);
            }
            else if (obj != null && _wDocument != null && obj is IWDocumentClass @class)
            {
                SetWDocumentClassProperty(wSProfileAttributeID, @class);
            }
            else if (obj != null && _wDocument != null && obj is IWDocumentSubClass subclass)
            {
                SetWDocumentSubClassProperty(wSProfileAttributeID, subclass);
            }
            else if (obj != null && _wDocument != null && obj is IWCustomAttribute customAttribute)
            {
                SetWDocumentCustomProperty(wSProfileAttributeID, customAttribute);
            }
            else if (_wDocument != null)
            {
                _wDocument.SetAttributeByID(wSProfileAttributeID, obj);
            }
        }

        /// <summary>
        /// Clears only the description attribute; the attribute itself is left untouched.
        /// </summary>
        private void ClearWDocumentProperty(WSProfileAttributeID wSProfileAttributeID)
        {
            if (_wDocument == null)
            {
                return;
            }

            if (HasDescriptionProfileAttributeId(wSProfileAttributeID))
            {
                _wDocument.SetAttributeByID(
                (WSProfileAttributeID)GetDescriptionProfileAttributeId(wSProfileAttributeID),
                    "");
            }
        }

        /// <summary>
        /// Writes the trimmed user id, and the trimmed full name into the description attribute
        /// when there is one and the name is not null.
        /// </summary>
        private void SetWDocumentUserPoperty(WSProfileAttributeID wSProfileAttributeID, IWUser wUser)
        {
            if (_wDocument == null)
            {
                return;
            }

            _wDocument.SetAttributeByID(wSProfileAttributeID, wUser.id.Trim());

            if (HasDescriptionProfileAttributeId(wSProfileAttributeID) && wUser.full_name != null)
            {
                _wDocument.SetAttributeByID((WSProfileAttributeID)GetDescriptionProfileAttributeId(wSProfileAttributeID), wUser.full_name.Trim());
            }
        }

        /// <summary>
        /// Writes the trimmed class Id and, when configured, its trimmed Description.
        /// </summary>
        private void SetWDocumentClassProperty(WSProfileAttributeID wSProfileAttributeID, IWDocumentClass wDocumentClass)
        {
            if (_wDocument == null)
            {
                return;
            }

            _wDocument.SetAttributeByID(wSProfileAttributeID, wDocumentClass.Id.Trim());

            if (HasDescriptionProfileAttributeId(wSProfileAttributeID))
            {
                _wDocument.SetAttributeByID((WSProfileAttributeID)GetDescriptionProfileAttributeId(wSProfileAttributeID), wDocumentClass.Description.Trim());
            }
        }

        /// <summary>
        /// Writes the trimmed subclass Id and, when configured, its trimmed Description.
        /// </summary>
        private void SetWDocumentSubClassProperty(WSProfileAttributeID wSProfileAttributeID, IWDocumentSubClass wDocumentSubClass)
        {
            if (_wDocument == null)
            {
                return;
            }

            _wDocument.SetAttributeByID(wSProfileAttributeID, wDocumentSubClass.Id.Trim());

            if (HasDescriptionProfileAttributeId(wSProfileAttributeID))
            {
                _wDocument.SetAttributeByID((WSProfileAttributeID)GetDescriptionProfileAttributeId(wSProfileAttributeID), wDocumentSubClass.Description.Trim());
            }
        }

        /// <summary>
        /// Writes the custom attribute's Name untrimmed and, when configured, its trimmed
        /// Description.
        /// </summary>
        private void SetWDocumentCustomProperty(WSProfileAttributeID wSProfileAttributeID, IWCustomAttribute wCustomAttribute)
        {

            if (_wDocument == null)
            {
                return;
            }

            _wDocument.SetAttributeByID(wSProfileAttributeID, wCustomAttribute.Name);

            if (HasDescriptionProfileAttributeId(wSProfileAttributeID))
            {
                _wDocument.SetAttributeByID((WSProfileAttributeID)GetDescriptionProfileAttributeId(wSProfileAttributeID), wCustomAttribute.Description.Trim());
            }
        }

        /// <summary>
        /// Sets each listed attribute to an empty string, and also its description attribute when
        /// the attribute is supported and has one.
        /// </summary>
        private void ClearWDocumentRequiredProperties(ObservableCollection<WSProfileAttributeID> toClearDocumentProperties)
        {
            foreach (WSProfileAttributeID item in toClearDocumentProperties)
            {
                Document.SetAttributeByID(item, "");

                if (IsSupportedAttribute(item))
                {
                    if(!(GetDescriptionProfileAttributeId(item) is null))
                        Document.SetAttributeByID(
                            (WSProfileAttributeID)GetDescriptionProfileAttributeId(item),
                            "");
                }
            }
        }

        /// <summary>
        /// Before the rows are written back, empties the attributes they may fill: always name and
        /// author, then the class and its description, the class's required fields with their
        /// descriptions and, when the class requires a subclass, that subclass's required fields.
        /// Custom1 also clears Custom2 and Custom30 also clears Custom29. Each missing step (no
        /// class, unknown class, no subclass, unknown subclass) clears what has been collected so
        /// far.
        /// </summary>
        private void ClearDocumentProperties()
        {
            ObservableCollection<WSProfileAttributeID> toClearDocumentProperties = new ObservableCollection<WSProfileAttributeID>
            {
                WSProfileAttributeID.imProfileName,
                WSProfileAttributeID.imProfileAuthor
            };
            
            if (GetPropertyValue(Document, WSProfileAttributeID.imProfileClass) == null
                || GetPropertyValue(Document, WSProfileAttributeID.imProfileClass).ToString().Trim() == string.Empty)
            {
                ClearWDocumentRequiredProperties(toClearDocumentProperties);
                return;
            }

            // The class is looked up again on the server by the document's value to learn its
            // required fields.
            object controlSelectedClassValue = GetItemsSourceRecord((IEnumerable)GetBottomBarPropertyDropDownData(GetPropertyValue(Document, WSProfileAttributeID.imProfileClass).ToString(), WSProfileAttributeID.imProfileClass, ServerInstance.RestAgency), GetPropertyValue(Document, WSProfileAttributeID.imProfileClass));
            toClearDocumentProperties.Add(WSProfileAttributeID.imProfileClass);
            AddAttributeDescriptionToList(toClearDocumentProperties, WSProfileAttributeID.imProfileClass);
            
            if (controlSelectedClassValue == null)
            {
                ClearWDocumentRequiredProperties(toClearDocumentProperties);
                return;
            }
                
            // A class requiring Custom1 adds Custom1, its description, Custom2 and Custom2's
            // description, skipping descriptions that are not configured.
            foreach (WSProfileAttributeID item in ((IWDocumentClass)controlSelectedClassValue).RequiredFields)
            {
                toClearDocumentProperties.Add(item);
                AddAttributeDescriptionToList(toClearDocumentProperties, item);

                switch (item)
                {
                    case WSProfileAttributeID.imProfileCustom1:
                        toClearDocumentProperties.Add(WSProfileAttributeID.imProfileCustom2);
                        AddAttributeDescriptionToList(toClearDocumentProperties,
                            WSProfileAttributeID.imProfileCustom2);
                        break;
                    case WSProfileAttributeID.imProfileCustom30:
                        toClearDocumentProperties.Add(WSProfileAttributeID.imProfileCustom29);
                        AddAttributeDescriptionToList(toClearDocumentProperties,
                            WSProfileAttributeID.imProfileCustom29);
                        break;
                }
            }

            if (!((IWDocumentClass)controlSelectedClassValue).RequiredSubClass)
            {
                ClearWDocumentRequiredProperties(toClearDocumentProperties);
                return;
            }

            if (GetPropertyValue(Document, WSProfileAttributeID.imProfileSubClass) == null
                || GetPropertyValue(Document, WSProfileAttributeID.imProfileSubClass).ToString().Trim() == string.Empty)
            {
                ClearWDocumentRequiredProperties(toClearDocumentProperties);
                return;
            }

            object controlSelectedSubClassValue = GetItemsSourceRecord((IEnumerable)GetBottomBarPropertyDropDownData(GetPropertyValue(Document, WSProfileAttributeID.imProfileSubClass).ToString(), WSProfileAttributeID.imProfileSubClass, ServerInstance.RestAgency, ((IWDocumentClass)controlSelectedClassValue).Id), GetPropertyValue(Document, WSProfileAttributeID.imProfileSubClass));

            if (controlSelectedSubClassValue == null)
            {
                ClearWDocumentRequiredProperties(toClearDocumentProperties);
                return;
            }

            // The subclass's required fields are cleared along with those collected above.
            foreach (WSProfileAttributeID item in ((IWDocumentSubClass)controlSelectedSubClassValue).RequiredFields)
            {
                toClearDocumentProperties.Add(item);
                AddAttributeDescriptionToList(toClearDocumentProperties, item);

                switch (item)
                {
                    case WSProfileAttributeID.imProfileCustom1:
                        toClearDocumentProperties.Add(WSProfileAttributeID.imProfileCustom2);
                        AddAttributeDescriptionToList(toClearDocumentProperties,
                            WSProfileAttributeID.imProfileCustom2);
                        break;
                    case WSProfileAttributeID.imProfileCustom30:
                        toClearDocumentProperties.Add(WSProfileAttributeID.imProfileCustom29);
                        AddAttributeDescriptionToList(toClearDocumentProperties,
                            WSProfileAttributeID.imProfileCustom29);
                        break;
                }
            }

            ClearWDocumentRequiredProperties(toClearDocumentProperties);
        }
        
        /// <summary>
        /// Order: clear first, then the title, the file type, then each row in display order.
        /// </summary>
        private void UpdateDocumentProperty()
        {
            ClearDocumentProperties();
            UpdateDocumentProperty(WSProfileAttributeID.imProfileName);
            UpdateDocumentProperty(WSProfileAttributeID.imProfileType);

            foreach (IFilePickerBottomBarPropertyModel propertyDataItem in _bottomBarViewModel.PropertiesData)
            {
                UpdateDocumentProperty(propertyDataItem.ProfileAttributeId);
            }
        }

        /// <summary>
        /// Writes one attribute from its row by the combo, checkbox, date or text rules for its
        /// kind. The file type is always written from the selected position, and the name falls
        /// back to the title text when there is no name row.
        /// </summary>
        private void UpdateDocumentProperty(WSProfileAttributeID wSProfileAttributeID)
        {
            if (_wDocument == null)
            {
                return;
            }

            int propertyDataRecordIndex;
            object wDocumentPropertyValue;
            IFilePickerBottomBarPropertyModel propertyDataRecord = null;

            propertyDataRecordIndex = GetPropertiesDataRecordIndex(wSProfileAttributeID);
            wDocumentPropertyValue = _wDocument.GetAttributeValueByID(wSProfileAttributeID);

            if (wSProfileAttributeID == WSProfileAttributeID.imProfileType)
            {
                UpdateWDocumentProperty(wSProfileAttributeID, SelectedFileTypeFilterIndex);
                return;
            }

            if (propertyDataRecordIndex >= 0)
            {
                propertyDataRecord = GetPropertiesDataRecord(wSProfileAttributeID);
            }

            if (propertyDataRecordIndex >= 0 && propertyDataRecord != null && IsSupportedAttributeComboBox(wSProfileAttributeID))
            {
                UpdateDocPropAttrComboBox(wSProfileAttributeID, wDocumentPropertyValue, propertyDataRecord);
            }
            else if (propertyDataRecordIndex >= 0 && propertyDataRecord != null && IsSupportedAttributeBoolean(wSProfileAttributeID))
            {
                UpdateDocPropAttrBoolean(wSProfileAttributeID, wDocumentPropertyValue, propertyDataRecord);
            }
            else if (propertyDataRecordIndex >= 0 && propertyDataRecord != null && IsSupportedAttributeDate(wSProfileAttributeID))
            {
                UpdateDocPropAttrDate(wSProfileAttributeID, wDocumentPropertyValue, propertyDataRecord);
            }
            else if (propertyDataRecordIndex >= 0 && propertyDataRecord != null)
            {
                UpdateDocPropAttr(wSProfileAttributeID, wDocumentPropertyValue, propertyDataRecord);
            }
            else if(wSProfileAttributeID == WSProfileAttributeID.imProfileName)
            {
                _wDocument.SetAttributeByID(wSProfileAttributeID, _bottomBarViewModel.DocumentTitle);
            }
        }

        /// <summary>
        /// Combo rows: with both values set the document changes only if they differ; with only the
        /// row set it is written; with no row value the author, class and subclass descriptions are
        /// cleared and custom attributes are left as they are.
        /// </summary>
        private void UpdateDocPropAttrComboBox(WSProfileAttributeID wSProfileAttributeID, object wDocumentPropertyValue, IFilePickerBottomBarPropertyModel bottomBarPropertyModel)
        {
            if (wDocumentPropertyValue != null && bottomBarPropertyModel.ControlSelectedValue != null)
            {
                UpdateDocPropAttrComboBox_NotNull(wSProfileAttributeID, wDocumentPropertyValue, bottomBarPropertyModel);
            }
            else if (wDocumentPropertyValue == null && bottomBarPropertyModel.ControlSelectedValue != null)
            {
                UpdateDocPropAttrComboBox_NullNotNull(wSProfileAttributeID, bottomBarPropertyModel);
            }
            else
            {
                switch (wSProfileAttributeID)
                {
                    case WSProfileAttributeID.imProfileAuthor:
                    case WSProfileAttributeID.imProfileClass:
                    case WSProfileAttributeID.imProfileSubClass:
                        UpdateWDocumentProperty(wSProfileAttributeID, null);
                        break;
                }
            }
        }
        
        /// <summary>
        /// Compares trimmed values, so a stored DOC with a trailing space equals a selected class
        /// with Id DOC and nothing is written. The casts assume the row holds the type its
        /// attribute uses.
        /// </summary>
        private void UpdateDocPropAttrComboBox_NotNull(WSProfileAttributeID wSProfileAttributeID, object wDocumentPropertyValue, IFilePickerBottomBarPropertyModel bottomBarPropertyModel)
        {
            switch (wSProfileAttributeID)
            {
                case WSProfileAttributeID.imProfileAuthor:
                    if (wDocumentPropertyValue.ToString().Trim() != ((IWUser)bottomBarPropertyModel.ControlSelectedValue).id.Trim())
                    {
                        UpdateWDocumentProperty(wSProfileAttributeID, (IWUser)bottomBarPropertyModel.ControlSelectedValue);
                    }
                    break;
                
                case WSProfileAttributeID.imProfileClass:
                    if (wDocumentPropertyValue.ToString().Trim() != ((IWDocumentClass)bottomBarPropertyModel.ControlSelectedValue).Id.Trim())
                    {
                        UpdateWDocumentProperty(wSProfileAttributeID, (IWDocumentClass)bottomBarPropertyModel.ControlSelectedValue);
                    }
                    break;
                
                case WSProfileAttributeID.imProfileSubClass:
                    if (wDocumentPropertyValue.ToString().Trim() != ((IWDocumentSubClass)bottomBarPropertyModel.ControlSelectedValue).Id.Trim())
                    {
                        UpdateWDocumentProperty(wSProfileAttributeID, (IWDocumentSubClass)bottomBarPropertyModel.ControlSelectedValue);
                    }
                    break;
                
                case WSProfileAttributeID.imProfileCustom1:
                case WSProfileAttributeID.imProfileCustom3:
                case WSProfileAttributeID.imProfileCustom4:
                case WSProfileAttributeID.imProfileCustom5:
                case WSProfileAttributeID.imProfileCustom6:
                case WSProfileAttributeID.imProfileCustom7:
                case WSProfileAttributeID.imProfileCustom8:
                case WSProfileAttributeID.imProfileCustom9:
                case WSProfileAttributeID.imProfileCustom10:
                case WSProfileAttributeID.imProfileCustom11:
                case WSProfileAttributeID.imProfileCustom12:
                case WSProfileAttributeID.imProfileCustom2:
                case WSProfileAttributeID.imProfileCustom29:
                case WSProfileAttributeID.imProfileCustom30:
                    if (wDocumentPropertyValue.ToString().Trim() != ((IWCustomAttribute)bottomBarPropertyModel.ControlSelectedValue).Name.Trim())
                    {
                        UpdateWDocumentProperty(wSProfileAttributeID, (IWCustomAttribute)bottomBarPropertyModel.ControlSelectedValue);
                    }
                    break;
            }
        }
        
        private void UpdateDocPropAttrComboBox_NullNotNull(WSProfileAttributeID wSProfileAttributeID, IFilePickerBottomBarPropertyModel bottomBarPropertyModel)
        {
            switch (wSProfileAttributeID)
            {
                case WSProfileAttributeID.imProfileAuthor:
                    UpdateWDocumentProperty(wSProfileAttributeID, (IWUser)bottomBarPropertyModel.ControlSelectedValue);
                    break;
                
                case WSProfileAttributeID.imProfileClass:
                    UpdateWDocumentProperty(wSProfileAttributeID, (IWDocumentClass)bottomBarPropertyModel.ControlSelectedValue);
                    break;
                
                case WSProfileAttributeID.imProfileSubClass:
                    UpdateWDocumentProperty(wSProfileAttributeID, (IWDocumentSubClass)bottomBarPropertyModel.ControlSelectedValue);
                    break;
                
                case WSProfileAttributeID.imProfileCustom1:
                case WSProfileAttributeID.imProfileCustom3:
                case WSProfileAttributeID.imProfileCustom4:
                case WSProfileAttributeID.imProfileCustom5:
                case WSProfileAttributeID.imProfileCustom6:
                case WSProfileAttributeID.imProfileCustom7:
                case WSProfileAttributeID.imProfileCustom8:
                case WSProfileAttributeID.imProfileCustom9:
                case WSProfileAttributeID.imProfileCustom10:
                case WSProfileAttributeID.imProfileCustom11:
                case WSProfileAttributeID.imProfileCustom12:
                case WSProfileAttributeID.imProfileCustom2:
                case WSProfileAttributeID.imProfileCustom29:
                case WSProfileAttributeID.imProfileCustom30:
                    UpdateWDocumentProperty(wSProfileAttributeID, (IWCustomAttribute)bottomBarPropertyModel.ControlSelectedValue);
                    break;
            }
        }
        
        /// <summary>
        /// Writes the checkbox state when the document has no value or a different one.
        /// </summary>
        private void UpdateDocPropAttrBoolean(WSProfileAttributeID wSProfileAttributeID, object wDocumentPropertyValue, IFilePickerBottomBarPropertyModel bottomBarPropertyModel)
        {
            if (wDocumentPropertyValue == null || Convert.ToBoolean(wDocumentPropertyValue) != bottomBarPropertyModel.ControlIsChecked)
            {
                _wDocument.SetAttributeByID(wSProfileAttributeID, bottomBarPropertyModel.ControlIsChecked);
            }
        }

        /// <summary>
        /// Writes the picked date when the document lacks it or differs; a cleared picker clears a
        /// stored date.
        /// </summary>
        private void UpdateDocPropAttrDate(WSProfileAttributeID wSProfileAttributeID, object wDocumentPropertyValue, IFilePickerBottomBarPropertyModel bottomBarPropertyModel)
        {
            if (bottomBarPropertyModel.ControlSelectedDate != null)
            {
                if (wDocumentPropertyValue == null || Convert.ToDateTime(wDocumentPropertyValue) != Convert.ToDateTime(bottomBarPropertyModel.ControlSelectedDate))
                {
                    _wDocument.SetAttributeByID(wSProfileAttributeID, bottomBarPropertyModel.ControlSelectedDate);
                }
            }
            else if (wDocumentPropertyValue != null)
            {
                _wDocument.SetAttributeByID(wSProfileAttributeID, null);
            }
        }

        /// <summary>
        /// Writes the box text when the document lacks it or differs by exact comparison; a null
        /// text clears a stored value.
        /// </summary>
        private void UpdateDocPropAttr(WSProfileAttributeID wSProfileAttributeID, object wDocumentPropertyValue, IFilePickerBottomBarPropertyModel bottomBarPropertyModel)
        {
            if (bottomBarPropertyModel.ControlText != null)
            {
                if (wDocumentPropertyValue == null || wDocumentPropertyValue.ToString() != bottomBarPropertyModel.ControlText)
                {
                    _wDocument.SetAttributeByID(wSProfileAttributeID, bottomBarPropertyModel.ControlText);
                }
            }
            else if (wDocumentPropertyValue != null)
            {
                _wDocument.SetAttributeByID(wSProfileAttributeID, null);
            }
        }
        
        /// <summary>
        /// Called for a Browse click while _openFolderWorkSpace is false: a selected container
        /// raises OpenWorkSpaceFolder; otherwise, inside a folder with actions, the first action is
        /// raised.
        /// </summary>
        private void ProcessBrowseActionEvent()
        {
            if (GridSelectedItem is IFilePickerContainer)
            {
                OpenWorkSpaceFolder?.Invoke(this, DefaultAction ?? null);
            }
            else if (Location is IFilePickerFolder && Actions.Any())
            {
                ActionSelected?.Invoke(this, Actions.ToArray()[0]);
            }
        }

        /// <summary>
        /// Marks and records errors for the title, the file type and every text-box or combo row;
        /// checkbox and date rows are not checked. A title or text box of only spaces counts as
        /// missing, and a combo is missing when its row has no value. The cast needs the concrete
        /// FilePickerBottomBar view.
        /// </summary>
        private void ValidatePropertiesData()
        {
            _validationResults.Clear();

            FilePickerBottomBar BottomBarUserControl = (FilePickerBottomBar)_bottomBarView;

            bool isDocumentTitlehasError = string.IsNullOrEmpty(_bottomBarViewModel.DocumentTitle?.Trim());
            string titleError = isDocumentTitlehasError ? "Missing document title." : string.Empty;
            ((weldaVoTextBox)BottomBarUserControl.FilePickerBottomBarUserControlweldaVoTextBoxDocTitle).weldaVoTextBoxHasError = isDocumentTitlehasError;
            ((weldaVoTextBox)BottomBarUserControl.FilePickerBottomBarUserControlweldaVoTextBoxDocTitle).weldaVoTextBoxErrorText = titleError;
            // The title result is recorded under the description attribute's name, and labels lose
            // their colons.
            _validationResults.Add(new FilePickerValidationResult()
            {
                ProfileAttributeId = Enum.GetName(typeof(WSProfileAttributeID), WSProfileAttributeID.imProfileDescription),
                HasError = isDocumentTitlehasError,
                ErrorMessage = titleError,
                LabelText = _bottomBarView.DocTitleLabelText.Replace(":", "")
            });

            bool isFileTypehasError = _bottomBarViewModel.FileTypeSelectedIndex < 0;
            string fileTypeError = isFileTypehasError ? "Did not select file type." : string.Empty;
            ((weldaVoComboBox)BottomBarUserControl.FilePickerBottomBarUserControlweldaVoComboBoxFileType).weldaVoHasError = isFileTypehasError;
            ((weldaVoComboBox)BottomBarUserControl.FilePickerBottomBarUserControlweldaVoComboBoxFileType).weldaVoErrorText = fileTypeError;
            _validationResults.Add(new FilePickerValidationResult()
            {
                ProfileAttributeId = Enum.GetName(typeof(WSProfileAttributeID), WSProfileAttributeID.imProfileType),
                HasError = isFileTypehasError,
                ErrorMessage = fileTypeError,
                LabelText = _bottomBarView.FileTypeLabelText.Replace(":", "")
            });

            foreach (IFilePickerBottomBarPropertyModel propertyModel in _bottomBarViewModel.PropertiesData)
            {
                FilePickerValidationResult propertyValidationResult = null;

                switch (propertyModel.PropertyControl)
                {
                    case weldaVoTextBox textControl:
                        textControl.weldaVoTextBoxHasError = string.IsNullOrEmpty(((TextBox)textControl).Text.Trim());
                        textControl.weldaVoTextBoxErrorText = textControl.weldaVoTextBoxHasError ? "Missing property value." : string.Empty;
                        propertyValidationResult = new FilePickerValidationResult()
                        {
                            ProfileAttributeId = propertyModel.ProfileAttributeId.ToString(),
                            HasError = textControl.weldaVoTextBoxHasError,
                            ErrorMessage = textControl.weldaVoTextBoxErrorText,
                            LabelText = propertyModel.LabelText.Replace(":", "")
                        };
                        break;
                    
                    case weldaVoComboBox dropDownControl:
                        dropDownControl.weldaVoHasError = propertyModel.ControlSelectedValue == null;
                        dropDownControl.weldaVoErrorText = dropDownControl.weldaVoHasError ? "Missing property value." : string.Empty;
                        propertyValidationResult = new FilePickerValidationResult()
                        {
                            ProfileAttributeId = propertyModel.ProfileAttributeId.ToString(),
                            HasError = dropDownControl.weldaVoHasError,
                            ErrorMessage = dropDownControl.weldaVoErrorText,
                            LabelText = propertyModel.LabelText.Replace(":", "")
                        };
                        break;
                }

                if (propertyValidationResult != null)
                {
                    _validationResults.Add(propertyValidationResult);
                }
            }
        }

        /// <summary>
        /// Display name with extension for documents, document shortcuts and emails; every other
        /// item, or none, gives an empty string. The extension is lowercased, so Report with DOCX
        /// becomes Report.docx. The document and shortcut branches skip emails, so the email branch
        /// adds the extension once.
        /// </summary>
        private static string GetWObjectNameExtension(IFilePickerItem filePickerItem)
        {
            string name = "";

            if (filePickerItem == null
                || filePickerItem.WObject == null
                || ((filePickerItem.WObject.ObjectType != WSTypes.WSTypes_Document)
                    && (filePickerItem.WObject.ObjectType != WSTypes.WSTypes_DocumentShortcut)
                    && (filePickerItem.WObject.ObjectType != WSTypes.WST_Email)))
            {
                return name;
            }

            if ((filePickerItem.WObject.ObjectType != WSTypes.WSTypes_Document)
                && (filePickerItem.WObject.ObjectType != WSTypes.WSTypes_DocumentShortcut)
                && (filePickerItem.WObject.ObjectType != WSTypes.WST_Email))
            {
                name = filePickerItem.Name;
                return name;
            }

            name = filePickerItem.Name;
            IWDocument document = filePickerItem.WObject as IWDocument;

            if (document != null && !string.IsNullOrEmpty(document.DocExtension))
            {
                if (!(filePickerItem.WObject is IWEmail))
                {
                    name = name + "." + document.DocExtension.ToLower();
                }
            }

            IWDocumentShortcut docShort = filePickerItem.WObject as IWDocumentShortcut;

            if (docShort != null && !string.IsNullOrEmpty(docShort.DocExtension))
            {
                if (!(filePickerItem.WObject is IWEmail))
                {
                    name = name + "." + docShort.DocExtension.ToLower();
                }
            }

            IWEmail email = filePickerItem.WObject as IWEmail;

            if (email != null && !string.IsNullOrEmpty(email.DocExtension))
            {
                name = name + "." + email.DocExtension.ToLower();
            }
            return name;
        }
        
        /// <summary>
        /// Mirrors the constructor's subscriptions one for one.
        /// </summary>
        private void UnregisterEventHandlers()
        {
            _bottomBarView.BottomBar_Loaded -= BottomBarPresenter_Loaded;
            _bottomBarView.BottomBar_ServerSelectionChanged -= BottomBarPresenter_ServerSelectionChanged;
            _bottomBarView.BottomBar_OpenPropertiesClicked -= BottomBarPresenter_OpenPropertiesClicked;
            _bottomBarView.BottomBar_OpenSaveClicked -= BottomBarPresenter_OpenSaveClicked;
            _bottomBarView.BottomBar_CancelClicked -= BottomBarPresenter_CancelClicked;
            _bottomBarView.OpenOptionSelected -= OnOpenOptionSelected;
            _bottomBarView.BottomBar_weldaVoComboBoxSelectionChanged -= BottomBarPresenter_weldaVoComboBoxSelectionChanged;
            _bottomBarView.BottomBar_weldaVoComboBoxweldaVoTextChanged -= BottomBarPresenter_weldaVoComboBoxweldaVoTextChanged;
            _bottomBarView.BottomBar_weldaVoComboBoxDropDownClosed -= BottomBar_weldaVoComboBoxDropDownClosed;
            _bottomBarView.BottomBar_weldaVoTextBoxTextChanged -= BottomBarPresenter_weldaVoTextBoxTextChanged;
            _bottomBarView.BottomBar_weldaVoCheckBoxChecked -= BottomBarPresenter_weldaVoCheckBoxChecked;
            _bottomBarView.BottomBar_weldaVoCheckBoxUnChecked -= BottomBarPresenter_weldaVoCheckBoxUnChecked;
            _bottomBarView.BottomBar_DatePickerSelectedDateChanged -= BottomBarPresenter_DatePickerSelectedDateChanged;
            _bottomBarView.BottomBar_weldaVoComboBoxGotFocus -= BottomBarPresenter_weldaVoComboBoxGotFocus;
        }
        
        /// <summary>
        /// True only for a non-empty selection made entirely of containers.
        /// </summary>
        private static bool IsOnlyContainerSelected(IFilePickerItem[] gridSelectedItems)
        {
            if (gridSelectedItems == null || gridSelectedItems.Length == 0)
            {
                return false;
            }
            return gridSelectedItems.All(item => item is IFilePickerContainer);
        }
        
        /// <summary>
        /// Builds the analytics payload for an event id: the changed optional properties, the
        /// missing required properties (appended to the running list), or the number of configured
        /// servers; other ids give an empty dictionary.
        /// </summary>
        public Dictionary<string, object> GetFilePickerAnalyticInfo(string eventId)
        {
            Dictionary<string, object> info = new Dictionary<string, object>();
            switch (eventId)
            {
                case "Optional Properties Updated":
                    info = FilePickerPresenterCommon.MergeDictionaries(info, new Dictionary<string, object> { { "propertiesUpdated", _segmentOptPropUpdated } });
                    break;
                case "Required Properties are Missing":
                    _segmentErrProps.AddRange(_validationResults.Where(item => item.HasError).Select(item => new weldaVo.iwFilePicker.ProfilePanel.FilePickerProfPropSegmentModel { id = item.ProfileAttributeId.ToString(), label = item.LabelText }));
                    info["requiredPropertiesMissing"] = _segmentErrProps;
                    break;
                case "Server Updated":
                    info["numServers"] = _iWFormServerList.servers.Length;
                    break;
            }
            return info;
        }

        /// <summary>
        /// Sends the event and its payload through the shared segment handler.
        /// </summary>
        public void Track(string eventId)
        {
            FilePickerSegmentHandler.SendDataToSegment(eventId, GetFilePickerAnalyticInfo(eventId));
        }

        /// <summary>
        /// Position of the entry matching value by user id, class or subclass Id, or custom Name,
        /// comparing only like types; -1 for a null value or no match. For [A, B, C] and a copy of
        /// C the result is 2.
        /// </summary>
        private static int GetItemsSourceRecordIndex(IEnumerable itemsSource, object value)
        {
            int result = 0;

            if (value == null)
            {
                return -1;
            }

            foreach (var item in itemsSource)
            {
                if (item is IWUser itemIWUser && value is IWUser valueIWUser)
                {
                    if (itemIWUser.id == valueIWUser.id)
                    {
                        return result;
                    }
                }

                if (item is IWDocumentClass itemIWDocumentClass && value is IWDocumentClass valueIWDocumentClass)
                {
                    if (itemIWDocumentClass.Id == valueIWDocumentClass.Id)
                    {
                        return result;
                    }
                }

                if (item is IWDocumentSubClass itemIWDocumentSubClass && value is IWDocumentSubClass valueIWDocumentSubClass)
                {
                    if (itemIWDocumentSubClass.Id == valueIWDocumentSubClass.Id)
                    {
                        return result;
                    }
                }

                if (item is IWCustomAttribute itemIWCustomAttribute && value is IWCustomAttribute valueIWCustomAttribute)
                {
                    if (itemIWCustomAttribute.Name == valueIWCustomAttribute.Name)
                    {
                        return result;
                    }
                }

                result += 1;
            }

            return -1;
        }
        
        /// <summary>
        /// Appends the description attribute of the given attribute, if one is configured.
        /// </summary>
        private void AddAttributeDescriptionToList(ObservableCollection<WSProfileAttributeID> attributeList, WSProfileAttributeID wSProfileAttributeID)
        {
            if (!HasDescriptionProfileAttributeId(wSProfileAttributeID))
            {
                return;
            }

            attributeList.Add((WSProfileAttributeID)GetDescriptionProfileAttributeId(wSProfileAttributeID));
        }
        
        /// <summary>
        /// Writes the description text into the attribute's description field; without a document
        /// or a configured description field nothing happens.
        /// </summary>
        private void UpdateDocComboBoxAttriDesc(WSProfileAttributeID wSProfileAttributeID, string descriptionText)
        {
            var descriptionFieldType = GetDescriptionProfileAttributeId(wSProfileAttributeID);
            WSProfileAttributeID descriptionField;
            if (Document != null && descriptionFieldType is WSProfileAttributeID)
            {
                descriptionField = (WSProfileAttributeID)descriptionFieldType;
            }
            else
            {
                return;
            }

            Document.SetAttributeByID(descriptionField, descriptionText);
        }

        /// <summary>
        /// Detaches the view handlers when called with disposing true; with false nothing is done.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                UnregisterEventHandlers();
            }
        }

        /// <summary>
        /// Public disposal entry; afterwards the presenter no longer reacts to view events.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Settable factory; by default it calls the protected constructor, and another creator can
        /// be installed in its place.
        /// </summary>
        public static Func<IFilePickerBottomBarView, IWEnumFormType, IFilePickerBottomBarPresenter> CreateInstance { get; set; } = (IFilePickerBottomBarView view, IWEnumFormType formType) => new FilePickerBottomBarPresenter(view, formType);
    }
}
