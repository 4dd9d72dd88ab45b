using System;

using weldaVo.iwObjects;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// event args for changed displayed option
    /// </summary>
    public class DisplayedOptionChangedEventArgs : EventArgs
    {
        public EDisplayedOption OptionType { get; set; }
        /// <summary>
        /// This is a bool for AutoDownloadUpdate and a string for SelectedUpdateChannel. Other
        /// option types ignore it.
        /// </summary>
        public object OptionValue { get; set; }
    }
}
