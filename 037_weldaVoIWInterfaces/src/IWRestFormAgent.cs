/*
 * Each call takes a database name and returns the profile attribute ids of one form: visible
 * document fields, new-document fields or visible workspace fields.
 */
namespace weldaVo.IWInterfaces
{
    /// <summary>REST calls on the profile forms.</summary>
    public interface IWRestFormAgent
    {
        WSProfileAttributeID[] GetDocumentVisibleFields(string database);
        WSProfileAttributeID[] GetNewDocumentFields(string database);
        WSProfileAttributeID[] GetWorkspaceVisibleFields(string database);
    }
}
