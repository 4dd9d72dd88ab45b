// Stand-in data: one attachment of a message in the file-backed mailbox.
namespace Interop.MIVONOR
{
    /// <summary>An attachment: file name, content type, whether it is shown inline, and its bytes (Base64 in JSON).</summary>
    internal class AttachmentRecord
    {
        public string FileName;
        public string ContentType;
        public bool Inline;
        public byte[] Data;
    }
}
