// Stand-in for the mail client's recipient collection interface.
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>The recipients of a mail item, indexed from 1.</summary>
    public interface Recipients
    {
        int Count { get; }

        Recipient this[object Index] { get; }
    }
}
