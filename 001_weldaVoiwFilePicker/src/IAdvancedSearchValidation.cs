/*
 * Lets a control publish validation through an event carrying AdvancedSearchValidationEventArgs
 * from the AdvancedSearch.Controls namespace.
 */
namespace weldaVo.iwFilePicker
{
    using System;
    using weldaVo.iwFilePicker.AdvancedSearch.Controls;

    public interface IAdvancedSearchValidation
    {
        event EventHandler<AdvancedSearchValidationEventArgs> Validation;
    }
}
