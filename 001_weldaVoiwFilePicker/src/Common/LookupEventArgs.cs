using System;
using System.Threading.Tasks;

namespace weldaVo.iwFilePicker.Common
{
    /// <summary>
    /// A look-up asked for by a profile or security combo box: the text typed so far. The handler
    /// fills the box and then completes <see cref="CompletionSource"/>, which the box awaits.
    /// </summary>
    public class LookupEventArgs : EventArgs
    {
        public LookupEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }

        /// <summary>True when the box got focus, false when the user typed.</summary>
        public bool IsGotFocus { get; set; }

        public object SelectedItem { get; set; }

        public TaskCompletionSource<bool> CompletionSource { get; } = new TaskCompletionSource<bool>();
    }
}
