/*
 * Drives the file picker in folder-browse mode, where the user picks a location rather than files.
 * The presenter comes from a replaceable factory and configures itself to accept folders with a
 * single select action. It opens either at a requested folder or at the recent-folders list. The
 * chosen location is read from the toolbar's current container, and the modal result is reduced to
 * OK or Cancel.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.DataService;
using weldaVo.iwObjects;
using weldaVo.Work.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace weldaVo.iwFilePicker
{
    public class FilePickerBrowsePresenter : FilePickerPresenter, IFilePickerBrowsePresenter, IFiwFilePickerBrowse
    {
        #region Properties

        /// <summary>
        /// Gets or sets the create instance.
        /// </summary>
        /// <value>
        /// The create instance.
        /// </value>
        public static Func<IFilePickerView, IWWeldaVoServer, IWWeldaVoServers, IFiwFilePickerBrowse> CreateInstance { get; set; } = (IFilePickerView view, IWWeldaVoServer server, IWWeldaVoServers servers) =>
        {
            return WUIPluginLoader.Load<IFiwFilePickerBrowse>(server) ?? new FilePickerBrowsePresenter(view, server, servers);
        };

        #endregion

        protected FilePickerBrowsePresenter(IFilePickerView view, IWWeldaVoServer server, IWWeldaVoServers servers)
          : base(view, server, servers, IWEnumFormType.FormType_Browse)
        {
            Initialize();
        }

        private void Initialize()
        {
            Caption = weldaVo.Common.Properties.LocalizableResources.IDS_SELECT;

            // Only folders are selectable as locations; this writes through to
            // AllowedSelectionTypes, the same list that SelectableWObjectType reads.
            AllowedLocationSelectionTypes = new Work.Tools.WPickerData.WAllowedLocationSelectionTypes(IWEnumObjectSelectionType.kFolder);
            var action = new Work.Tools.WPickerData.WAction(Caption, 0);
            Work.Tools.WPickerData.WActions actions = new Work.Tools.WPickerData.WActions { action };
            SetActions(actions, false);

            SetAction(action);
        }

        protected override IFilePickerContainer SetTypeFilters(IFilePickerContainer container)
        {
            return SetWTypeFilters(container,BrowseTypeFilters, SelectedTypeFilterIndex);
        }

        /// <summary>
        /// Converts between the single enum value and the AllowedSelectionTypes list used by the
        /// base presenter, so it shares state with AllowedLocationSelectionTypes.
        /// </summary>
        public IWEnumObjectSelectionType SelectableWObjectType 
        {  get { return FilePickerDataServiceBase.ConverFromWsTypes(AllowedSelectionTypes);} set { AllowedSelectionTypes = FilePickerDataServiceBase.ConvertToWsTypes(value); }
        }

        public ArrayList BrowseTypeFilters { get; set; }

        public uint SelectedTypeFilterIndex { get; set; }

        public override IWObjects SelectedWObjects
        {
            get
            {
                // Holds zero or one item: the toolbar's current location, added only when it is a
                // folder with a backing WObject.
                WObjects objects = new WObjects();

                var folder = ToolbarPresenter.Current as IFilePickerFolder;
                if (folder != null && folder.WObject != null)
                {
                    objects.AddItem(folder.WObject);
                }

                return objects;
            }
        }

        #region IPickerHost Members

        public IWObject ParentObject
        {
            get { return ToolbarPresenter.Current?.WObject; }
        }

        public string Caption
        {
            get { return FormText; }
            set { FormText = value; }
        }

        public bool MultipleSelection { get; set; }

        public Work.Tools.WPickerData.WAllowedLocationSelectionTypes AllowedLocationSelectionTypes
        {
            get
            {
                return new Work.Tools.WPickerData.WAllowedLocationSelectionTypes(AllowedSelectionTypes);
            }
            set
            {
                AllowedSelectionTypes = value.ToArrayList();
            }
        }
        public bool ProgressivePageLoading { get; set; }
        public bool HideReadOnlyLocations { get; set; }

        public Work.Tools.WPickerData.WObjects SelectedLocations
        {
            get
            {
                Work.Tools.WPickerData.WObjects objects = new Work.Tools.WPickerData.WObjects();
                // Each selected object is cast to IWFolder, which holds because SelectedWObjects
                // only ever adds a folder's WObject; each folder is then serialized to JSON and
                // wrapped.
                objects.AddRange(SelectedWObjects.Cast<IWFolder>().Select(folder => new Work.Tools.WPickerData.WObject(WebFormJson.GetFolderAsJson(folder))));

                return objects;
            }
        }

        public Work.Tools.WPickerData.WAction SelectedAction
        {
            // Stored on the bottom bar presenter, not here, so reads and writes go straight to its
            // DefaultAction.
            get { return BottomBarPresenter.DefaultAction; }
            set
            {
                BottomBarPresenter.DefaultAction = value;
            }
        }
        #endregion
        public DialogResult ShowModal()
        {
            // Only a true dialog result maps to OK; false or no result both give Cancel.
            // IntPtr.Zero means no owner window.
            return (ShowDialog(IntPtr.Zero) == true ? DialogResult.OK : DialogResult.Cancel );
        }

        public DialogResult ShowModal(IWin32Window owner)
        {
            // A null owner falls back to IntPtr.Zero, the same as the parameterless overload.
            return (ShowDialog(owner?.Handle ?? IntPtr.Zero) == true ? DialogResult.OK : DialogResult.Cancel );
        }

        public string UrlRoute { get; set; }

        public event WAuthRequiredEventHandler PickerAuthRequired;

        protected override IFilePickerContainer GetStartingLocation()
        {
            // A requested start location is used only for folder or workspace selection; in every
            // other case, and when the folder is not found, the recent-folders list is used
            // instead.
            if (!string.IsNullOrEmpty(StartingLocation))
            {
                switch (SelectableWObjectType)
                {
                    case IWEnumObjectSelectionType.kFolder:
                    case IWEnumObjectSelectionType.kWorkSpace:
                        {

                            var startingFolder = GetFolderObject();
                            if (startingFolder != null)
                            {
                                // The dropdown button is enabled only when the picker opens at a
                                // found folder. Other selection types disable it, and when the
                                // lookup returns null its previous state is kept.
                                EnableBottomBarDropdownButton = true;
                                return new CFilePickerFolder(ActiveServer.RestAgency, ActiveServer, startingFolder);
                            }
                            break;
                        }
                    default:
                        {
                            EnableBottomBarDropdownButton = false;
                            break;
                        }
                }

            }

            return SetWTypeFilters(new CFilePickerRecentFolders(ActiveServer, (int)IWEnumFormType.FormType_Browse), BrowseTypeFilters, GetBrowseFilterIndex(BrowseTypeFilters, SelectedTypeFilterIndex));
        }

        private IWFolder GetFolderObject()
        {
            // Returns null when there is no browse start location; otherwise it looks the folder
            // up by database and ID through the active server's REST folder agent.
            var startLocation = GetBrowseStartLocation();
            if (startLocation != null)
            {
                return ActiveServer.RestAgency.FolderAgent.GetFolder(startLocation.Database, startLocation.ID);
            }
            return null;
        }
    }
}
