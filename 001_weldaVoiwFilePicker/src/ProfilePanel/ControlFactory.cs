/*
 * Builds the controls shown in the profile panel, and every one of them implements
 * IFilePickerCtrl. CreateControl maps a ProfileControlType to that control's static CreateInstance
 * delegate. The two settable delegates below build text-only heading and warning rows from private
 * TextBlock subclasses. Every creation path goes through a settable static Func, so callers can
 * swap in other factories.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using weldaVo.Common.Properties;
using weldaVo.iwFilePicker.Properties;

namespace weldaVo.iwFilePicker.ProfilePanel
{
    /// <summary>
    /// Provide class to create different kind of control.
    /// </summary>
    public static class ControlFactory
    {
        /// <summary>
        /// Each listed enum value calls that type's settable CreateInstance delegate, so replacing
        /// a delegate changes what is built here. Values outside the switch reach the null return,
        /// so callers must handle null.
        /// </summary>
        public static IFilePickerCtrl CreateControl(ProfileControlType type)
        {
            switch (type)
            {
                case ProfileControlType.Static:
                    return FilePickerStaticTextCtrl.CreateInstance();
                case ProfileControlType.Boolean:
                    return FilePickerBooleanCtrl.CreateInstance();
                case ProfileControlType.BooleanEx:
                    return FilePickerBooleanCtrlEx.CreateInstance();
                case ProfileControlType.Security:
                    return FilePickerSecurityCtrl.CreateInstance();
                case ProfileControlType.EditableSecurity:
                    return FilePickerProfileEditableSecurityCtrl.CreateInstance();
                case ProfileControlType.Location:
                    return FilePickerLocationCtrl.CreateInstance();
                case ProfileControlType.ComBox:
                    return FilePickerComboBox.CreateInstance();
                case ProfileControlType.Text:
                    return FilePickerTextCtrl.CreateInstance();
                case ProfileControlType.DateTime:
                    return FilePickerDateCtrl.CreateInstance();
                case ProfileControlType.ExtendedTextBox:
                    return FilePickerMultiLineTextBoxCtrl.CreateInstance();
            }

            return null;
        }

        /// <summary>
        /// Defaults to HeaderControl's own settable delegate, so replacing either one changes how
        /// headings are built.
        /// </summary>
        public static Func<string, IFilePickerCtrl> CreateTitleControl { get; set; } = title => HeaderControl.CreateInstance(title);

        public static Func<string, IFilePickerCtrl> CreateBrokenWaringControl { get; set; } = warning => BrokenWarningControl.CreateInstance(warning);

        
        /// <summary>
        /// Bold heading text; its automation strings are only stored in these properties and not
        /// copied to AutomationProperties.
        /// </summary>
        sealed private class HeaderControl : TextBlock, IFilePickerCtrl
        {
            private HeaderControl(string header)
            {
                FontWeight = FontWeights.Bold;
                Text = header;
                // Thickness takes left, top, right and bottom, so the heading has 16 units above
                // it, 8 to the right, 8 below and no left indent.
                Margin =  new Thickness(0, 16, 8, 8);
            }
            public string AutomationId { get; set; } = "";

            public string AutomationHelpText { get; set; } = "";

            public static Func<string,IFilePickerCtrl> CreateInstance { get; set; } = header => new HeaderControl(header);

            /// <summary>
            /// Explicit interface member that forwards to the element's own DataContext, so the
            /// interface and the element share one value.
            /// </summary>
            object IFilePickerCtrl.DataContext
            {
                get => DataContext;
                set => DataContext = value;
            }
        }
        /// <summary>
        /// Warning text centred and wrapped at 70% opacity on a light yellow background.
        /// </summary>
        sealed private class BrokenWarningControl : TextBlock, IFilePickerCtrl
        {
            private BrokenWarningControl(string warning)
            {
                Text = warning;
                HorizontalAlignment = HorizontalAlignment.Center;
                TextWrapping = TextWrapping.Wrap;
                Opacity = 0.7;
                Background = Brushes.LightYellow;
            }
            public string AutomationId { get; set; } = "";

            public string AutomationHelpText { get; set; } = "";

            public static Func<string, IFilePickerCtrl> CreateInstance { get; set; } = warning => new BrokenWarningControl(warning);

            object IFilePickerCtrl.DataContext
            {
                get => DataContext;
                set => DataContext = value;
            }
        }
    }
}
