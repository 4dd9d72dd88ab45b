/*
 * Holds the state of a file picker's bottom bar as bindable properties: document title, file
 * types, properties, server connections, actions, button texts and element visibilities. The
 * constructor first fills a fixed table of 37 profile attributes keyed by attribute id. Each entry
 * says whether the attribute is required and whether it is edited as a combo box, a date or a
 * boolean. The constructor then gives titles, collections, display member paths and localized
 * button texts their starting values. Most properties store through SetField, while a few text
 * properties are plain auto-properties set once in the constructor. CreateInstance hands out new
 * instances through the IFilePickerBottomBarViewModel interface.
 */
using weldaVo.iwFilePicker.BottomBar.Models;
using weldaVo.iwFilePicker.Common;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using Wfp = weldaVo.Common.Properties.LocalizableResources;

namespace weldaVo.iwFilePicker.BottomBar.ViewModels
{
   /// <summary>
   /// Setters that call SetField route their assignments through it. The auto-properties
   /// OpenButtonText, SaveButtonText, SelectButtonText, ErrorBarMessage and NoFileSelectedText
   /// store values directly and skip SetField entirely, including for any later reassignment.
   /// </summary>
   public class BottomBarViewModel : BindableSource, IFilePickerBottomBarViewModel
    {
        /// <summary>
        /// Backing field of DocumentTitle; the constructor assigns it a non-null empty string, so
        /// it only reads null if a caller later assigns null.
        /// </summary>
        private string _documentTitle;
        /// <summary>
        /// Returns the table itself rather than a copy, so anything a caller adds or removes
        /// changes what this view model reports. Values come back typed as object and must be cast
        /// to BottomBarAttributeModel by readers.
        /// </summary>
        public Hashtable SupportedAttributes
        {
            get { return _supportedAttributes; }
        }
        /// <summary>
        /// Backing field of FilePickerMode; the constructor never assigns it, so it holds the zero
        /// value of DialogMode until a caller sets the mode.
        /// </summary>
        DialogMode _filePikcerMode;
        ObservableCollection<BottomBarFileTypeModel> _fileTypeData;
        string _fileTypeDisplayMemberPath;
        int _fileTypeSelectedIndex;
        /// <summary>
        /// Starts null. Nothing in this class links it to _fileTypeSelectedIndex, so index and item
        /// can disagree unless the caller or the view keeps them in step.
        /// </summary>
        BottomBarFileTypeModel _fileTypeSelectedItem;
        /// <summary>
        /// Holds entries through the IFilePickerBottomBarPropertyModel interface, so any
        /// implementation of it can be placed in the collection.
        /// </summary>
        ObservableCollection<IFilePickerBottomBarPropertyModel> _propertiesData;
        private ObservableCollection<BottomBarServerModel> _serverConnectionData;
        /// <summary>
        /// Typed as object rather than BottomBarServerModel, so readers must cast it; like the file
        /// type pair, it is stored independently of _serverConnectionSelectedIndex.
        /// </summary>
        private object _serverConnectionSelectedItem;
        private int _serverConnectionSelectedIndex;
        private string _serverConnectionDisplayMemberPath;
        private ObservableCollection<BottomBarOpenOptionModel> _actionsData;
        private string _actionsDiplayMemberPath;
        private int _actionsSelectedIndex;
        /// <summary>
        /// None of the Visibility fields are assigned in the constructor, so each starts at
        /// Visibility.Visible, the zero value of that enum, and reads Visible until a caller
        /// changes it.
        /// </summary>
        private Visibility _titleFileTypePropertiesRowVisibility;
        private Visibility _editAllPropertiesButtonVisibility;
        private Visibility _dropDownButtonSeparatorVisibility;
        private Visibility _dropDownButtonToggleButtonVisibility;
        /// <summary>
        /// Starts false, so the drop-down button reads as disabled until a caller enables it.
        /// </summary>
        private bool _dropDownButtonEnable;
        /// <summary>
        /// Nullable and never assigned in the constructor, so it starts null, a third state besides
        /// true and false that readers have to handle.
        /// </summary>
        private bool? _isServerConnected;
        private string _saveOpenDropDownButtonText;
        /// <summary>
        /// Readonly, so the reference never changes and SupportedAttributes always returns this one
        /// instance; only its contents are cleared and refilled by SetUpHashTables. Keys are the
        /// profile attribute ids; values are BottomBarAttributeModel objects stored as object.
        /// </summary>
        private readonly Hashtable _supportedAttributes = new Hashtable();
        private Visibility _docTitleweldaVoTextBoxVisibility;
        private Visibility _docTitleLabelVisibility;
        private Visibility _weldaVoLabelTitleVisibility;
        private Visibility _weldaVoLabelFileTypeVisibility;
        private Visibility _fileTypeweldaVoComboBoxVisibility;
        private string _cancelweldaVoButtonText;

