/*
 * A TextBox whose template shows a placeholder TextBlock while the inner text box is empty. After
 * the template is applied, it looks up PART_TextBox and PART_Watermark. Text changes toggle the
 * placeholder, and clicking the placeholder moves focus to the inner box.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace weldaVo.iwFilePicker.SelectUsers
{
    [ExcludeFromCodeCoverage]
    public class WatermarkTextBox : TextBox
    {
        public WatermarkTextBox()
        {
        }

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register(
                "Watermark", typeof(string), typeof(WatermarkTextBox), new PropertyMetadata(string.Empty));

        private TextBox _textBox;
        private TextBlock _watermark;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Either template part may be missing; a missing part stays null and its handler is
            // not attached.
            _textBox = GetTemplateChild("PART_TextBox") as TextBox;
            _watermark = GetTemplateChild("PART_Watermark") as TextBlock;

            if (_textBox != null)
            {
                _textBox.TextChanged += TextBox_TextChanged;
            }

            if (_watermark != null)
            {
                _watermark.PreviewMouseDown += Watermark_PreviewMouseDown;
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs only after the text changes, so the initial visibility comes from the template;
            // for example, "" shows the watermark and "a" collapses it.
            _watermark.Visibility = string.IsNullOrEmpty(_textBox?.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Watermark_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _textBox.Focus();
            // Marked handled so the mouse-down does not route further once focus has moved to the
            // inner text box.
            e.Handled = true;
        }
    }
}
