/*
 * Each public method names one form type and asks the library which attribute fields that form
 * shows.
 */
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>The fields the library's profile forms show: edit document, edit workspace and new document.</summary>
    public class WRestFormAgent : WRestAgent, IWRestFormAgent
    {
        public WRestFormAgent(IWWeldaVoServer server)
            : base(server)
        {
        }

        public WSProfileAttributeID[] GetDocumentVisibleFields(string database) => VisibleFields(database, "edit_document");

        public WSProfileAttributeID[] GetWorkspaceVisibleFields(string database) => VisibleFields(database, "edit_workspace");

        public WSProfileAttributeID[] GetNewDocumentFields(string database) => VisibleFields(database, "new_document");

        /// <summary>
        /// A null answer from Get passes null on to Attributes through the null-conditional index,
        /// and the "data" part of an answer is converted there.
        /// </summary>
        private WSProfileAttributeID[] VisibleFields(string database, string formType) =>
            Attributes(Get(LibraryUrl(database) + "forms/visible-fields", new WRestQuery().Add("form_type", formType))?["data"]);
    }
}