        /// <summary>
        /// Builds the attribute table first, then gives every collection a fresh empty instance so
        /// callers never meet a null collection. It then fills the display member paths and reads
        /// localized texts from the Wfp resources. Visibilities, indices, selected items, the mode
        /// and SaveOpenDropDownButtonText are left at their defaults.
        /// </summary>
        public BottomBarViewModel()
        {
            // Runs before every other step, so SupportedAttributes is complete as soon as the
            // constructor returns.
            SetUpHashTables();
            // Localized strings are read once here and stored. A later change of UI culture does
            // not refresh them, because the properties keep the strings fetched at construction.
            NoFileSelectedText = Wfp.NATIVE_FILE_PICKER_NO_FILE_SELECTED;
            DocumentTitle = "";
            // Each collection gets its own empty instance, so callers can add to it at once.
            // Filling it in place keeps this instance, while assigning the property replaces it.
            FileTypeData = new ObservableCollection<BottomBarFileTypeModel>();
            // A display member path names a property on the item type shown in the combo, here
            // Name on BottomBarFileTypeModel. Renaming that property without changing this string
            // leaves the binding unresolved.
            FileTypeDisplayMemberPath = "Name";
            PropertiesData = new ObservableCollection<IFilePickerBottomBarPropertyModel>();
            ServerConnectionData = new ObservableCollection<BottomBarServerModel>();
            // Server entries are shown by their Url property, so BottomBarServerModel has to keep
            // a property of that name.
            ServerConnectionDisplayMemberPath = "Url";
            ActionsData = new ObservableCollection<BottomBarOpenOptionModel>();
            // Actions are shown by the Name property of BottomBarOpenOptionModel.
            ActionsDisplayMemberPath = "Name";
            OpenButtonText = Wfp.NATIVE_FILE_PICKER_OPENLABEL;
            SaveButtonText = Wfp.NATIVE_FILE_PICKER_SAVELABEL;
            SelectButtonText = Wfp.IDS_SELECTFILE_CMD;
            // Unlike the open, save and select texts just above, the cancel text goes through a
            // setter backed by a field and SetField, so its initial value already passes through
            // SetField.
            CancelweldaVoButtonText = Wfp.NATIVE_FILE_PICKER_CANCEL_LABEL;
            ErrorBarMessage = Wfp.NATIVE_FILE_PICKER_ERROR_BAR_MSG;

        }

