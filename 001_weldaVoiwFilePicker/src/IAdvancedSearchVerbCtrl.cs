/*
 * Verb control contract: IFilePickerCtrl's data context and automation members plus an
 * object-carrying verb event and a payload-free value event.
 */
namespace weldaVo.iwFilePicker
{
    using System;

    public interface IAdvancedSearchVerbCtrl : IFilePickerCtrl
    {
        event EventHandler<object> SearchVerbChanged;

        event EventHandler ValueChanged;
    }
}
