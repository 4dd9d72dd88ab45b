/*
 * Models an email attachment as a Document whose identity comes from its own fields: ID returns id
 * and ParentID returns emailId, so code using the base properties gets attachment values.
 */
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace weldaVo.Share.Rest
{
    /// <summary>
    /// Email attachment class.
    /// </summary>
    [DataContract, ExcludeFromCodeCoverage]
    public class Attachment : Document
    {
        [DataMember(EmitDefaultValue = false)]
        public string id;

        [DataMember(EmitDefaultValue = false)]
        public string emailId;

        [DataMember(EmitDefaultValue = false)]
        public override string ParentID
        {
            get { return emailId; }
        }

        public override string ID
        {
            get { return id; }
        }
    }
}
