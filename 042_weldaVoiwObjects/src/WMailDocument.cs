namespace weldaVo.iwObjects
{
    /// <summary>A document that is a mail message kept in a local mail file.</summary>
    public class WMailDocument : WDocument
    {
        /// <summary>The local mail file; a download of the document always goes there.</summary>
        public string MailFilePath { get; set; }
    }
}
