/*
 * Holds the state behind one bottom-bar property control: the attribute it edits, the WPF control,
 * the bound text, selection, check and date values, and its label. Setting the text, selected
 * value, checked state or selected date stores the value through SetField and then recomputes
 * whether the label model shows a required asterisk. An error message is also copied onto the
 * control when that control is a weldaVoTextBox. When the selected value is not bound, it is read
 * back from the combo box itself.
 */
using weldaVo.iwFilePicker.Common;
using weldaVo.IWInterfaces;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using iwmWPFControlsTextBox = lordeTo.TextBox;
using iwmWPFControlsComboBox = lordeTo.ComboBox;

namespace weldaVo.iwFilePicker.BottomBar.Models
{
    public class BottomBarPropertyModel : BindableSource, IFilePickerBottomBarPropertyModel
    {
        #region Private Memebers
        private string _controlText = null;
        private string _errorMessage = null;
        private object _controlSelectedValue = null;
        private bool _controlIsChecked = false;
        private object _controlSelectedDate = null;
        private IEnumerable _controlItemsSource = null;
        private string _labelText = null;
        #endregion

        #region Public Properties
        //Profile Attribute Reference
        public WSProfileAttributeID ProfileAttributeId { get; set; }
        
        //Object reference, used when saving files with attribute
        public IWObject WObject { get; set; } = null;

        //Control Properties
        public Control PropertyControl { get; set; } = null;
        /// <summary>
        /// ControlType is matched as an exact, case-sensitive string against "weldaVoComboBox",
        /// "weldaVoTextBox" and "TextBox" when deciding the asterisk.
        /// </summary>
        public string ControlName { get; set; } = null;
        public string ControlType { get; set; } = null;
        public string ControlStyleKey { get; set; } = null;

        //Text Related
        public bool BindControlText { get; set; } = false;
        public string ControlText
        {
            get { return _controlText; }
            set
            {
                SetField(ref _controlText, value);
                DipslayLabelTextAsterisk();
            }
        }
        /// <summary>
        /// A message that is only whitespace counts as no error.
        /// </summary>
        public bool HasError { get { return _errorMessage != null && _errorMessage.Trim() != string.Empty; } }
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;

                // The match uses GetType(), so only the exact weldaVoTextBox type is updated, not
                // subclasses. A null or blank message changes only the stored field and leaves the
                // control's error text and flag as they were.
                if (value != null && value.Trim() != string.Empty && PropertyControl != null && PropertyControl.GetType() == typeof(iwmWPFControlsTextBox.weldaVoTextBox))
                {
                    ((iwmWPFControlsTextBox.weldaVoTextBox)PropertyControl).weldaVoTextBoxErrorText = _errorMessage;
                    ((iwmWPFControlsTextBox.weldaVoTextBox)PropertyControl).weldaVoTextBoxHasError = true;
                }
            }
        }

        //ComboBox Value Related
        public bool BindControlSelectedValue { get; set; } = false;
        public object ControlSelectedValue
        {
            get
            {
                // With no binding and nothing stored, the control supplies the value: a
                // weldaVoComboBox gives its SelectedItem, and if that is still null, a plain
                // ComboBox gives its SelectedValue.
                if (!BindControlSelectedValue)
                {
                    if (_controlSelectedValue == null)
                    {
                        if (PropertyControl as iwmWPFControlsComboBox.weldaVoComboBox is iwmWPFControlsComboBox.weldaVoComboBox iwmComboBox)
                        {
                            return iwmComboBox.SelectedItem;
                        }
                    }
                    if (_controlSelectedValue == null)
                    {
                        if (PropertyControl as ComboBox is ComboBox comboBox)
                        {
                            return comboBox.SelectedValue;
                        }
                    }
                }

                return _controlSelectedValue;
            }
            set
            {
                // The field is stored before the asterisk is recomputed, so the recomputation
                // reads the new value through this getter.
                SetField(ref _controlSelectedValue, value);
                DipslayLabelTextAsterisk();
            }
        }
        public bool BindControlItemsSource { get; set; } = false;
        public IEnumerable ControlItemsSource { get { return _controlItemsSource; } set { SetField(ref _controlItemsSource, value); } }
        public string ControlDisplayMemberPath { get; set; } = null;

        //CheckBox Is Checked Related
        public bool BindControlIsChecked { get; set; } = false;
        /// <summary>
        /// Checkbox and date changes also recompute the asterisk, but only combo and text control
        /// types can make it visible, so other types end as Collapsed.
        /// </summary>
        public bool ControlIsChecked { get { return _controlIsChecked; } set { SetField(ref _controlIsChecked, value); DipslayLabelTextAsterisk(); } }
        public ObservableCollection<WSProfileAttributeID> ControlRequiredProperties { get; set; } = null;

        //DatePicker Selected Date
        public bool BindControlSelectedDate { get; set; } = false;
        public object ControlSelectedDate { get { return _controlSelectedDate; } set { SetField(ref _controlSelectedDate, value); DipslayLabelTextAsterisk(); } }

        //Label Related
        //Add Asterisk if the attribute is required
        public string LabelText { get { return _labelText;  } set { _labelText = value; LabelTextModel.LabelText = _labelText; } }
        public IFilePickerBottomBarPropertyLabelModel LabelTextModel { get; set; } = new BottomBarPropertyLabelModel();
        public string LabelStyleKey { get; set; } = null;
        #endregion

        /// <summary>
        /// The asterisk shows for a weldaVoComboBox with no selected value, or for a TextBox or
        /// weldaVoTextBox whose text is null or whitespace; every other case collapses it. For
        /// example, type "TextBox" with text "  " is Visible, and with "abc" it is Collapsed.
        /// IsRequired and ControlRequiredProperties are not consulted here.
        /// </summary>
        private void DipslayLabelTextAsterisk()
        {
            if (ControlType == "weldaVoComboBox" && ControlSelectedValue == null)
            {
                LabelTextModel.DisplayLabelTextAsterisk = Visibility.Visible;
                return;
            }
            else if (ControlType == "weldaVoTextBox" || ControlType == "TextBox")
            {
                if (string.IsNullOrEmpty(ControlText?.Trim()))
                {
                    LabelTextModel.DisplayLabelTextAsterisk = Visibility.Visible;
                    return;
                }
            }

            LabelTextModel.DisplayLabelTextAsterisk = Visibility.Collapsed;
        }

        //Checking previous values to match current values before sending it to select doc to image dialog and to restore selection to previous values
        public bool IsControlGotOnFocusSetUp { get; set; } = false;
        public object TempControlSelectedValue { get; set; } = null;

    }
}
