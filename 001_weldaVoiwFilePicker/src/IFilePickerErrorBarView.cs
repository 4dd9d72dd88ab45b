/*
 * Describes the error bar view: a routed button-click event, a settable DataContext for binding,
 * and the text and button properties.
 */
namespace weldaVo.iwFilePicker
{
    using System.Windows;

    public interface IFilePickerErrorBarView
    {
        event RoutedEventHandler FilePickerError_ButtonClick;

        object DataContext
        {
            get; set;
        }
        string ErrorText
        {
            get; set;
        }
        string ButtonText
        {
            get; set;
        }
        /// <summary>
        /// The view exposes only the button's visibility; the bar's visibility sits on the
        /// presenter and the view model.
        /// </summary>
        Visibility ButtonVisibility
        {
            get; set;
        }
    }
}
