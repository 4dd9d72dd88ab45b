/*
 * Exposes fields of an optional user, giving empty strings when User is null. DisplayName joins
 * full name and id with "|", e.g. "A B|x1"; Initials come from the full name.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;

namespace weldaVo.iwFilePicker.ToolBar.Models
{
    public class FilePickerToolBarUserModel : IFilePickerToolBarUserModel
    {
        public IWUser User { get; set; }
        public string Id => User == null ? "" : User.id;
        public string FullName => User == null ? "" : User.full_name;
        public string DisplayName => User == null ? "" : FullName + "|" + Id;
        public string Initials => User == null ? "" : FilePickerDataServiceBase.GetInitials(FullName);
    }
}
