using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace weldaVo.Share.Rest
{
    /// <summary>
    /// Document class.
    /// </summary>
    [DataContract, ExcludeFromCodeCoverage]
    public class Document
    {
        /// <summary>
        /// With EmitDefaultValue off, null strings are left out of the serialized document rather
        /// than sent as nulls.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string documentId;

        [DataMember(EmitDefaultValue = false)]
        public string folderId;

        [DataMember(EmitDefaultValue = false)]
        public string name;

        [DataMember(EmitDefaultValue = false)]
        public string library;

        /// <summary>
        /// A size of zero is the default for long, so an empty file is sent with no size member at
        /// all.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public long size;

        [DataMember(EmitDefaultValue = false)]
        public string extension;

        /// <summary>
        /// Encoded protected document sharing link.
        /// The field will be empty if the document is not protected.
        /// </summary>
        public string Link { get; set; }

        /// <summary>
        /// Attachment overrides this to return its email identifier, so callers must not assume the
        /// parent is a folder.
        /// </summary>
        public virtual string ParentID
        {
            get { return folderId; }
        }

        public virtual string ID
        {
            get { return documentId; }
        }
    }
}
