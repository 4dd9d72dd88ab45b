using System;
using weldaVo.IWInterfaces;

namespace weldaVo.Work.Tools
{
    /// <summary>The id and library of a document, as plug-ins are told about it.</summary>
    public class WDocumentProfile : IWDocumentProfile
    {
        /// <summary>Reads the id and library of a document; settable so a host can read more.</summary>
        public static Func<IWDocument, WDocumentProfile> Parse = doc => doc == null ? null : new WDocumentProfile
        {
            DocumentID = doc.ID,
            DocumentLibrary = doc.Database
        };

        public string DocumentID { get; set; }

        public string DocumentLibrary { get; set; }
    }
}
