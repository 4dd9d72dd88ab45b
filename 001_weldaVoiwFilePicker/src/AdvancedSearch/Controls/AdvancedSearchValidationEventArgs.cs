/*
 * Carries a proposed value and key to a validation handler, which sets Valid.
 */
using System;

namespace weldaVo.iwFilePicker.AdvancedSearch.Controls
{
    public class AdvancedSearchValidationEventArgs : EventArgs
    {
        public object Value { get; set; }

        public System.Windows.Input.Key PreviewKey { get; set; }

        public bool Valid { get; set; }
    }
}
