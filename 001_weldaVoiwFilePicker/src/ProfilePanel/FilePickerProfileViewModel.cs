/*
 * Backs one profile field in the file picker panel and holds its caption, value and display hints.
 * It reports a single on/off error through GetErrors, HasErrors and ErrorsChanged. Assigning
 * Value, or SelectedValue in the derived list model, clears that error. Setting HasErrors raises
 * ErrorsChanged for both names, and GetErrors then returns ToolTips as the only message.
 */
using System.ComponentModel;
using System.Collections;
using System.Collections.ObjectModel;
using weldaVo.iwFilePicker.Common;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.ProfilePanel
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class FilePickerProfileViewModel : BindableSource, IFilePickerProfileViewModel
    {
        public object Id { get; set; }

        public string Caption { get; set; }

        public bool Enabled { get; set; } = true;

        bool _required;
        public bool Required
        {
            get => _required;
            set => SetField(ref _required, value);
        }

        object _value;
        public object Value
        {
            get => _value;
            set
            {
                SetField(ref _value, value);
                // Any assignment clears the error, even one with the same value, and the HasErrors
                // setter raises ErrorsChanged each time.
                HasErrors = false;
            }
        }

        /// <summary>Alias Field, needed to remap id's if needed.</summary>
        public object Alias { get; set; }

        public string Description { get; set; }

        public string ToolTips { get; set; }

        public string WaterMark { get; set; }

        public ObservableCollection<WSProfileAttributeID> RequiredFields { get; set; }

        public bool ValidIntegerInput { get; set; } = true;

        /// <summary>
        /// Returns the tooltip text as the one error only while the flag is set and only for Value
        /// or SelectedValue; any other name, or no error, gives an empty array.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (_hasErrors)
            {
                if ((propertyName == "Value")
                    || (propertyName == "SelectedValue"))
                {
                    return new string[] { ToolTips };
                }
            }
            return System.Array.Empty<string>();
        }

        private bool _hasErrors = false;

        public bool HasErrors
        {
            get => _hasErrors;
            set
            {
                _hasErrors = value;
                // Both names are raised on every set, changed or not, so controls bound to either
                // Value or SelectedValue query GetErrors again.
                this.ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs("Value"));
                this.ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs("SelectedValue"));
            }
        }

        public event System.EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
    }
}
