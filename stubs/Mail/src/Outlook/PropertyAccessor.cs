// Stand-in for the mail client's property accessor interface.
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>Reads a MAPI property by its schema name.</summary>
    public interface PropertyAccessor
    {
        object GetProperty(string SchemaName);
    }
}
