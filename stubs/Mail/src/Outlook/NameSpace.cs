// Stand-in for the mail client's NameSpace object type.
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>The "MAPI" namespace the Application hands out.</summary>
    public interface NameSpace : _NameSpace
    {
    }
}
