/*
 * Relates an exported fixed-format document to its source document on the server, and logs a
 * warning with the server's reply when that fails. ExecuteCommand does nothing and returns 0.
 */
using Com.weldaVo.IWAddinInterfaces;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>A PDF/XPS saved from a document is related to it on the server ("FixedFormatRelate").</summary>
    public class WAddinRelateDocuments : WAddinCommand, IWAddinRelateDocuments
    {
        public void RelateFixedFormatDocument(IWDocument sourceDocument, IWDocument fixedFormatDocument)
        {
            IWWeldaVoServer server = ServerOf(sourceDocument);
            // With no export or no connection, the method returns silently and raises no error.
            if (fixedFormatDocument == null || !Connect(server))
            {
                return;
            }
            string json = null;
            // Any nonzero result counts as failure; json is passed by ref and is read only for the
            // warning.
            if (Client(server).RelateFixedFormatDocument(sourceDocument, fixedFormatDocument, ref json) != 0)
            {
                Log.Warn($"relating {fixedFormatDocument.ID} to {sourceDocument.ID} failed: {json}");
            }
        }

        protected override int ExecuteCommand() => 0;
    }
}
