using System.Collections.Generic;
using System.Runtime.Serialization;

namespace weldaVo.Work.RestServices.WRestResponseContracts
{
    /// <summary>
    /// A link posted as JSON by a web page or integration (POST /iwl): the server, the user,
    /// the documents or file paths it targets, the command verb and its custom properties.
    /// </summary>
    [DataContract]
    public class Iwl
    {
        [DataMember(Name = "server")]
        public string Server { get; set; }

        [DataMember(Name = "user_id")]
        public string UserId { get; set; }

        [DataMember(Name = "file_paths")]
        public FilePathDetails[] FilePaths { get; set; }

        [DataMember(Name = "selected")]
        public DocProfile[] Selected { get; set; }

        /// <summary>1: always the latest version, 0: the version named; missing: ask.</summary>
        [DataMember(Name = "latest")]
        public int? Latest { get; set; }

        [DataMember(Name = "verb")]
        public string Verb { get; set; }

        [DataMember(Name = "custom_properties")]
        public Dictionary<string, string> CustomProperties { get; set; } = new Dictionary<string, string>();
    }
}
