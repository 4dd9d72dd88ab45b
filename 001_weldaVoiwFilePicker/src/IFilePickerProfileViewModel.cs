/*
 * Describes one profile field for display and editing. It has an id, caption, value, alias,
 * description, tooltip and watermark, plus flags for enabled, required, errors and valid integer
 * input.
 */
namespace weldaVo.iwFilePicker
{
    using System.Collections.ObjectModel;
    using weldaVo.IWInterfaces;

    public interface IFilePickerProfileViewModel
    {
        object Id
        {
            get; set;
        }

        string Caption
        {
            get; set;
        }

        bool Enabled
        {
            get; set;
        }

        bool Required
        {
            get; set;
        }

        /// <summary>
        /// Id, Value and Alias are typed object, so callers must know the concrete type before
        /// using them.
        /// </summary>
        object Value
        {
            get; set;
        }

        object Alias
        {
            get; set;
        }

        string Description
        {
            get; set;
        }

        string ToolTips
        {
            get; set;
        }

        bool HasErrors
        {
            get; set;
        }

        string WaterMark
        {
            get; set;
        }

        /// <summary>
        /// RequiredFields is an observable collection of attribute IDs that can be replaced as a
        /// whole.
        /// </summary>
        ObservableCollection<WSProfileAttributeID> RequiredFields { get; set; }

        bool ValidIntegerInput { get;  set;  }
    }
}
