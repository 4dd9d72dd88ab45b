using System;
using System.Runtime.Serialization;

namespace weldaVo.Work.RestServices.WRestResponseContracts
{
    /// <summary>
    /// A document profile as the web client sends it in a posted link; the names are those of
    /// the server's document JSON.
    /// </summary>
    [DataContract]
    public class DocProfile
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "database")]
        public string Database { get; set; }

        [DataMember(Name = "author")]
        public string Author { get; set; }

        [DataMember(Name = "operator")]
        public string Operator { get; set; }

        [DataMember(Name = "class")]
        public string Class { get; set; }

        [DataMember(Name = "create_date")]
        public DateTime CreateDate { get; set; }

        [DataMember(Name = "edit_date")]
        public DateTime EditDate { get; set; }

        [DataMember(Name = "file_create_date")]
        public DateTime FileCreateDate { get; set; }

        [DataMember(Name = "file_edit_date")]
        public DateTime FileEditDate { get; set; }

        [DataMember(Name = "is_checked_out")]
        public bool IsCheckedOut { get; set; }

        [DataMember(Name = "in_use_by")]
        public string InUseBy { get; set; }
    }
}
