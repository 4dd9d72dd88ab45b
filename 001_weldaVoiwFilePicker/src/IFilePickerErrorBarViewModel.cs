/*
 * Holds bindable error bar state that mirrors the presenter's text and visibility members, plus an
 * OffLineText string the presenter lacks.
 */
namespace weldaVo.iwFilePicker
{
    using System.Windows;

    public interface IFilePickerErrorBarViewModel
    {
        string ErrorText
        {
            get; set;
        }
        string ButtonText
        {
            get; set;
        }
        Visibility ErrorBarVisibility
        {
            get; set;
        }
        Visibility ErrorButtonVisibility
        {
            get; set;
        }
        string OffLineText {get; set;}
    }
}
