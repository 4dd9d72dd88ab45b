/*
 * A WPF user control that serves as the bottom bar of a file picker in both open and save modes.
 * Its dependency properties expose title, file type, server connection, action, text and
 * visibility settings for two-way binding, and handlers for its child controls re-raise their
 * events as public events for listeners. The properties area is built at run time from
 * PropertiesItemsSource: each item is read by reflection for names such as ControlType and
 * ControlName, and a matching control is created, labelled, bound to the item and placed in its
 * own StackPanel. Setting a non-null source rebuilds that area, and a collection that raises
 * CollectionChanged then adds or removes single panels, which are matched by ControlName plus
 * _StackPanel. Changing the mode, the selected server or the properties source moves focus to the
 * document title box and selects its text, and the open/save dropdown can be filtered to hide one
 * option.
 */
using weldaVo.Common.Properties;
using weldaVo.iwFilePicker.BottomBar;
using weldaVo.iwFilePicker.BottomBar.Models;
using weldaVo.Work.Tools.WPickerData;
using lordeTo.Buttons;
using lordeTo.CheckBoxes;
using lordeTo.ComboBox;
using lordeTo.TextBox;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using File = System.IO.File;

namespace weldaVo.iwFilePicker
{
    /// <summary>
    /// There is only one instance of this user control created that is bound to the view model.
    /// It contains the bottom bar of both the file picker - save and open modes.
    /// All the controls of the bottom bar are not visible, but will be in the visual tree.
    /// </summary>
    public partial class FilePickerBottomBar : UserControl, IFilePickerBottomBarView
    {
        #region Dependency Properties
        /// <summary>
        /// Defaults to Open and binds two-way unless a binding says otherwise. Any change runs
        /// OnFilePickerBottomBarPropertyChanged, which moves focus to the document title box and
        /// selects its text.
        /// </summary>
        public static readonly DependencyProperty FilePickerModeProperty =
            DependencyProperty.Register("FilePickerMode", typeof(DialogMode), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata(DialogMode.Open, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnFilePickerBottomBarPropertyChanged));
        /// <summary>
        /// Like most properties here it binds two-way by default, so a binding on it with no
        /// explicit Mode also writes back to its source. It defaults to an empty string rather than
        /// null.
        /// </summary>
        public static readonly DependencyProperty DocumentTitleProperty =
            DependencyProperty.Register("DocumentTitle", typeof(string), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty FileTypeItemsSourceProperty =
            DependencyProperty.Register("FileTypeItemsSource", typeof(IEnumerable), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty FileTypeDisplayMemberPathProperty =
            DependencyProperty.Register("FileTypeDisplayMemberPath", typeof(string), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// -1 is the WPF Selector value for no selection, so nothing is selected until a binding
        /// supplies an index.
        /// </summary>
        public static readonly DependencyProperty FileTypeSelectedIndexProperty =
            DependencyProperty.Register("FileTypeSelectedIndex", typeof(int), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty FileTypeSelectedItemProperty =
            DependencyProperty.Register("FileTypeSelectedItem", typeof(object), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty ServerConnectionItemsSourceProperty =
            DependencyProperty.Register("ServerConnectionItemsSource", typeof(IEnumerable), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty ServerConnectionDisplayMemberPathProperty =
            DependencyProperty.Register("ServerConnectionDisplayMemberPath", typeof(string), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty ServerConnectionSelectedIndexProperty =
            DependencyProperty.Register("ServerConnectionSelectedIndex", typeof(int), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// Unlike the server index, the selected server item has a change callback, so picking
        /// another server also refocuses and selects the document title text.
        /// </summary>
        public static readonly DependencyProperty ServerConnectionSelectedItemProperty =
            DependencyProperty.Register("ServerConnectionSelectedItem", typeof(object), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnFilePickerBottomBarPropertyChanged));
        /// <summary>
        /// The default text Open is used only while no binding or setter supplies another value;
        /// SaveModeButtonText below works the same way with Save.
        /// </summary>
        public static readonly DependencyProperty OpenModeButtonTextProperty =
            DependencyProperty.Register("OpenModeButtonText", typeof(string), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata("Open", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty SaveModeButtonTextProperty =
            DependencyProperty.Register("SaveModeButtonText", typeof(string), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata("Save", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty ActionsItemsSourceProperty =
            DependencyProperty.Register("ActionsItemsSource", typeof(IEnumerable), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty ActionsDisplayMemberPathProperty =
            DependencyProperty.Register("ActionsDisplayMemberPath", typeof(string), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty ActionsSelectedItemProperty =
            DependencyProperty.Register("ActionsSelectedItem", typeof(object), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// The change callback rebuilds the dynamic properties area from this collection and moves
        /// its CollectionChanged subscription from the old collection to the new one. A null new
        /// value skips both steps.
        /// </summary>
        public static readonly DependencyProperty PropertiesItemsSourceProperty =
            DependencyProperty.Register("PropertiesItemsSource", typeof(IEnumerable), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnFilePickerBottomBarPropertyChanged));
        /// <summary>
        /// Every visibility property in this class defaults to Visible except
        /// DocTitleLabelVisibility, and all of them are two-way by default.
        /// </summary>
        public static readonly DependencyProperty TitleFileTypePropertiesRowVisibilityProperty =
            DependencyProperty.Register("TitleFileTypePropertiesRowVisibility", typeof(Visibility), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty EditAllPropertiesButtonVisibilityProperty =
            DependencyProperty.Register("EditAllPropertiesButtonVisibility", typeof(Visibility), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty DropDownButtonSeparatorVisibilityProperty =
            DependencyProperty.Register("DropDownButtonSeparatorVisibility", typeof(Visibility), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty DropDownButtonToggleButtonVisibilityProperty =
            DependencyProperty.Register("DropDownButtonToggleButtonVisibility", typeof(Visibility), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty DropDownButtonEnableProperty =
            DependencyProperty.Register("DropDownButtonEnable", typeof(bool), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty ServerImageVisibilityProperty =
            DependencyProperty.Register("ServerImageVisibility", typeof(Visibility), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// Its default is a bitmap from a packed application resource. It is built once when the
        /// class is initialised and shared as the default by every instance. Unlike its neighbours,
        /// it has no two-way flag.
        /// </summary>
        public static readonly DependencyProperty ServerImageSourceProperty =
            DependencyProperty.Register("ServerImageSource", typeof(ImageSource), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata(
                    new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/iwFilePicker;component/images/Error.png"))));
        public static readonly DependencyProperty SaveOpenDropDownButtonTextProperty =
            DependencyProperty.Register("SaveOpenDropDownButtonText", typeof(string), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty DocTitleweldaVoTextBoxVisibilityProperty =
            DependencyProperty.Register("DocTitleweldaVoTextBoxVisibility", typeof(Visibility), typeof(FilePickerBottomBar),
                 new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// Defaults to Collapsed while DocTitleweldaVoTextBoxVisibility defaults to Visible, so of
        /// the two title properties only the text box one starts visible.
        /// </summary>
        public static readonly DependencyProperty DocTitleLabelVisibilityProperty =
            DependencyProperty.Register("DocTitleLabelVisibility", typeof(Visibility), typeof(FilePickerBottomBar),
                 new FrameworkPropertyMetadata(Visibility.Collapsed, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty weldaVoLabelTitleVisibilityProperty =
            DependencyProperty.Register("weldaVoLabelTitleVisibility", typeof(Visibility), typeof(FilePickerBottomBar),
                 new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty weldaVoLabelFileTypeVisibilityProperty =
            DependencyProperty.Register("weldaVoLabelFileTypeVisibility", typeof(Visibility), typeof(FilePickerBottomBar),
                 new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty FileTypeweldaVoComboBoxVisibilityProperty =
            DependencyProperty.Register("FileTypeweldaVoComboBoxVisibility", typeof(Visibility), typeof(FilePickerBottomBar),
                 new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// Defaults to empty, unlike the Open and Save button texts, so the cancel text has to come
        /// from a binding or setter.
        /// </summary>
        public static readonly DependencyProperty CancelweldaVoButtonTextProperty =
            DependencyProperty.Register("CancelweldaVoButtonText", typeof(string), typeof(FilePickerBottomBar),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        #endregion Dependency Properties

        #region Constants
        /// <summary>
        /// Selects how SetPropertiesControls updates the properties area. Initial clears it and
        /// rebuilds it from PropertiesItemsSource, Add appends the panel for one item, and Delete
        /// removes one panel by name.
        /// </summary>
        private enum PropertiesChangeType { Initial, Add, Delete };
        /// <summary>
        /// These are property names looked up by reflection on each properties item, so an item can
        /// be of any type. A property the item lacks reads as null and that feature is skipped. The
        /// Bind* names hold flags that decide whether the matching Control* property is bound
        /// two-way.
        /// </summary>
        private const string CONTROL_TYPE = "ControlType";
        private const string CONTROL_NAME = "ControlName";
        private const string CONTROL_TEXT = "ControlText";
        private const string LABEL_TEXT = "LabelText";
        private const string LABEL_STYLE_KEY = "LabelStyleKey";
        private const string CONTROL_STYLE_KEY = "ControlStyleKey";
        private const string CONTROL_ITEMS_SOURCE = "ControlItemsSource";
        private const string CONTROL_DISPLAY_MEMBER_PATH = "ControlDisplayMemberPath";
        private const string CONTROL_SELECTED_VALUE = "ControlSelectedValue";
        private const string CONTROL_IS_CHECKED = "ControlIsChecked";
        private const string CONTROL_SELECTED_DATE = "ControlSelectedDate";
        private const string BIND_CONTROL_SELECTED_VALUE = "BindControlSelectedValue";
        private const string BIND_CONTROL_ITEMS_SOURCE = "BindControlItemsSource";
        private const string BIND_CONTROL_IS_CHECKED = "BindControlIsChecked";
        private const string BIND_CONTROL_SELECTED_DATE = "BindControlSelectedDate";
        private const string BIND_CONTROL_TEXT = "BindControlText";
        #endregion Constants

        #region Events
        /// <summary>
        /// Each event is raised by a handler below. Most pass this bar as sender, but
        /// BottomBar_Loaded and BottomBar_weldaVoComboBoxGotFocus forward the original sender, so
        /// listeners should not assume the sender type.
        /// </summary>
        public event RoutedEventHandler BottomBar_Loaded;
        public event RoutedEventHandler BottomBar_FileTypeSelectionChanged;
        public event RoutedEventHandler BottomBar_ServerSelectionChanged;
        public event RoutedEventHandler BottomBar_OpenPropertiesClicked;
        public event RoutedEventHandler BottomBar_OpenSaveClicked;
        public event RoutedEventHandler BottomBar_CancelClicked;

        /// <summary>
        /// These are raised by controls created at run time for the properties area. The sender is
        /// the bar, and the forwarded event arguments still identify the originating control.
        /// </summary>
        public event RoutedEventHandler BottomBar_weldaVoComboBoxSelectionChanged;
        public event RoutedEventHandler BottomBar_weldaVoComboBoxweldaVoTextChanged;
        public event RoutedEventHandler BottomBar_weldaVoTextBoxTextChanged;
        public event RoutedEventHandler BottomBar_TextBoxTextChanged;
        public event RoutedEventHandler BottomBar_weldaVoCheckBoxChecked;
        public event RoutedEventHandler BottomBar_weldaVoCheckBoxUnChecked;
        public event RoutedEventHandler BottomBar_DatePickerSelectedDateChanged;

        /// <summary>
        /// Raised when user selects save/open option from the open save dropdown button,
        /// needed to set preferences to existing properties from dialog type profile.
        /// </summary>
        public event Action<IFilePickerBottomBarOpenOptionModel> OpenOptionSelected;

        /// <summary>
        /// Also raised by run-time combo boxes. GotFocus keeps the combo box itself as sender.
        /// </summary>
        public event RoutedEventHandler BottomBar_weldaVoComboBoxDropDownClosed;
        public event RoutedEventHandler BottomBar_weldaVoComboBoxGotFocus;
        #endregion Events

        #region Public Properties
        /// <summary>
        /// These CLR wrappers only call GetValue and SetValue. WPF bindings and styles set the
        /// dependency properties directly and bypass the wrappers, so any reaction to a change
        /// belongs in a registered callback, not here.
        /// </summary>
        public DialogMode FilePickerMode
        {
            get { return (DialogMode)GetValue(FilePickerModeProperty); }
            set { SetValue(FilePickerModeProperty, value); }
        }

        public string DocumentTitle
        {
            get { return (string)GetValue(DocumentTitleProperty); }
            set { SetValue(DocumentTitleProperty, value); }
        }

        public IEnumerable FileTypeItemsSource
        {
            get { return (IEnumerable)GetValue(FileTypeItemsSourceProperty); }
            set { SetValue(FileTypeItemsSourceProperty, value); }
        }

        public string FileTypeDisplayMemberPath
        {
            get { return (string)GetValue(FileTypeDisplayMemberPathProperty); }
            set { SetValue(FileTypeDisplayMemberPathProperty, value); }
        }

        public int FileTypeSelectedIndex
        {
            get { return (int)GetValue(FileTypeSelectedIndexProperty); }
            set { SetValue(FileTypeSelectedIndexProperty, value); }
        }

        public object FileTypeSelectedItem
        {
            get { return GetValue(FileTypeSelectedItemProperty); }
            set { SetValue(FileTypeSelectedItemProperty, value); }
        }

        public IEnumerable ServerConnectionItemsSource
        {
            get { return (IEnumerable)GetValue(ServerConnectionItemsSourceProperty); }
            set { SetValue(ServerConnectionItemsSourceProperty, value); }
        }

        public string ServerConnectionDisplayMemberPath
        {
            get { return (string)GetValue(ServerConnectionDisplayMemberPathProperty); }
            set { SetValue(ServerConnectionDisplayMemberPathProperty, value); }
        }

        public int ServerConnectionSelectedIndex
        {
            get { return (int)GetValue(ServerConnectionSelectedIndexProperty); }
            set { SetValue(ServerConnectionSelectedIndexProperty, value); }
        }

        public object ServerConnectionSelectedItem
        {
            get { return GetValue(ServerConnectionSelectedItemProperty); }
            set { SetValue(ServerConnectionSelectedItemProperty, value); }
        }

        public string OpenModeButtonText
        {
            get { return (string)GetValue(OpenModeButtonTextProperty); }
            set { SetValue(OpenModeButtonTextProperty, value); }
        }

        public string SaveModeButtonText
        {
            get { return (string)GetValue(SaveModeButtonTextProperty); }
            set { SetValue(SaveModeButtonTextProperty, value); }
        }

        public IEnumerable ActionsItemsSource
        {
            get { return (IEnumerable)GetValue(ActionsItemsSourceProperty); }
            set { SetValue(ActionsItemsSourceProperty, value); }
        }

        public string ActionsDisplayMemberPath
        {
            get { return (string)GetValue(ActionsDisplayMemberPathProperty); }
            set { SetValue(ActionsDisplayMemberPathProperty, value); }
        }

        public object ActionsSelectedItem
        {
            get { return GetValue(ActionsSelectedItemProperty); }
            set { SetValue(ActionsSelectedItemProperty, value); }
        }

        public IEnumerable PropertiesItemsSource
        {
            get { return (IEnumerable)GetValue(PropertiesItemsSourceProperty); }
            set { SetValue(PropertiesItemsSourceProperty, value); }
        }

        public Visibility TitleFileTypePropertiesRowVisibility
        {
            get { return (Visibility)GetValue(TitleFileTypePropertiesRowVisibilityProperty); }
            set { SetValue(TitleFileTypePropertiesRowVisibilityProperty, value); }
        }

        public Visibility EditAllPropertiesButtonVisibility
        {
            get { return (Visibility)GetValue(EditAllPropertiesButtonVisibilityProperty); }
            set { SetValue(EditAllPropertiesButtonVisibilityProperty, value); }
        }

        public Visibility DropDownButtonSeparatorVisibility
        {
            get { return (Visibility)GetValue(DropDownButtonSeparatorVisibilityProperty); }
            set { SetValue(DropDownButtonSeparatorVisibilityProperty, value); }
        }

        public Visibility DropDownButtonToggleButtonVisibility
        {
            get { return (Visibility)GetValue(DropDownButtonToggleButtonVisibilityProperty); }
            set { SetValue(DropDownButtonToggleButtonVisibilityProperty, value); }
        }

        public bool DropDownButtonEnable
        {
            get { return (bool)GetValue(DropDownButtonEnableProperty); }
            set { SetValue(DropDownButtonEnableProperty, value); }
        }

        public Visibility ServerImageVisibility
        {
            get { return (Visibility)GetValue(ServerImageVisibilityProperty); }
            set { SetValue(ServerImageVisibilityProperty, value); }
        }

        public ImageSource ServerImageSource
        {
            get { return (ImageSource)GetValue(ServerImageSourceProperty); }
            set { SetValue(ServerImageSourceProperty, value); }
        }

        public string SaveOpenDropDownButtonText
        {
            get { return (string)GetValue(SaveOpenDropDownButtonTextProperty); }
            set { SetValue(SaveOpenDropDownButtonTextProperty, value); }
        }

        public Visibility DocTitleweldaVoTextBoxVisibility
        {
            get { return (Visibility)GetValue(DocTitleweldaVoTextBoxVisibilityProperty); }
            set { SetValue(DocTitleweldaVoTextBoxVisibilityProperty, value); }
        }

        public Visibility DocTitleLabelVisibility
        {
            get { return (Visibility)GetValue(DocTitleLabelVisibilityProperty); }
            set { SetValue(DocTitleLabelVisibilityProperty, value); }
        }

        public Visibility weldaVoLabelTitleVisibility
        {
            get { return (Visibility)GetValue(weldaVoLabelTitleVisibilityProperty); }
            set { SetValue(weldaVoLabelTitleVisibilityProperty, value); }
        }

        public Visibility weldaVoLabelFileTypeVisibility
        {
            get { return (Visibility)GetValue(weldaVoLabelFileTypeVisibilityProperty); }
            set { SetValue(weldaVoLabelFileTypeVisibilityProperty, value); }
        }

        public Visibility FileTypeweldaVoComboBoxVisibility
        {
            get { return (Visibility)GetValue(FileTypeweldaVoComboBoxVisibilityProperty); }
            set { SetValue(FileTypeweldaVoComboBoxVisibilityProperty, value); }
        }

        public string CancelweldaVoButtonText
        {
            get { return (string)GetValue(CancelweldaVoButtonTextProperty); }
            set { SetValue(CancelweldaVoButtonTextProperty, value); }
        }
        #endregion Public Properties

        #region IFilePickerBottomBarView Implementation
        /// <summary>
        /// Exposes DataContext through the view interface so a caller holding only
        /// IFilePickerBottomBarView can attach its view model.
        /// </summary>
        public object ViewDataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        public string WeldaVoTextBoxErrorText
        {
            // Forwards to the title box's error text. Before the named child exists, the getter
            // returns an empty string and the setter does nothing.
            get { return FilePickerBottomBarUserControlweldaVoTextBoxDocTitle?.weldaVoTextBoxErrorText ?? ""; }
            set { if (FilePickerBottomBarUserControlweldaVoTextBoxDocTitle != null) FilePickerBottomBarUserControlweldaVoTextBoxDocTitle.weldaVoTextBoxErrorText = value; }
        }

        public bool WeldaVoTextBoxHasError
        {
            // Uses the same guard: it reads false and ignores writes while the title box field is
            // still null.
            get { return FilePickerBottomBarUserControlweldaVoTextBoxDocTitle != null && FilePickerBottomBarUserControlweldaVoTextBoxDocTitle.weldaVoTextBoxHasError; }
            set { if (FilePickerBottomBarUserControlweldaVoTextBoxDocTitle != null) FilePickerBottomBarUserControlweldaVoTextBoxDocTitle.weldaVoTextBoxHasError = value; }
        }

        public string WeldaVoErrorText
        {
            // Forwards to the file type combo box's error text, returning an empty string and
            // ignoring writes while that child is missing.
            get { return FilePickerBottomBarUserControlweldaVoComboBoxFileType?.weldaVoErrorText ?? ""; }
            set { if (FilePickerBottomBarUserControlweldaVoComboBoxFileType != null) FilePickerBottomBarUserControlweldaVoComboBoxFileType.weldaVoErrorText = value; }
        }

        public bool WeldaVoHasError
        {
            // Reads false and drops writes while the file type combo box is missing.
            get { return FilePickerBottomBarUserControlweldaVoComboBoxFileType != null && FilePickerBottomBarUserControlweldaVoComboBoxFileType.weldaVoHasError; }
            set { if (FilePickerBottomBarUserControlweldaVoComboBoxFileType != null) FilePickerBottomBarUserControlweldaVoComboBoxFileType.weldaVoHasError = value; }
        }

        public Visibility ServerConnectionVisibility
        {
            // Reads Hidden, not Collapsed, while the server panel field is null, and writes are
            // dropped in that case.
            get { return ServerConnectionStackPanel?.Visibility ?? Visibility.Hidden; }
            set { if (ServerConnectionStackPanel != null) ServerConnectionStackPanel.Visibility = value; }
        }

        public string DocTitleLabelText
        {
            // Returns the title label's content as text with every colon removed, so a label
            // reading Title: gives Title. An empty or absent label gives an empty string.
            get { return FilePickerBottomBarUserControlweldaVoLabelTitle == null || string.IsNullOrEmpty(FilePickerBottomBarUserControlweldaVoLabelTitle.Content.ToString()) ? string.Empty : FilePickerBottomBarUserControlweldaVoLabelTitle.Content.ToString()?.Replace(":", ""); }
        }

        public string FileTypeLabelText
        {
            // Uses the same colon stripping for the file type label, so Type: becomes Type.
            get { return FilePikcerBottomBarUserControlweldaVoLabelFileType == null || string.IsNullOrEmpty(FilePikcerBottomBarUserControlweldaVoLabelFileType.Content.ToString()) ? string.Empty : FilePikcerBottomBarUserControlweldaVoLabelFileType.Content.ToString()?.Replace(":", ""); }
        }
        #endregion IFilePickerBottomBarView Implementation

        #region Constructor
        /// <summary>
        /// InitializeComponent connects the named child fields, and until it has run they are null,
        /// which the guards in this class allow for.
        /// </summary>
        public FilePickerBottomBar()
        {
            InitializeComponent();
        }
        #endregion Constructor

        #region Events Handlers
        /// <summary>
        /// Forwards Loaded with the original sender, unlike most forwarders here that substitute
        /// this bar.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            BottomBar_Loaded?.Invoke(sender, e);
        }

        /// <summary>
        /// Shared change callback for FilePickerMode, ServerConnectionSelectedItem and
        /// PropertiesItemsSource. Only a new non-null PropertiesItemsSource rebuilds the properties
        /// area. Every call, whichever property changed, ends by focusing the document title box
        /// and selecting all its text.
        /// </summary>
        private static void OnFilePickerBottomBarPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and receives only the DependencyObject, so it must cast to
            // reach the instance.
            if (!(obj is FilePickerBottomBar filePickerBottomBar)) return;

            if (e.Property == PropertiesItemsSourceProperty && e.NewValue != null)
            {
                // INotifyCollectionChanged event is raised only when an item is added or removed, not when an item is replaced
                if (e.OldValue is INotifyCollectionChanged oldItemsSource)
                    oldItemsSource.CollectionChanged -= filePickerBottomBar.PropertiesItemsCollectionChanged;

                // Unhooking the old collection before the rebuild keeps a replaced collection from
                // still adding or removing panels in the new area. Initial then clears every
                // property panel and creates one per item of the new source.
                filePickerBottomBar.SetPropertiesControls(PropertiesChangeType.Initial);

                if (e.NewValue is INotifyCollectionChanged newItemsSource)
                    // INotifyCollectionChanged event is raised only when an item is added or removed, not when an item is replaced
                    newItemsSource.CollectionChanged += filePickerBottomBar.PropertiesItemsCollectionChanged;
            }

            // Set document title default focus
            filePickerBottomBar.TabIndex = 0; // setting the tab index of this control to 0 brings the focus on this control when set Keyboard.Focus is called
            // Relies on the title box field being set by InitializeComponent. SelectAll after
            // Focus leaves the whole current title highlighted, so typing replaces it.
            filePickerBottomBar.FilePickerBottomBarUserControlweldaVoTextBoxDocTitle.Focus();
            filePickerBottomBar.FilePickerBottomBarUserControlweldaVoTextBoxDocTitle.SelectAll();
        }

        /// <summary>
        /// Handles the CollectionChanged event of _dialogTypeDefinitionConfigurationModel.PickerProperties when an item is added or removed.
        /// The source collection must implement INotifyCollectionChanged interface to raise CollectionChanged event when that collection changes (when it implements INotifyPropertyChanged interface, individual items cannot be detected that they changed).
        /// </summary>
        /// <param name="sender">_dialogTypeDefinitionConfigurationModel.PickerProperties</param>
        /// <param name="e">NotifyCollectionChangedEventArgs</param>
        private void PropertiesItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                    case NotifyCollectionChangedAction.Add:
                        // Every item of the change is handled; an Add or Remove carrying several
                        // items creates or removes one control per item. Replace and Move are
                        // ignored; Reset rebuilds all controls from the source.
                        foreach (var addedItem in e.NewItems)
                            SetPropertiesControls(PropertiesChangeType.Add, addedItem);
                        break;
                    // Each removed item is matched to its panel through its ControlName, so that
                    // name must still equal the one used when the panel was built.
                    case NotifyCollectionChangedAction.Remove:
                        foreach (var removedItem in e.OldItems)
                            SetPropertiesControls(PropertiesChangeType.Delete, removedItem);
                        break;
                    // A Reset carries no item lists, so the whole area is rebuilt from
                    // PropertiesItemsSource rather than from the event arguments.
                    case NotifyCollectionChangedAction.Reset:
                        SetPropertiesControls(PropertiesChangeType.Initial);
                        break;
            }
        }

        /// <summary>
        /// Re-raised with this bar as sender. The SelectionChangedEventArgs still carries the added
        /// and removed items.
        /// </summary>
        private void FilePickerBottomBarUserControlweldaVoComboBoxFileType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection of file type is changed so update the current file type properties
            BottomBar_FileTypeSelectionChanged?.Invoke(this, e);
        }


        /// <summary>
        /// Handles the SelectionChanged event of the FilePickerBottomBarUserControlComboBoxServerConnectionList control.</summary>
        /// <param name="sender">
        /// The source of the event.</param>
        /// <param name="e">
        /// The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void FilePickerBottomBarUserControlComboBoxServerConnectionList_SelectionChanged(
            object sender,
            SelectionChangedEventArgs e)
        {
            // Selection of Server connection has been changed so change the selection on Profile fly out too
            BottomBar_ServerSelectionChanged?.Invoke(this, e);
        }

        /// <summary>
        ///     Handels Open/Save Button Click Events. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FilePickerBottomBarUserControlweldaVoButtonSaveOpenButton_weldaVoDropDownButtonClicked(object sender, RoutedEventArgs e)
        {
            // Forwards the dropdown button's click with this bar as sender. A change of the
            // dropdown's selected entry is handled separately below.
            BottomBar_OpenSaveClicked?.Invoke(this, e);
        }


        /// <summary>
        /// A selection change on the open/save dropdown is turned into the typed OpenOptionSelected
        /// event.
        /// </summary>
        private void FilePickerBottomBarUserControlweldaVoButtonSaveOpenButton_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RaiseOpenOptionSelected(sender);
        }

        /// <summary>
        /// It notifes "filepickerviewmodel.cs" that user has selected "save/open" opion from open save dropdown button.
        /// </summary>
        /// <param name="sender"></param>
        private void RaiseOpenOptionSelected(object sender)
        {
            // Both guards return silently. A sender that is not the dropdown, or a selected value
            // that is not an open option model (for example null after the selection is cleared),
            // raises nothing.
            if (!(sender is weldaVoDropDownButton dropDown))
                return;


            if (!(dropDown.SelectedValue is IFilePickerBottomBarOpenOptionModel openOption))
                return;

            // Listeners receive the option model itself, not the routed event arguments.
            OpenOptionSelected?.Invoke(openOption);
        }

        /// <summary>
        /// Forwarded with this bar as sender, carrying no information about the properties
        /// themselves.
        /// </summary>
        private void FilePickerBottomBarUserControlweldaVoButtonEditAllPropertiesSecurityButton_Click(object sender, RoutedEventArgs e)
        {
            BottomBar_OpenPropertiesClicked?.Invoke(this, e);
        }

        /// <summary>
        /// Closes the file picker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FilePickerBottomBarUserControlweldaVoButtonCancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Close the file picker
            BottomBar_CancelClicked?.Invoke(this, e);
        }
        /// <summary>
        /// GetControlType attaches this handler to each weldaVoTextBox it creates for the
        /// properties area.
        /// </summary>
        private void FilePickerBottomBarUserControlweldaVoTextBox_TextChanged(object sender, RoutedEventArgs e)
        {
            BottomBar_weldaVoTextBoxTextChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Attached by GetControlType to each plain TextBox it creates.
        /// </summary>
        private void FilePickerBottomBarUserControlTextBox_TextChanged(object sender, RoutedEventArgs e)
        {
            BottomBar_TextBoxTextChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Attached by GetControlType to each weldaVoCheckBox together with the unchecked handler
        /// below, so both state changes are reported.
        /// </summary>
        private void FilePickerBottomBarUserControlweldaVoCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            BottomBar_weldaVoCheckBoxChecked?.Invoke(this, e);
        }

        private void FilePickerBottomBarUserControlweldaVoCheckBox_UnChecked(object sender, RoutedEventArgs e)
        {
            BottomBar_weldaVoCheckBoxUnChecked?.Invoke(this, e);
        }

        /// <summary>
        /// Attached by GetControlType to each DatePicker it creates.
        /// </summary>
        private void FilePickerBottomBarUserControlDatePicker_SelectedDateChanged(object sender, RoutedEventArgs e)
        {
            BottomBar_DatePickerSelectedDateChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Attached to the WeldaVoDropDownClosed event of each run-time weldaVoComboBox.
        /// </summary>
        private void FilePickerBottomBarPropertyweldaVoComboBox_DropDownClosed(object sender, RoutedEventArgs e)
        {
            BottomBar_weldaVoComboBoxDropDownClosed?.Invoke(this, e);
        }
        #endregion Events Handlers

        #region Custom Private Methods
        /// <summary>
        /// Sets the user control properties section with the controls defined in the picker properties
        /// of the dialog type. If parameters typeOfChange and newItem are specified then it will add a
        /// control or remove a control.
        /// </summary>
        /// <param name="typeOfChange">Defines the change to add or remove a control to/from the properties StackPanel</param>
        /// <param name="newItem">New BottomBarPropertyModel to add or remove from PropertiesItemsSource</param>
        private void SetPropertiesControls(
            PropertiesChangeType typeOfChange = PropertiesChangeType.Initial,
            object newItem = null)
        {
            // Nothing is built while the properties panel field is still null.
            if (FilePickerBottomBarUserControlweldaVoProperties == null)
                return;

            // Any value other than Add or Delete, in practice Initial, rebuilds everything, and
            // newItem is ignored in that case.
            switch (typeOfChange)
            {
                case PropertiesChangeType.Add:
                    AddPropertiesControl(newItem);
                    break;
                case PropertiesChangeType.Delete:
                    DeletePropertiesControl(newItem);
                    break;
                default:
                    AddDefaultPropertiesControl();
                    break;
            }
        }

        /// <summary>
        /// Created the control with label for the BottomBarPropertyModel then sets it in the
        /// user control for properties
        /// </summary>
        /// <param name="newItem">BottomBarPropertyModel to add</param>
        private void AddPropertiesControl(
            object newItem = null)
        {
            // Each item gets its own StackPanel holding its optional label and its control, so the
            // pair can later be removed as one child.
            var propertyRecordStackPanel = new StackPanel
            {
                Style = (Style)FindResource("FilePickerBottomBarUserControlBasePropertyStackPanelStyle")
            };

            // The label is made for every item, but it is only added to the panel by SetLabel for
            // a named control that is not an weldaVoCheckBox.
            var propertyRecordLabel = SetPropertyControlLabel(newItem);

            // All four values are read by reflection and turned into strings; a missing or null
            // property gives null.
            var typePropertyValue = GetPropertyValueFromObject(newItem, CONTROL_TYPE)?.ToString();
            var namePropertyValue = GetPropertyValueFromObject(newItem, CONTROL_NAME)?.ToString();
            var styleKeyPropertyValue = GetPropertyValueFromObject(newItem, CONTROL_STYLE_KEY)?.ToString();
            var labelTextPropertyValue = GetPropertyValueFromObject (newItem, LABEL_TEXT)?.ToString();
            
            // A null type or name becomes empty, which makes GetControlType return null, so that
            // item yields no control.
            var propertyControl = GetControlType(typePropertyValue ?? string.Empty, namePropertyValue ?? string.Empty);
            
            if (propertyControl != null)
            {
                // A non-empty ControlStyleKey must name a resource reachable from this control,
                // because FindResource throws when the key is absent.
                if (!string.IsNullOrEmpty(styleKeyPropertyValue))
                    propertyControl.Style = (Style)FindResource(styleKeyPropertyValue);

                // SetLabel adds the label to the panel before the control is added below, so the
                // label comes first in the panel.
                if (!string.IsNullOrEmpty(typePropertyValue))
                    SetLabel(typePropertyValue,namePropertyValue,propertyRecordLabel,propertyControl,propertyRecordStackPanel,labelTextPropertyValue);
                

                // Only a BottomBarPropertyModel item has its control stored, its panel named, its
                // bindings set and the control displayed. For other item types the created control
                // is left unused.
                if (newItem is BottomBarPropertyModel newBottomBarPropertyModel)
                {
                    // Storing the control on the model gives the model's owner a direct handle to
                    // the live control.
                    newBottomBarPropertyModel.PropertyControl = propertyControl;

                    // The panel is named ControlName plus _StackPanel, so Author becomes
                    // Author_StackPanel; DeletePropertiesControl later matches on this name.
                    if (!string.IsNullOrEmpty(propertyControl.Name))
                        propertyRecordStackPanel.SetValue(NameProperty, propertyControl.Name + "_StackPanel");

                    // Binding follows the item's Bind* flags. With every flag false, no data
                    // context or binding is applied, apart from a combo box's display path.
                    SetControlBinding(newItem, propertyControl);
                    propertyRecordStackPanel.Children.Add(propertyControl);
                }
            }

            // Check whether above control was created and added if not 'propertyRecordStackPanel' also should not be added
            if (propertyRecordStackPanel.Children.Count > 0)
                FilePickerBottomBarUserControlweldaVoProperties.Children.Add(propertyRecordStackPanel);
        }

        /// <summary>
        /// For every type except weldaVoCheckBox, a named label is placed in front of the control
        /// and linked for screen readers. A weldaVoCheckBox shows its label text itself instead.
        /// </summary>
        private static void SetLabel(string typePropertyValue,string namePropertyValue,Label propertyRecordLabel,Control propertyControl,StackPanel propertyRecordStackPanel,string labelTextPropertyValue)
        {
            if (typePropertyValue != "weldaVoCheckBox")
            {
                // Return as the control name is mandatory
                if (string.IsNullOrEmpty(namePropertyValue))
                    return;

                // When label text is not specified we are setting control name to the label so it can be used as
                // the automation name for the control
                propertyRecordLabel.SetValue(NameProperty, namePropertyValue + "_Label");
                // This can be accessed by screen reader to announce the label
                propertyControl.SetBinding(AutomationProperties.LabeledByProperty,
                        new Binding { Source = propertyRecordLabel });
                // The label joins the panel before AddPropertiesControl appends the control.
                propertyRecordStackPanel.Children.Add(propertyRecordLabel);
            }
            else
            {
                // Colons are stripped, so Confidential: becomes Confidential. An empty LabelText
                // leaves the checkbox label untouched.
                if (!string.IsNullOrEmpty(labelTextPropertyValue))
                    ((weldaVoCheckBox)propertyControl).weldaVoCheckBoxLabelText = labelTextPropertyValue.Replace(":", "");
            }
            
        }

        /// <summary>
        /// Builds the label for one item. No Content is set here, so whatever text the label shows
        /// comes from its style working on the DataContext assigned below.
        /// </summary>
        private Label SetPropertyControlLabel(object newItem)
        {
            // Create the label to display with the control
            var propertyRecordLabel = new Label();

            // Get the Control Type
            var typePropertyValue = GetPropertyValueFromObject(newItem, CONTROL_TYPE)?.ToString();

            // No label style or data context is set for an item without a type or for an
            // weldaVoCheckBox; the bare Label returned is unused in that case.
            if (string.IsNullOrEmpty(typePropertyValue) || typePropertyValue == "weldaVoCheckBox") return propertyRecordLabel;

            // A non-empty LabelStyleKey must name an existing resource, because FindResource
            // throws otherwise.
            var labelStyleKeyPropertyValue = GetPropertyValueFromObject(newItem, LABEL_STYLE_KEY)?.ToString();

            if (!string.IsNullOrEmpty(labelStyleKeyPropertyValue))
                propertyRecordLabel.Style = (Style)FindResource(labelStyleKeyPropertyValue);

            // LabelText acts only as a presence check. The label's data context is the separate
            // LabelTextModel property, which reads as null if the item lacks it.
            if (GetPropertyValueFromObject(newItem, LABEL_TEXT) != null)
                propertyRecordLabel.DataContext = GetPropertyValueFromObject(newItem, "LabelTextModel");

            return propertyRecordLabel;
        }

        /// <summary>
        /// Deletes the control that represents the the BottomBarPropertyModel from the user control for properties
        /// </summary>
        /// <param name="newItem">BottomBarPropertyModel to delete</param>
        private void DeletePropertiesControl(
            object newItem = null)
        {
            // This is StackPanel which has control for item
            foreach (var item in FilePickerBottomBarUserControlweldaVoProperties.Children)
            {
                // For each child panel, reads by reflection a property named by a resource
                // constant and compares it with the removed item's ControlName plus _StackPanel. A
                // child without that property yields null and is skipped.
                var nameLabelValue = GetPropertyValueFromObject(item, LocalizableResources.NATIVE_FILE_PICKER_NAMELABEL)?.ToString();
                var namePropertyValue = GetPropertyValueFromObject(newItem, CONTROL_NAME)?.ToString();

                // Missing values on either side never match, so an item with no ControlName
                // removes nothing.
                if (string.IsNullOrEmpty(nameLabelValue) || string.IsNullOrEmpty(namePropertyValue) || nameLabelValue != namePropertyValue + "_StackPanel") continue;

                FilePickerBottomBarUserControlweldaVoProperties.Children.Remove(item as UIElement);
                // Only the first matching panel is removed. The loop stops there rather than keep
                // enumerating a collection it has just changed.
                break;
            }
        }

        /// <summary>
        /// Adds all controls that represent the properties defined for the dialog type method page
        /// </summary>
        private void AddDefaultPropertiesControl()
        {
            // Clears first, so panels from an earlier source are dropped before one panel per item
            // is added in source order.
            FilePickerBottomBarUserControlweldaVoProperties.Children.Clear();
            foreach (var item in PropertiesItemsSource)
                AddPropertiesControl(item);
        }

        /// <summary>
        /// Returns the property value from the object
        /// </summary>
        /// <param name="obj">Object to get property</param>
        /// <param name="propertyName">Property Name to get its value</param>
        /// <returns>Returns the property value else null</returns>
        private static object GetPropertyValueFromObject(object obj, string propertyName)
        {
            // Uses the runtime type, so properties declared on derived item classes are found. A
            // name with no public property gives null.
            return obj.GetType().GetProperty(propertyName)?.GetValue(obj);
        }

        /// <summary>
        /// Return whether a property exists in the specified object
        /// </summary>
        /// <param name="obj">object to check whether property exists or not</param>
        /// <param name="propertyName">property name to check</param>
        /// <returns>true - if property exists in the object else false</returns>
        private static bool PropertyExistsInObject(object obj, string propertyName)
        {
            // Checks only that the property exists, not its value, so a binding can be set on a
            // property that is currently null.
            return obj.GetType().GetProperty(propertyName) != null;
        }

        /// <summary>
        /// Returns the control type that has its name set with controlType
        /// </summary>
        /// <param name="controlType">Control type name</param>
        /// <param name="controlName">The name of the control of type controlType</param>
        /// <returns>Returns the control of specified type and its name is set to controlName</returns>
        private Control GetControlType(
            string controlType,
            string controlName)
        {
            // A name is required for every control type. Without one no control is created, which
            // also keeps the label and panel names built from it non-empty.
            if (string.IsNullOrEmpty(controlName))
                return null;

            // ControlType must match one of these strings exactly, case included. Any other value
            // gives null and the item gets no control.
            switch (controlType)
            {
                // A combo box gets four forwarding handlers. Its name is set through NameProperty,
                // which has the same effect as the Name initialisers used for the other types.
                case "weldaVoComboBox":
                    var weldavoComboBox = new weldaVoComboBox();
                    weldavoComboBox.SelectionChanged += FilePickerBottomBarPropertyweldaVoComboBox_SelectionChanged;
                    weldavoComboBox.weldaVoTextChanged += FilePickerBottomBarPropertyweldaVoComboBox_weldaVoTextChanged;
                    weldavoComboBox.WeldaVoDropDownClosed += FilePickerBottomBarPropertyweldaVoComboBox_DropDownClosed;
                    weldavoComboBox.GotFocus += FilePickerBottomBarPropertyweldaVoComboBox_GotFocus;
                    weldavoComboBox.SetValue(NameProperty, controlName);
                    return weldavoComboBox;
                case "weldaVoTextBox":
                    var weldavoTextBox = new weldaVoTextBox { Name = controlName };
                    weldavoTextBox.TextChanged += FilePickerBottomBarUserControlweldaVoTextBox_TextChanged;
                    return weldavoTextBox;
                case "TextBox":
                    var textBox = new TextBox { Name = controlName };
                    textBox.TextChanged += FilePickerBottomBarUserControlTextBox_TextChanged;
                    return textBox;
                case "weldaVoCheckBox":
                    var weldavoCheckBox = new weldaVoCheckBox { Name = controlName };
                    weldavoCheckBox.Checked += FilePickerBottomBarUserControlweldaVoCheckBox_Checked;
                    weldavoCheckBox.Unchecked += FilePickerBottomBarUserControlweldaVoCheckBox_UnChecked;
                    return weldavoCheckBox;
                case "CheckBox":
                    // Unlike the other types, a plain CheckBox gets no handlers, so its changes
                    // raise none of the bar's events, though its IsChecked can still be bound.
                    return new CheckBox { Name = controlName };
                case "DatePicker":
                    var datePicker = new DatePicker { Name = controlName };
                    datePicker.SelectedDateChanged += FilePickerBottomBarUserControlDatePicker_SelectedDateChanged;
                    return datePicker;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Forwards typed-text changes from run-time combo boxes with this bar as sender.
        /// </summary>
        private void FilePickerBottomBarPropertyweldaVoComboBox_weldaVoTextChanged(object sender, RoutedEventArgs e)
        {
            BottomBar_weldaVoComboBoxweldaVoTextChanged?.Invoke(this, e);
        }
        
        /// <summary>
        /// Forwards selection changes from run-time combo boxes. This is separate from the file
        /// type handler, which raises BottomBar_FileTypeSelectionChanged.
        /// </summary>
        private void FilePickerBottomBarPropertyweldaVoComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BottomBar_weldaVoComboBoxSelectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Reads five Bind* flags from the item. A missing or null flag counts as false, and a
        /// present value goes through Convert.ToBoolean, so a bool true or the string true both
        /// enable binding.
        /// </summary>
        private static void SetControlBinding(object obj, Control control)
        {
            var bindControlItemsSourcePropertyValue = GetPropertyValueFromObject(obj, BIND_CONTROL_ITEMS_SOURCE);
            var bindControlItemsSource = bindControlItemsSourcePropertyValue != null && Convert.ToBoolean(bindControlItemsSourcePropertyValue);

            var bindSelectedValuePropertyValue = GetPropertyValueFromObject(obj, BIND_CONTROL_SELECTED_VALUE);
            var bindControlSelectedValue = bindSelectedValuePropertyValue != null && Convert.ToBoolean(bindSelectedValuePropertyValue);

            var bindIsCheckedPropertyValue = GetPropertyValueFromObject(obj, BIND_CONTROL_IS_CHECKED);
            var bindControlIsChecked = bindIsCheckedPropertyValue != null && Convert.ToBoolean(bindIsCheckedPropertyValue);

            var bindControlSelectedDatePropertyValue = GetPropertyValueFromObject(obj, BIND_CONTROL_SELECTED_DATE);
            var bindControlSelectedDate = bindControlSelectedDatePropertyValue != null && Convert.ToBoolean(bindControlSelectedDatePropertyValue);

            var bindControlTextPropertyValue = GetPropertyValueFromObject(obj, BIND_CONTROL_TEXT);
            var bindControlText = bindControlTextPropertyValue != null && Convert.ToBoolean(bindControlTextPropertyValue);

            // Here ControlType must itself be a string, and a value of any other type selects no
            // binder.
            switch (GetPropertyValueFromObject(obj, CONTROL_TYPE) as string)
            {
                case "weldaVoComboBox":
                    SetweldaVoComboBoxBinding(obj, control, bindControlItemsSource, bindControlSelectedValue);
                    break;
                case "weldaVoTextBox":
                    SetweldaVoTextBoxBinding(obj, control, bindControlText);
                    break;
                case "TextBox":
                    SetTextBoxBinding(obj, control, bindControlText);
                    break;
                case "weldaVoCheckBox":
                    SetweldaVoCheckBoxBinding(obj, control, bindControlIsChecked);
                    break;
                case "CheckBox":
                    SetCheckBoxBinding(obj, control, bindControlIsChecked);
                    break;
                case "DatePicker":
                    SetDatePickerBinding(obj, control, bindControlSelectedDate);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The item becomes the control's data context only when some binding is requested, so the
        /// relative binding paths below resolve against the item.
        /// </summary>
        private static void SetweldaVoComboBoxBinding(
            object obj,
            Control control,
            bool bindControlItemsSource,
            bool bindControlSelectedValue)
        {
            if (bindControlItemsSource || bindControlSelectedValue)
                control.DataContext = obj;

            // Both bindings are two-way with PropertyChanged updates, so a change in the control
            // reaches the item at once and not only when focus is lost.
            if (PropertyExistsInObject(obj, CONTROL_ITEMS_SOURCE) && bindControlItemsSource)
                control.SetBinding(ItemsControl.ItemsSourceProperty,
                    new Binding(CONTROL_ITEMS_SOURCE)
                    { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            // DisplayMemberPath is applied whenever the item supplies one, regardless of the
            // flags. The cast holds because this binder runs only for the weldaVoComboBox type,
            // whose control GetControlType created as one.
            if (GetPropertyValueFromObject(obj, CONTROL_DISPLAY_MEMBER_PATH) != null)
                ((weldaVoComboBox)control).DisplayMemberPath = GetPropertyValueFromObject(obj, CONTROL_DISPLAY_MEMBER_PATH).ToString();
            if (PropertyExistsInObject(obj, CONTROL_SELECTED_VALUE) && bindControlSelectedValue)
                control.SetBinding(Selector.SelectedValueProperty,
                    new Binding(CONTROL_SELECTED_VALUE)
                    { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            
        }
        
        /// <summary>
        /// Text is bound only when BindControlText is true and the item has a ControlText property.
        /// With the flag off, the item is not even made the data context.
        /// </summary>
        private static void SetweldaVoTextBoxBinding(
            object obj,
            Control control,
            bool bindControlText)
        {
            if (bindControlText)
                control.DataContext = obj;

            // The weldaVoTextBox is bound through TextBox.TextProperty, which relies on it
            // deriving from TextBox.
            if (PropertyExistsInObject(obj, CONTROL_TEXT) && bindControlText)
                control.SetBinding(TextBox.TextProperty,
                    new Binding(CONTROL_TEXT)
                    { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        }
        
        /// <summary>
        /// Applies the same flag-and-presence rule as the weldaVoTextBox binder to a plain TextBox.
        /// </summary>
        private static void SetTextBoxBinding(
            object obj,
            Control control,
            bool bindControlText)
        {
            if (bindControlText)
                control.DataContext = obj;

            if (PropertyExistsInObject(obj, CONTROL_TEXT) && bindControlText)
                control.SetBinding(TextBox.TextProperty,
                    new Binding(CONTROL_TEXT)
                    { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        }

        /// <summary>
        /// IsChecked is bound through ToggleButton.IsCheckedProperty, which relies on
        /// weldaVoCheckBox deriving from ToggleButton. It needs both the flag and a
        /// ControlIsChecked property.
        /// </summary>
        private static void SetweldaVoCheckBoxBinding(
            object obj,
            Control control,
            bool bindControlIsChecked)
        {
            if (bindControlIsChecked)
                control.DataContext = obj;

            if (PropertyExistsInObject(obj, CONTROL_IS_CHECKED) && bindControlIsChecked)
                control.SetBinding(ToggleButton.IsCheckedProperty,
                    new Binding(CONTROL_IS_CHECKED)
                    { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        }

        /// <summary>
        /// Applies the same rule to a plain CheckBox, which inherits IsChecked from ToggleButton.
        /// </summary>
        private static void SetCheckBoxBinding(
            object obj,
            Control control,
            bool bindControlIsChecked)
        {
            if (bindControlIsChecked)
                control.DataContext = obj;

            if (PropertyExistsInObject(obj, CONTROL_IS_CHECKED) && bindControlIsChecked)
                control.SetBinding(ToggleButton.IsCheckedProperty,
                    new Binding(CONTROL_IS_CHECKED)
                    { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

            
        }

        /// <summary>
        /// Binds DatePicker.SelectedDate to ControlSelectedDate two-way when the flag is set and
        /// that property exists.
        /// </summary>
        private static void SetDatePickerBinding(
            object obj,
            Control control,
            bool bindControlSelectedDate)
        {
            if (bindControlSelectedDate)
                control.DataContext = obj;

            if (PropertyExistsInObject(obj, CONTROL_SELECTED_DATE) && bindControlSelectedDate)
                control.SetBinding(DatePicker.SelectedDateProperty,
                     new Binding(CONTROL_SELECTED_DATE)
                     { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        }

        /// <summary>
        /// Sets the Open/Save dropdown button propeties.
        /// </summary>
        /// <param name="styleKey">The style of dropdownbutton. /// </param>
        /// <param name="isEnabled">Property for IsEnabled.</param>        
        public void SetOpenSaveDropDownButton(string styleKey, bool isEnabled)
        {
            // Set the style for Save/Open button
            if (FindResource(styleKey) is Style styleOpenSave)
                FilePickerBottomBarUserControlweldaVoButtonSaveOpenButton.Style = styleOpenSave;
            else
            {
                // The fallback base style is used when the resource found for styleKey is not a
                // Style.
                if (FindResource("FilePickerBottomBarUserControlBaseweldaVoDropDownButtonStyle") is Style defaultOpenSaveStyle)
                    FilePickerBottomBarUserControlweldaVoButtonSaveOpenButton.Style = defaultOpenSaveStyle;
            }

            // IsEnabled is applied after the style, whichever style was chosen.
            FilePickerBottomBarUserControlweldaVoButtonSaveOpenButton.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Hides from the open/save dropdown the option whose Value equals the given action's ID
        /// and keeps the rest.
        /// </summary>
        public void SetOpenButtonDropDownFilter(WAction wAction)
        {
            // Does nothing until the named dropdown exists.
            if (FilePickerBottomBarUserControlweldaVoButtonSaveOpenButton == null) return;
            // The old filter is cleared before the new one, which captures this wAction, is
            // installed. Refresh then re-evaluates every item against it.
            FilePickerBottomBarUserControlweldaVoButtonSaveOpenButton.Items.Filter = null;
            FilePickerBottomBarUserControlweldaVoButtonSaveOpenButton.Items.Filter = o => OpenButtonDropDownFilter(o, wAction);
            FilePickerBottomBarUserControlweldaVoButtonSaveOpenButton.Items.Refresh();
        }
        
        /// <summary>
        /// Items that are not open option models fail the test and are hidden as well.
        /// </summary>
        private static bool OpenButtonDropDownFilter(object item, WAction wAction)
        {
            return item is IFilePickerBottomBarOpenOptionModel openSaveType && openSaveType.Value != wAction.ID;
        }
        
        /// <summary>
        /// Forwards GotFocus of a run-time combo box with its original sender, so listeners get the
        /// combo box itself.
        /// </summary>
        private void FilePickerBottomBarPropertyweldaVoComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            BottomBar_weldaVoComboBoxGotFocus?.Invoke(sender, e);
        }
        #endregion Custom Private Methods
    }
}
