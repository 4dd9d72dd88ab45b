/*
 * A document shortcut is both a full IWDocument and an IWObjectShortcut. On top of those it adds
 * the target's document type, name, number and type.
 */
namespace weldaVo.IWInterfaces
{
    /// <summary>A shortcut to a document.</summary>
    public interface IWDocumentShortcut : IWDocument, IWObjectShortcut
    {
        string TargetDoc_Type { get; set; }
        string TargetName { get; set; }
        long TargetDocument_Number { get; set; }
        string TargetType { get; set; }
    }
}
