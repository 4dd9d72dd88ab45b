/*
 * Holds error bar state for the presenter: text, button text, separate visibilities for the bar
 * and its button, a form type, and a button-click event.
 */
namespace weldaVo.iwFilePicker
{
    using global::weldaVo.IWInterfaces;
    using System;
    using System.Windows;

    public interface IFilePickerErrorBarPresenter
    {
        event EventHandler ErrorButtonClick;

        string ErrorText
        {
            get; set;
        }
        string ButtonText
        {
            get; set;
        }
        /// <summary>
        /// The bar and button visibilities are separate, so the bar can show while its button stays
        /// hidden.
        /// </summary>
        Visibility ErrorBarVisibility
        {
            get; set;
        }
        Visibility ErrorButtonVisibility
        {
            get; set;
        }
        IWEnumFormType FormType
        {
            get; set;
        }
    }
}
