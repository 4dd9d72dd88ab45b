/*
 * View model for one trustee shown in the profile panel, built from an IWUser or left empty.
 * Initials and the combined id-and-name text come from FilePickerDataServiceBase helpers. The
 * display format is read from a new CDisplayFormat instance on each access.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;

namespace weldaVo.iwFilePicker.ProfilePanel
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class TrusteeViewModel : FilePickerProfileViewModel
    {
        public TrusteeViewModel()
        {
        }

        public TrusteeViewModel(IWUser trustee)
        {
            Id = trustee.id;
            IsExternal = trustee.is_external;
            // Disabled is the inverse of allow_logon: a user who may not log on is shown as
            // disabled.
            IsDisabled = !trustee.allow_logon;
            UserName = trustee.full_name;
            // Initials are computed once here, so assigning UserName later does not update them.
            Initial = FilePickerDataServiceBase.GetInitials(UserName);
        }

        public static string ExternalTooltips { get; set; } = "External";
        public static string DisabledTooltips { get; set; } = "Disabled";

        public string UserName { get; set; } = string.Empty;
        public bool IsReadOnly { get; set; }
        public string Initial { get; set; } = string.Empty;
        public bool IsExternal { get; set; }
        public bool IsDisabled { get; set; }        
        public bool IsGroup { get; set; }

        public string NameAndAlias
        {
            get
            {
                // string.Format turns the object Id into text, giving an empty string when Id is
                // null; a null UserName is passed as empty.
                return FilePickerDataServiceBase.FormatUserIdFullName(string.Format("{0}", Id), UserName ?? "");
            }
        }

        public int Format
        {
            get
            {
                // The format is not cached: each read asks a fresh instance for its user format.
                return CDisplayFormat.CreateInstance().UserFormat;
            }
        }
    }
}
