/*
 * Holds a profile attribute id together with an error flag, an error message and label text, all
 * settable.
 */
namespace weldaVo.iwFilePicker.BottomBar.Presenters
{
    public class FilePickerValidationResult
    {
        public string ProfileAttributeId { get; set; }
        public bool HasError { get; set; }
        public string ErrorMessage { get; set; }
        public string LabelText{ get; set; }
    }
}
