/*
 * Fills the dialog in ShowDialog: it asks the server for the new-document field ids of the
 * folder's library, makes a view model and a control for each id the profile service supports, and
 * records each field's starting value. Closing checks the required fields among those view models.
 * After OK, only the values that differ from their starting value are written to Document, and
 * GetChangedPropertis reports the same set. Folder and Document must be set before ShowDialog, and
 * Folder's server also answers the user look-ups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using weldaVo.iwFilePicker.AdvancedSearch.Controls;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;
using weldaVo.Work.Tools.WPickerData;

namespace weldaVo.iwFilePicker.ProfilePanel
{
    /// <summary>
    /// The new document's properties dialog of the save picker: one editable field for each
    /// property the server asks of a new document in the chosen folder's library, filled from the
    /// document. OK closes the dialog only when every required field has a value; the edited
    /// values are then written to the document. The security panel's user look-ups are answered
    /// from the server's users.
    /// </summary>
    public class NewProfileDialogPresenter : INewProfileDialogPresenter
    {
        /// <summary>
        /// The constructor is private, so this assignable factory is the only way to create the
        /// presenter.
        /// </summary>
        public static Func<INewProfileDialogView, IFilePickerProfilesDataService, IFilePickerSecurityDataService, INewProfileDialogPresenter> CreateInstance { get; set; } =
            (view, profileService, securityService) => new NewProfileDialogPresenter(view, profileService);

        private readonly INewProfileDialogView _view;
        private readonly IFilePickerProfilesDataService _profileService;
        /// <summary>
        /// Kept in the order the server listed the ids, pairing each id with the view model on
        /// screen; closing validation and change detection both walk this list.
        /// </summary>
        private readonly List<KeyValuePair<WSProfileAttributeID, IFilePickerProfileViewModel>> _fields = new List<KeyValuePair<WSProfileAttributeID, IFilePickerProfileViewModel>>();
        /// <summary>
        /// The value each shown field started with, the baseline ChangedFields compares against.
        /// </summary>
        private readonly Dictionary<WSProfileAttributeID, object> _originalValues = new Dictionary<WSProfileAttributeID, object>();

        private NewProfileDialogPresenter(INewProfileDialogView view, IFilePickerProfilesDataService profileService)
        {
            _view = view ?? throw new ArgumentNullException(nameof(view));
            _profileService = profileService ?? throw new ArgumentNullException(nameof(profileService));
            _view.Closing += View_Closing;
            _view.LookUp += View_LookUp;
        }

        public IWFolder Folder { get; set; }

        public IWDocument Document { get; set; }

        public WSaveTypeFilters FileTypes { get; set; }

        public List<WSProfileAttributeID> InitialRequiredFields { get; set; } = new List<WSProfileAttributeID>();

        public async Task<bool?> ShowDialog(object owner)
        {
            // The blocking server call runs off the caller's thread, and the view is touched only
            // after the await.
            WSProfileAttributeID[] fieldIds = await Task.Run(() => Folder.Server.RestAgency.FormAgent.GetNewDocumentFields(Folder.Database));
            // All three are reset, so a second ShowDialog rebuilds the fields from scratch instead
            // of appending to the last run.
            _view.Clear();
            _fields.Clear();
            _originalValues.Clear();
            // A null answer shows an empty dialog.
            foreach (WSProfileAttributeID id in fieldIds ?? Array.Empty<WSProfileAttributeID>())
            {
                IFilePickerProfileViewModel viewModel = _profileService.CreateDocumentProfileViewModel(Document, id);
                if (viewModel == null)
                {
                    // An id the service can't model gets no control, and it is neither validated
                    // nor written.
                    continue;
                }

                viewModel.Enabled = true;
                // A null InitialRequiredFields leaves every field optional.
                viewModel.Required = InitialRequiredFields?.Contains(id) ?? false;
                IFilePickerCtrl ctrl = ControlFactory.CreateControl(GetControlType(id));
                ctrl.DataContext = viewModel;
                _view.Add(ctrl);
                _fields.Add(new KeyValuePair<WSProfileAttributeID, IFilePickerProfileViewModel>(id, viewModel));
                // The indexer, unlike Add, doesn't throw on a repeated id; the later model's value
                // wins.
                _originalValues[id] = viewModel.Value;
            }

            bool? result = _view.ShowDialog(owner);
            // Any result other than true leaves Document untouched.
            if (result == true)
            {
                foreach (KeyValuePair<WSProfileAttributeID, IFilePickerProfileViewModel> field in ChangedFields())
                {
                    // Unchanged fields are skipped, so attributes the user didn't edit keep the
                    // document's own values.
                    Document.SetAttributeByID(field.Key, field.Value.Value);
                }
            }

            return result;
        }

        public List<FilePickerProfPropSegmentModel> GetChangedPropertis()
        {
            // Reads the view models' current values, so after a cancel it still lists the edits
            // made before closing; the id is the enum value's ToString.
            return ChangedFields().Select(field => new FilePickerProfPropSegmentModel { id = field.Key.ToString(), label = field.Value.Caption }).ToList();
        }

        private IEnumerable<KeyValuePair<WSProfileAttributeID, IFilePickerProfileViewModel>> ChangedFields()
        {
            // object.Equals treats two nulls as equal, but a value that goes from null to an empty
            // string counts as a change.
            return _fields.Where(field => !Equals(_originalValues[field.Key], field.Value.Value));
        }

        private static ProfileControlType GetControlType(WSProfileAttributeID id)
        {
            // Only Boolean and Date attributes get their own controls; every other type is edited
            // as text.
            switch (AdvancedSearchCtrlFactory.GetControlTypeFromAttributeId(id))
            {
                case ControlType.Boolean:
                    return ProfileControlType.Boolean;
                case ControlType.Date:
                    return ProfileControlType.DateTime;
                default:
                    return ProfileControlType.Text;
            }
        }

        /// <summary>OK with an empty required field marks the field, shows the error bar and keeps the dialog open.</summary>
        private void View_Closing(object sender, CancelEventArgs e)
        {
            // Values are tested by their text, so null, "" and "   " all count as missing, while a
            // Boolean false ("False") counts as filled.
            var missing = _fields.Select(field => field.Value).Where(viewModel => viewModel.Required && string.IsNullOrWhiteSpace(viewModel.Value?.ToString())).ToList();
            foreach (IFilePickerProfileViewModel viewModel in missing)
            {
                // The error flags are only raised here, never cleared.
                viewModel.HasErrors = true;
            }

            if (missing.Count > 0)
            {
                _view.SetDialogToErrorState();
                e.Cancel = true;
            }
        }

        private async void View_LookUp(object sender, LookupEventArgs e)
        {
            try
            {
                // An empty search text asks for every user with "*".
                IWRestQuery query = new WRestQuery().Add("query", string.IsNullOrEmpty(e.Text) ? "*" : e.Text);
                IWUser[] users = await Task.Run(() => Folder.Server.RestAgency.UserAgent.LookupUsers(query));
                // Only a sender that is an ItemsControl receives the results; any other sender
                // gets nothing.
                if (sender is ItemsControl box)
                {
                    box.ItemsSource = users;
                }
            }
            finally
            {
                // Completed in finally, so whatever awaits the look-up is released even when the
                // server call throws; TrySetResult ignores a source that is already complete.
                e.CompletionSource.TrySetResult(true);
            }
        }

        public void Dispose()
        {
            // Unhooks both handlers that the constructor added.
            _view.Closing -= View_Closing;
            _view.LookUp -= View_LookUp;
        }
    }
}
