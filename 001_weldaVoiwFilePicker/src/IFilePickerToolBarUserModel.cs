/*
 * Toolbar user model: a settable user with read-only id and name forms.
 */
using weldaVo.IWInterfaces;
namespace weldaVo.iwFilePicker
{
    public interface IFilePickerToolBarUserModel
    {
        IWUser User { get; set; }
        string Id { get; }
        string FullName { get; }
        string DisplayName { get; }
        string Initials { get; }
    }
}
