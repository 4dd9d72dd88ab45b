/*
 * Bindable label model for a bottom-bar property: the asterisk visibility raises change
 * notification through SetField, and the label text is cleaned of colons when read.
 */
using weldaVo.iwFilePicker.Common;
using System.Windows;

namespace weldaVo.iwFilePicker.BottomBar.Models
{
    internal class BottomBarPropertyLabelModel : BindableSource, IFilePickerBottomBarPropertyLabelModel
    {
        #region Private Members
        private string _labelText = null;
        private Visibility _displayLabelTextAsterisk;
        #endregion

        #region Public Properties
        public Visibility DisplayLabelTextAsterisk { get { return _displayLabelTextAsterisk; } set { SetField(ref _displayLabelTextAsterisk, value); } }
        public string LabelText
        {
            // Null or empty gives "", and every colon is removed while surrounding whitespace is
            // kept, so "Name: " reads as "Name ".
            get
            {
                if (string.IsNullOrEmpty(_labelText))
                {
                    return "";
                }

                if (_labelText.Trim().Contains(":"))
                {
                    return _labelText.Replace(":", "");
                }

                return _labelText;
            }
            set { _labelText = value; }
        }
        #endregion
    }
}
