/*
 * Sends a job to the tracker as a new task and keeps the HTTP status of that call in a field which
 * GetLastErrorCode reads back. The code is only meaningful after CreateTask has run, and each call
 * replaces it. The job's fields and the user id become one JSON object, which is written to the
 * request body as UTF-8.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using iManEMMCommonObjects;
using Newtonsoft.Json.Linq;

namespace iManTracker
{
    /// <summary>
    /// The tracker API over HTTP: a task is POST {api}/tasks with the job as JSON and the
    /// token in the X-Auth-Token header; 200 or 201 is success.
    /// </summary>
    public class TrackerService : ITrackerService
    {
        private readonly string m_sApiUrl;
        private int m_nLastErrorCode;

        public TrackerService(string sApiUrl, string sToken)
        {
            m_sApiUrl = (sApiUrl ?? string.Empty).TrimEnd('/');
            AuthToken = sToken;
        }

        public string AuthToken { get; set; }

        public bool CreateTask(ITrackerJob job, string sUserId)
        {
            // The job's values are put in as they are under the tracker's snake_case keys; only
            // "user_id" comes from the caller rather than from the job.
            var body = new JObject
            {
                ["tracker_id"] = job.TrackerId,
                ["document_id"] = job.DocumentId,
                ["umid"] = job.Umid,
                ["customer_id"] = job.CustomerId,
                ["library_id"] = job.LibraryId,
                ["matter_work_id"] = job.MatterWorkId,
                ["context_type"] = job.ContextType,
                ["parent_type"] = job.ParentType,
                ["previous_task_id"] = job.PreviousTaskId,
                ["next_task_id"] = job.NextTaskId,
                ["parent_task_id"] = job.ParentTaskId,
                ["create_at"] = job.CreateAt,
                ["level"] = job.Level,
                ["options"] = job.Options,
                ["user_id"] = sUserId
            };
            // Reset before the request so that a call which fails without an answer never reports
            // the status of the previous call.
            m_nLastErrorCode = 0;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(m_sApiUrl + "/tasks");
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Headers["X-Auth-Token"] = AuthToken;
                byte[] data = Encoding.UTF8.GetBytes(body.ToString());
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    m_nLastErrorCode = (int)response.StatusCode;
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                // An error status such as 404 or 500 arrives as a WebException carrying the
                // response. Its code is kept so a refusal can be told from no answer, and the
                // response is disposed here because no using block owns it.
                m_nLastErrorCode = (int)response.StatusCode;
                response.Dispose();
            }
            catch (Exception ex) when (ex is WebException || ex is UriFormatException || ex is NotSupportedException)
            {
                // No HTTP answer at all (unreachable host, timeout, malformed or unsupported URL):
                // 0 means nothing was reached.
                m_nLastErrorCode = 0;
            }
            // Only 200 and 201 count as success; any other kept code, e.g. 202 or 204, still
            // returns false.
            return m_nLastErrorCode == 200 || m_nLastErrorCode == 201;
        }

        public int GetLastErrorCode()
        {
            return m_nLastErrorCode;
        }
    }
}
