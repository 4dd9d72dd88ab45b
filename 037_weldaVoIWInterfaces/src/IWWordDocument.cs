/*
 * Extends the Office document contract for Word with path, save format and a protection check. It
 * also writes profile values from an IWDocument into custom document properties and footer fields.
 */
namespace weldaVo.IWInterfaces
{
    /// <summary>A Word document.</summary>
    public interface IWWordDocument : IWOfficeDocument
    {
        string Path { get; }
        int SaveFormat { get; }
        IWCustomDocumentProperty InsertCustomDocumentPropertyInFooter(WSProfileAttributeID wAttrID, IWDocument wDoc);
        bool IsProtected();
        bool UpdateCustomDocumentProperties(IWDocument wDoc);
        void UpdateweldaVoFooterFields(string sFooterValue);
    }
}
