using System.Runtime.Serialization;

namespace weldaVo.Work.iwRestCloudEM
{
    /// <summary>
    /// Why a job failed (job_error of a job's status).
    /// </summary>
    [DataContract]
    public class JobError
    {
        [DataMember(Name = "code")]
        public string Code { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }
    }
}
