namespace weldaVo.iwObjects
{
    /// <summary>One result detail of a reported activity.</summary>
    public class WIPCActivityResultDetail
    {
        /// <summary>What the detail links to (a document's iwl link, a file), opened when clicked.</summary>
        public string Url { get; set; }

        public string Description { get; set; }
    }
}
