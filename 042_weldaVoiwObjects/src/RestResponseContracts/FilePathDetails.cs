using System.Runtime.Serialization;

namespace weldaVo.Work.RestServices.WRestResponseContracts
{
    /// <summary>A file of the local file system a posted link targets.</summary>
    [DataContract]
    public class FilePathDetails
    {
        [DataMember(Name = "path")]
        public string Path { get; set; }
    }
}
