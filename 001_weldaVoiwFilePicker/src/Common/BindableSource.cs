using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace weldaVo.iwFilePicker.Common
{
    /// <summary>
    /// Base of the picker's view models and models: raises PropertyChanged when a property's
    /// value changes.
    /// </summary>
    public class BindableSource : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Sets the field and raises PropertyChanged; returns false when the value was already there.</summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