        /// <summary>
        /// Fills the table with 37 entries: seven fixed profile attributes (name, comment, type,
        /// class, subclass, default security, author) and custom attributes 1 through 30. Only
        /// name, type, class and subclass are marked required. Every combo-box entry also names a
        /// second attribute id in DescriptionProfileAttributeId. CustomAttributeType is set only
        /// for the custom combo attributes 1 to 12, 29 and 30, and is null everywhere else.
        /// </summary>
        private void SetUpHashTables()
        {
            // Clearing first lets this method run more than once. Hashtable.Add throws
            // ArgumentException on a key that is already present, so a second fill without Clear
            // would fail on the first entry.
            _supportedAttributes.Clear();
            // The key is repeated as ProfileAttributeId inside the model, so a reader holding only
            // the model still knows its key. Keep the two equal when editing or adding an entry.
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileName,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileName,
                    IsRequired = true,
                    IsComboBoxAttribute = false,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = null
                });
            // Comment is optional and plain: none of the combo, boolean or date flags are set and
            // no description id is given.
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileComment,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileComment,
                    IsRequired = false,
                    IsComboBoxAttribute = false,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = null
                });
            // Type, class and subclass are the required combo attributes. Their
            // CustomAttributeType stays null, which sets them apart from the custom combo
            // attributes, which each carry a WCustomAttributType value.
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileType,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileType,
                    IsRequired = true,
                    IsComboBoxAttribute = true,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = null,
                    DescriptionProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileTypeDescription
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileClass,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileClass,
                    IsRequired = true,
                    IsComboBoxAttribute = true,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = null,
                    DescriptionProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileClassDescription
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileSubClass,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileSubClass,
                    IsRequired = true,
                    IsComboBoxAttribute = true,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = null,
                    DescriptionProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileSubClassDescription
                });
            // Default security is an optional combo. Its description id uses a differently named
            // member from the ...Description members that the other combo entries use.
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileDefaultSecurity,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileDefaultSecurity,
                    IsRequired = false,
                    IsComboBoxAttribute = true,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = null,
                    DescriptionProfileAttributeId = IWInterfaces.WSProfileAttributeID.WSProfileAttributeID_DEFAULTSECURITY_DISPLAY
                });
            // Author is optional and plain, with no type flag and no description id.
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileAuthor,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileAuthor,
                    IsRequired = false,
                    IsComboBoxAttribute = false,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = null
                });
            // Custom 1 to 12 share one shape: an optional combo with a matching WD_CUSTOMn type
            // and imProfileCustomnDescription id. When adding or editing one, keep the number n
            // the same in the key, the type and the description id.
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom1,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom1,
                    IsRequired = false,
                    IsComboBoxAttribute = true,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = IWInterfaces.WCustomAttributType.WD_CUSTOM1,
                    DescriptionProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom1Description
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom2,
               new BottomBarAttributeModel
               {
                   ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom2,
                   IsRequired = false,
                   IsComboBoxAttribute = true,
                   IsBooleanAttribute = false,
                   IsDateAttribute = false,
                   CustomAttributeType = IWInterfaces.WCustomAttributType.WD_CUSTOM2,
                   DescriptionProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom2Description
               });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom3,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom3,
                    IsRequired = false,
                    IsComboBoxAttribute = true,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = IWInterfaces.WCustomAttributType.WD_CUSTOM3,
                    DescriptionProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom3Description
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom4,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom4,
                    IsRequired = false,
                    IsComboBoxAttribute = true,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = IWInterfaces.WCustomAttributType.WD_CUSTOM4,
                    DescriptionProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom4Description
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom5,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom5,
                    IsRequired = false,
                    IsComboBoxAttribute = true,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = IWInterfaces.WCustomAttributType.WD_CUSTOM5,
                    DescriptionProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom5Description
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom6,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom6,
                    IsRequired = false,
                    IsComboBoxAttribute = true,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = IWInterfaces.WCustomAttributType.WD_CUSTOM6,
                    DescriptionProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom6Description
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom7,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom7,
                    IsRequired = false,
                    IsComboBoxAttribute = true,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = IWInterfaces.WCustomAttributType.WD_CUSTOM7,
                    DescriptionProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom7Description
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom8,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom8,
                    IsRequired = false,
                    IsComboBoxAttribute = true,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = IWInterfaces.WCustomAttributType.WD_CUSTOM8,
                    DescriptionProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom8Description
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom9,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom9,
                    IsRequired = false,
                    IsComboBoxAttribute = true,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = IWInterfaces.WCustomAttributType.WD_CUSTOM9,
                    DescriptionProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom9Description
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom10,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom10,
                    IsRequired = false,
                    IsComboBoxAttribute = true,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = IWInterfaces.WCustomAttributType.WD_CUSTOM10,
                    DescriptionProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom10Description
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom11,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom11,
                    IsRequired = false,
                    IsComboBoxAttribute = true,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = IWInterfaces.WCustomAttributType.WD_CUSTOM11,
                    DescriptionProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom11Description
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom12,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom12,
                    IsRequired = false,
                    IsComboBoxAttribute = true,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = IWInterfaces.WCustomAttributType.WD_CUSTOM12,
                    DescriptionProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom12Description
                });
            // Custom 13 to 20 are optional plain entries, with no type flag, no custom type and no
            // description id.
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom13,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom13,
                    IsRequired = false,
                    IsComboBoxAttribute = false,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = null
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom14,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom14,
                    IsRequired = false,
                    IsComboBoxAttribute = false,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = null
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom15,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom15,
                    IsRequired = false,
                    IsComboBoxAttribute = false,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = null
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom16,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom16,
                    IsRequired = false,
                    IsComboBoxAttribute = false,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = null
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom17,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom17,
                    IsRequired = false,
                    IsComboBoxAttribute = false,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = null
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom18,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom18,
                    IsRequired = false,
                    IsComboBoxAttribute = false,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = null
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom19,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom19,
                    IsRequired = false,
                    IsComboBoxAttribute = false,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = null
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom20,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom20,
                    IsRequired = false,
                    IsComboBoxAttribute = false,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = null
                });
            // Custom 21 to 24 set IsDateAttribute and are the only date entries in the table.
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom21,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom21,
                    IsRequired = false,
                    IsComboBoxAttribute = false,
                    IsBooleanAttribute = false,
                    IsDateAttribute = true,
                    CustomAttributeType = null
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom22,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom22,
                    IsRequired = false,
                    IsComboBoxAttribute = false,
                    IsBooleanAttribute = false,
                    IsDateAttribute = true,
                    CustomAttributeType = null
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom23,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom23,
                    IsRequired = false,
                    IsComboBoxAttribute = false,
                    IsBooleanAttribute = false,
                    IsDateAttribute = true,
                    CustomAttributeType = null
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom24,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom24,
                    IsRequired = false,
                    IsComboBoxAttribute = false,
                    IsBooleanAttribute = false,
                    IsDateAttribute = true,
                    CustomAttributeType = null
                });
            // Custom 25 to 28 set IsBooleanAttribute and are the only boolean entries. No entry in
            // the table has more than one of the three type flags set to true.
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom25,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom25,
                    IsRequired = false,
                    IsComboBoxAttribute = false,
                    IsBooleanAttribute = true,
                    IsDateAttribute = false,
                    CustomAttributeType = null
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom26,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom26,
                    IsRequired = false,
                    IsComboBoxAttribute = false,
                    IsBooleanAttribute = true,
                    IsDateAttribute = false,
                    CustomAttributeType = null
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom27,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom27,
                    IsRequired = false,
                    IsComboBoxAttribute = false,
                    IsBooleanAttribute = true,
                    IsDateAttribute = false,
                    CustomAttributeType = null
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom28,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom28,
                    IsRequired = false,
                    IsComboBoxAttribute = false,
                    IsBooleanAttribute = true,
                    IsDateAttribute = false,
                    CustomAttributeType = null
                });
            // Custom 29 and 30 return to the combo shape of custom 1 to 12, each with its own
            // WD_CUSTOM type and description id.
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom29,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom29,
                    IsRequired = false,
                    IsComboBoxAttribute = true,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = IWInterfaces.WCustomAttributType.WD_CUSTOM29,
                    DescriptionProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom29Description
                });
            _supportedAttributes.Add(IWInterfaces.WSProfileAttributeID.imProfileCustom30,
                new BottomBarAttributeModel
                {
                    ProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom30,
                    IsRequired = false,
                    IsComboBoxAttribute = true,
                    IsBooleanAttribute = false,
                    IsDateAttribute = false,
                    CustomAttributeType = IWInterfaces.WCustomAttributType.WD_CUSTOM30,
                    DescriptionProfileAttributeId = IWInterfaces.WSProfileAttributeID.imProfileCustom30Description
                });
        }

        #region Implementation of IFilePickerBottomBarViewModel

        /// <summary>
        /// Document Title
        /// </summary>
        public string DocumentTitle
        {
            get { return _documentTitle; }
            set
            {
                // The constructor assigns an empty string here, so until a caller assigns null,
                // readers can call string methods on the title without a null check.
                SetField(ref _documentTitle, value);
            }
        }

        /// <summary>
        /// File picker mode
        /// </summary>
        public DialogMode FilePickerMode
        {
            get { return _filePikcerMode; }
            set
            {
                SetField(ref _filePikcerMode, value);
            }
        }

        /// <summary>
        /// File type data
        /// </summary>
        public ObservableCollection<BottomBarFileTypeModel> FileTypeData
        {
            get { return _fileTypeData; }
            set
            {
                // Assigning replaces the whole collection instance. Adding or removing items on
                // the current instance changes it in place and is reported by
                // ObservableCollection's own CollectionChanged event, not by this setter.
                SetField(ref _fileTypeData, value);
            }
        }

        /// <summary>
        /// Selected index in the file type list
        /// </summary>
        public int FileTypeSelectedIndex
        {
            get { return _fileTypeSelectedIndex; }
            set
            {
                // Starts at 0 even while FileTypeData is still empty. Setting it does not update
                // FileTypeSelectedItem, and it is not range-checked here.
                SetField(ref _fileTypeSelectedIndex, value);
            }
        }

        /// <summary>
        /// Display member path of the file type combo
        /// </summary>
        public string FileTypeDisplayMemberPath
        {
            get { return _fileTypeDisplayMemberPath; }
            set
            {
                SetField(ref _fileTypeDisplayMemberPath, value);
            }
        }

        /// <summary>
        /// Selected file type
        /// </summary>
        public BottomBarFileTypeModel FileTypeSelectedItem
        {
            get { return _fileTypeSelectedItem; }
            set
            {
                // Stored on its own: it is not looked up from FileTypeData, and setting it leaves
                // FileTypeSelectedIndex unchanged.
                SetField(ref _fileTypeSelectedItem, value);
            }
        }

        /// <summary>
        /// Properties
        /// </summary>
        public ObservableCollection<IFilePickerBottomBarPropertyModel> PropertiesData
        {
            get { return _propertiesData; }
            set
            {
                // Nothing here ties these entries to the SupportedAttributes table; any required
                // or type flags a caller needs must be looked up there by attribute id.
                SetField(ref _propertiesData, value);
            }
        }

        /// <summary>
        /// Server connection data
        /// </summary>
        public ObservableCollection<BottomBarServerModel> ServerConnectionData
        {
            get { return _serverConnectionData; }
            set
            {
                // Follows the same rule as FileTypeData: the setter swaps the instance, while item
                // edits go through the collection's own notifications.
                SetField(ref _serverConnectionData, value);
            }
        }

        /// <summary>
        /// Display member path of the Server Connection combo
        /// </summary>
        public string ServerConnectionDisplayMemberPath 
        {
            get { return _serverConnectionDisplayMemberPath; }
            set
            {
                SetField(ref _serverConnectionDisplayMemberPath, value);
            }
        }

        /// <summary>
        /// Selected server connection index in the data
        /// </summary>
        public int ServerConnectionSelectedIndex
        {
            get { return _serverConnectionSelectedIndex; }
            set
            {
                // Starts at 0 and is independent of ServerConnectionSelectedItem; neither setter
                // adjusts the other.
                SetField(ref _serverConnectionSelectedIndex, value);
            }
        }

        /// <summary>
        /// Selected server connection item
        /// </summary>
        public object ServerConnectionSelectedItem
        {
            get { return _serverConnectionSelectedItem; }
            set
            {
                // Accepts any object. Nothing here checks that the value belongs to
                // ServerConnectionData or is a BottomBarServerModel.
                SetField(ref _serverConnectionSelectedItem, value);
            }
        }

        /// <summary>
        /// Actions data
        /// </summary>
        public ObservableCollection<BottomBarOpenOptionModel> ActionsData
        {
            get { return _actionsData; }
            set
            {
                SetField(ref _actionsData, value);
            }
        }

        /// <summary>
        /// Display member path of the Actions combo
        /// </summary>
        public string ActionsDisplayMemberPath 
        {
            get { return _actionsDiplayMemberPath; }
            set
            {
                SetField(ref _actionsDiplayMemberPath, value);
            }
        }

        /// <summary>
        /// Selected action index
        /// </summary>
        public int ActionsSelectedIndex
        {
            get { return _actionsSelectedIndex; }
            set
            {
                // Actions have only this index and no selected-item property. The index is not
                // range-checked against ActionsData, so a reader indexing the collection must
                // check bounds; for example, the starting 0 against an empty collection would be
                // out of range.
                SetField(ref _actionsSelectedIndex, value);
            }
        }

        /// <summary>
        /// Button text for Open button
        /// </summary>
        public string OpenButtonText { get; set; }
        
        /// <summary>
        /// Button text for Save button
        /// </summary>
        public string SaveButtonText { get; set; }

        /// <summary>
        /// Title visibility and file type and properties label visibility
        /// </summary>
        public Visibility TitleFileTypePropertiesRowVisibility
        {
            get
            {
                return _titleFileTypePropertiesRowVisibility;
            }
            set
            {
                // Stored through SetField. Like the other visibilities, it reads Visible until a
                // caller assigns Collapsed or Hidden.
                SetField(ref _titleFileTypePropertiesRowVisibility, value);
            }
        }

        /// <summary>
        /// Edit all propeties button visibility
        /// </summary>
        public Visibility EditAllPropertiesButtonVisibility
        {
            get
            {
                return _editAllPropertiesButtonVisibility;
            }
            set
            {
                // Starts Visible because the constructor leaves it unset, so the edit-all button
                // is shown unless a caller hides it.
                SetField(ref _editAllPropertiesButtonVisibility, value);
            }
        }

        /// <summary>
        /// Separator visibility of the drop down button adjacent to the open / save button
        /// </summary>
        public Visibility DropDownButtonSeparatorVisibility
        {
            get
            {
                return _dropDownButtonSeparatorVisibility;
            }
            set
            {
                // The separator and the toggle button have separate visibility properties, so
                // hiding one leaves the other as it was. Hiding the whole drop-down part means
                // setting both.
                SetField(ref _dropDownButtonSeparatorVisibility, value);
            }
        }

        /// <summary>
        /// Toggle button visibility of the drop down button adjacent to the open / save button
        /// </summary>
        public Visibility DropDownButtonToggleButtonVisibility
        {
            get
            {
                return _dropDownButtonToggleButtonVisibility;
            }
            set
            {
                SetField(ref _dropDownButtonToggleButtonVisibility, value);
            }
        }


        /// <summary>
        /// Drop down button is enable or not
        /// </summary>
        public bool DropDownButtonEnable
        {
            get
            {
                return _dropDownButtonEnable;
            }
            set
            {
                // Starts false while the drop-down parts start Visible, so the button reads as
                // shown but disabled until a caller enables it.
                SetField(ref _dropDownButtonEnable, value);
            }
        }

        /// <summary>
        /// Is Server connected
        /// </summary>
        public bool? IsServerConnected
        {
            get
            {
                return _isServerConnected;
            }
            set
            {
                // Readers must handle null as well as true and false, since null is the value
                // until a caller assigns one.
                SetField(ref _isServerConnected, value);
            }
        }

        /// <summary>
        /// Error bar message
        /// </summary>
        public string ErrorBarMessage { get; set; }

        /// <summary>
        /// Dropdown button text next to open/save button
        /// </summary>
        public string SaveOpenDropDownButtonText
        {
            get
            {
                return _saveOpenDropDownButtonText;
            }
            set
            {
                // The constructor gives this no starting text, so it reads null until set, unlike
                // the open, save, select and cancel texts.
                SetField(ref _saveOpenDropDownButtonText, value);
            }
        }

        /// <summary>
        /// The doc title text box and the doc title label have separate visibilities, and nothing
        /// here keeps them opposite. A caller switching between them has to set both.
        /// </summary>
        public Visibility DocTitleweldaVoTextBoxVisibility
        {
            get
            {
                return _docTitleweldaVoTextBoxVisibility;
            }
            set
            {
                SetField(ref _docTitleweldaVoTextBoxVisibility, value);
            }
        }

        public Visibility DocTitleLabelVisibility
        {
            get
            {
                return _docTitleLabelVisibility;
            }
            set
            {
                SetField(ref _docTitleLabelVisibility, value);
            }
        }

        /// <summary>
        /// Starts Visible like the other visibility properties and is stored through SetField.
        /// </summary>
        public Visibility weldaVoLabelTitleVisibility
        {
            get
            {
                return _weldaVoLabelTitleVisibility;
            }
            set
            {
                SetField(ref _weldaVoLabelTitleVisibility, value);
            }
        }

        /// <summary>
        /// Independent of FileTypeweldaVoComboBoxVisibility, so hiding the file type label leaves
        /// the combo's visibility untouched.
        /// </summary>
        public Visibility weldaVoLabelFileTypeVisibility
        {
            get
            {
                return _weldaVoLabelFileTypeVisibility;
            }
            set
            {
                SetField(ref _weldaVoLabelFileTypeVisibility, value);
            }
        }

        /// <summary>
        /// Starts Visible; changing it does not touch FileTypeData or the file type selection.
        /// </summary>
        public Visibility FileTypeweldaVoComboBoxVisibility
        {
            get
            {
                return _fileTypeweldaVoComboBoxVisibility;
            }
            set
            {
                SetField(ref _fileTypeweldaVoComboBoxVisibility, value);
            }
        }

        /// <summary>
        /// "No file selected" text
        /// </summary>
        public string NoFileSelectedText { get; set; }

        /// <summary>
        /// Cancel button text
        /// </summary>
        public string CancelweldaVoButtonText
        {
            get
            {
                return _cancelweldaVoButtonText;
            }
            set
            {
                SetField(ref _cancelweldaVoButtonText, value);
            }
        }


        /// <summary>
        /// Select button text
        /// </summary>
        public string SelectButtonText { get; set; }

        #endregion

        /// <summary>
        /// Returns the concrete view model typed as IFilePickerBottomBarViewModel. Each call builds
        /// a new instance with its own freshly filled attribute table and empty collections, so no
        /// state is shared between instances.
        /// </summary>
        public static IFilePickerBottomBarViewModel CreateInstance()
        {
            return new BottomBarViewModel();
        }
        
    }
}
