namespace weldaVo.iwObjects
{
    /// <summary>
    /// Asks the agent to show a question in its panel; when the user answers OK, the agent opens
    /// the iwl link given (e.g. a command that re-enables an add-in).
    /// </summary>
    public class WIPCPromptRequest : WIPCMessageBase
    {
        /// <summary>The buttons the question offers.</summary>
        public enum EResponse
        {
            Ok,
            Ok_Cancel
        }

        public string MessageText { get; set; }

        public EResponse Buttons { get; set; }

        /// <summary>The link opened when the user answers OK; none when null.</summary>
        public string IWLOnOK { get; set; }
    }
}
