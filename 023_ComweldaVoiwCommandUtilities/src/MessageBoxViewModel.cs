namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>What a message box shows: the message, its details and advice, and its buttons.</summary>
    public class MessageBoxViewModel
    {
        public string Message { get; set; }

        public string Details { get; set; }

        public string AdditionalInformation { get; set; }

        public bool ShowOkButton { get; set; } = true;

        public string CancelButtonText { get; set; }
    }
}
