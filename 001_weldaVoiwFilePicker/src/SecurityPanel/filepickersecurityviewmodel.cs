/*
 * Data classes bound by the security panel. They are a read-only view model for an object's
 * security, an editable version built from profile field view models, a row type for each ACL
 * entry, and a shared list of the four access rights offered for selection.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using weldaVo.Common.Properties;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.ProfilePanel;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.SecurityPanel
{
    /// <summary>
    /// Filled by FilePickerSecurityDataService. IsReadOnly defaults to true, and that service never
    /// changes it.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class FilePickerSecurityViewModel : BindableSource
    {
        /// <summary>
        /// Holds a WSecurityType typed as object. The data service uses InheritedSecurity here when
        /// the default is inherit.
        /// </summary>
        public object SelectedDefaultSecurity { get; set; }
        public string Title { get; set; }
        public bool IsReadOnly { get; set; } = true;
        public string Description { get; set; } = string.Empty;
        public string DefaultSecurityTitle { get; set; } = string.Empty;
        public string DefaultSecurityDescription { get; set; }
        public string OwnerTitle { get; set; } = string.Empty;
        public AclViewModel Owner { get; set; }

        public string UserGroupSummary { get; set; } = string.Empty;

        /// <summary>
        /// Created up front, so the data service can add rows without creating the list.
        /// </summary>
        public ObservableCollection<AclViewModel> AclViewModel { get; set; } =
            new ObservableCollection<AclViewModel>();
    }

    /// <summary>
    /// Editable version: owner, default security and the user or group lookup are profile field
    /// view models instead of plain values.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class FilePickerEditableSecurityViewModel : BindableSource
    {
        public IFilePickerProfileViewModel Owner { get; set; }
        public IFilePickerProfileViewModel DefaultSecurity { get; set; }
        public string SecurityPolicyLabel { get; set; }
        public string SecurityPolicyValue { get; set; }

        public string UserGroupSummary { get; set; } = string.Empty;

        public IFilePickerProfileViewModel UserGroupLookUp { get; set; }

        public ObservableCollection<AclViewModel> AclViewModel { get; set; } =
            new ObservableCollection<AclViewModel>();
    }

    [ExcludeFromCodeCoverage]
    public class AclViewModel : TrusteeViewModel
    {
        public AclViewModel()
        {
        }

        /// <summary>
        /// Copies a trustee's fields into an ACL row. Initial is computed again from the copied
        /// UserName rather than taken from the trustee.
        /// </summary>
        public AclViewModel(TrusteeViewModel trustee)
        {
            Id = trustee.Id;
            Description = trustee.Description;
            Caption = trustee.Caption;
            Enabled = trustee.Enabled;
            Required = trustee.Required;
            Value = trustee.Value;
            IsDisabled = trustee.IsDisabled;
            IsExternal = trustee.IsExternal;
            IsReadOnly = trustee.IsReadOnly;
            ExternalTooltips = ExternalTooltips;
            DisabledTooltips = DisabledTooltips;
            IsGroup = trustee.IsGroup;
            UserName = trustee.UserName;
            Initial = FilePickerDataServiceBase.GetInitials(UserName);
        }

        /// <summary>
        /// Holds the ACL's access value, while AccessDescription holds the label for its
        /// access_level.
        /// </summary>
        public object SelectedRight { get; set; }

        public string AccessDescription { get; set; }

        /// <summary>
        /// Static, so every ACL row shares one list, ordered from full access down to no access.
        /// Its labels are the same resources that ToAccessLevelDescription returns.
        /// </summary>
        public static ObservableCollection<RightViewModel> RightViewModel { get; set; } =
            new ObservableCollection<RightViewModel>
            {
                new RightViewModel
                {
                    Id = WSAccessRights.full_access,
                    Description = LocalizableResources.NATIVE_FILE_PICKER_SEC_PANEL_FULL_ACCESS_LABEL
                },
                new RightViewModel
                {
                    Id = WSAccessRights.read_write,
                    Description = LocalizableResources.NATIVE_FILE_PICKER_SEC_PANEL_R_W_LABEL
                },
                new RightViewModel
                {
                    Id = WSAccessRights.read,
                    Description = LocalizableResources.NATIVE_FILE_PICKER_SEC_PANEL_R_ONLY_LABEL
                },
                new RightViewModel
                {
                    Id = WSAccessRights.no_access,
                    Description = LocalizableResources.NATIVE_FILE_PICKER_SEC_NO_ACCESS_LABEL
                }
            };
    }

    /// <summary>
    /// One access right option: Id holds a WSAccessRights value and Description holds its label.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class RightViewModel
    {
        public object Id { get; set; }
        public string Description { get; set; } = string.Empty;
    }
}
