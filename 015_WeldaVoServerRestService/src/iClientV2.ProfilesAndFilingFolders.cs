/*
 * Sends document and filing-folder changes to a REST server and turns the JSON replies into
 * objects. The profile update sends a JSON PUT. The two upload methods build a multipart body in
 * memory, holding the profile JSON and then the file bytes. They send it with 90 s waits and turn
 * the reply's data node into a document. Then they raise FileUploadBegin/FileUploadEnd host
 * notifications and call NotifyClient with document references. All methods share the last-error
 * fields _lastE, m_lastError and m_iLastHttpReturnCode, which callers can read after a -1 return.
 * The filing-folder methods try the "filing-folders" endpoint while m_bNewAPISupported is set.
 * When that yields nothing they fall back to "filing-folder", and a non-null fallback reply clears
 * the flag, so later calls skip the first endpoint.
 */
using weldaVo.Work.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace WeldaVo.Server.Rest.Service
{
    public partial class iClientV2 : IiClientV2
    {
        // Return:
        //      0       succ
        //      -1      failed
        //
        public int UpdateDocumentProfile(IWDocument docprofile, ref string strjson)
        {
            // Sends the profile as JSON in a PUT to REST_DOCUMENT_OP for docprofile.ID. Returns 0
            // only when no exception is thrown and m_iLastHttpReturnCode equals 200. This method
            // does not assign that field on the success path, so the value tested is whatever
            // ExecuteHttpPutRequest left there. strjson is neither read nor written.
            Log.TraceEnter();
            // Start time for the elapsed milliseconds written in the exit and warning logs.
            DateTime now = System.DateTime.Now;

            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason : no connection");
                return -1;
            }

            if (docprofile == null)
            {
                Log.TraceExit("return : -1, reason : no docprofile");
                return -1;
            }

            // An empty URL returns -1 without a TraceExit entry or any last-error update.
            string strURL = GetV2URL(docprofile);

            if (string.IsNullOrEmpty(strURL))
            {
                return -1;
            }

            // The profile is serialized as a check-in with the file unlocked and an empty audit
            // comment.
            string json = CreateJsonFromDocObject(docprofile, IWEnumSaveDisposition.iwSaveAsCheckin, IWEnumFileLockOption.iwFileUnlock, true, string.Empty);

            HttpWebRequest hwRequest = createHttpWebRequest(strURL + string.Format(REST_DOCUMENT_OP, docprofile.ID));
            hwRequest.Method = "PUT";
            try
            {
                ExecuteHttpPutRequest(hwRequest, json, true);
                // Raised only after the PUT returned without throwing. When no plug-in host
                // exists, ?. skips the notification.
                WPlugInHost.ThisHost?.OnNotify(WPlugInHost.SupportedNotifications.DocumentProfileChanged, new WNotificationArgs() { DocumentProfile = WDocumentProfile.Parse(docprofile), ServerName = docprofile.Server?.Display_name });

            }
            catch (Exception e)
            {
                // The raw exception is kept here; unlike the upload methods, an AggregateException
                // is not unwrapped.
                _lastE = e;

                Log.PublishException(ExceptionType.Error, e, string.Format("update document {0}'s profile", docprofile.ID));
                Log.Warn($"requestUrl : {strURL + string.Format(REST_DOCUMENT_OP, docprofile.ID)}, profileJson : {json}, time : {(DateTime.Now - now).TotalMilliseconds} ms, op-id : {this.m_strOpId}.");
                LogResponseErrorMsg(e as WebException);
                m_lastError = e.Message;
                // The status is taken from the innermost WebException's HTTP response, for example
                // 404. It becomes 0 when there is no such response, as with a failed connection.
                WebException we = e.GetBaseException() as WebException;
                m_iLastHttpReturnCode = (we?.Response is HttpWebResponse) ? (int)(we?.Response as HttpWebResponse).StatusCode : 0;
                return -1;
            }
            Log.TraceExit($"requestUrl : {strURL + string.Format(REST_DOCUMENT_OP, docprofile.ID)}, docProfile : {json}, time : {(System.DateTime.Now - now).TotalMilliseconds} ms, op-id : {this.m_strOpId}.");
            // Any status other than 200 counts as failure, so 201 or 204 also returns -1.
            if (m_iLastHttpReturnCode != (int)HttpStatusCode.OK)
            {
                return -1;
            }
            return 0;
        }


        // Return:
        //      0       succ
        //      -1      failed
        //
        public int UpdateDocumentWithProfile(IWDocument docprofile, string uploadFilePath, string updateIdealFilePath,
            IWEnumFileLockOption lockOption, out IWDocument updatedDoc, ref string strjson)
        {
            // Replaces the file content of docprofile.ID with a multipart PUT to
            // REST_DOCUMENT_FILE. docprofile must be non-null, because it is dereferenced before
            // any check. Returns 0 only when the reply's data node produces updatedDoc. strjson
            // receives the raw reply text once a response body has been read.
            Log.TraceEnter();
            updatedDoc = null;
            DateTime now = System.DateTime.Now;
            // Resets the last-error fields so that values read after a -1 belong to this call.
            ClearErrorInfo();
            if (string.IsNullOrEmpty(uploadFilePath))
            {
                // With no explicit upload path, the profile's own file is sent.
                uploadFilePath = docprofile.FilePath;
            }
            string strURL = GetV2URL(docprofile);
            if (string.IsNullOrEmpty(strURL))
            {
                return -1;
            }
            // Example: uploadFilePath "C:\tmp\x1.tmp" with updateIdealFilePath
            // "D:\docs\Report.docx" sends the filename "Report.docx". Without an ideal path it
            // would send "x1.tmp".
            string filename = string.IsNullOrEmpty(updateIdealFilePath) ? Path.GetFileName(uploadFilePath) : Path.GetFileName(updateIdealFilePath);
            // Begin is raised before the request is built. If a later step fails, no FileUploadEnd
            // follows.
            WPlugInHost.ThisHost?.OnNotify(WPlugInHost.SupportedNotifications.FileUploadBegin, new WFileTransferNotificationArgs() { DocumentProfile = WDocumentProfile.Parse(docprofile), FilePath = uploadFilePath, ServerName = docprofile.Server?.Display_name });

            HttpWebRequest hwRequest = createHttpWebRequest(strURL + String.Format(REST_DOCUMENT_FILE, docprofile.ID));
            hwRequest.Method = "PUT";
            // The same m_strOpId value appears in the debug and warning log lines, so server
            // traffic can be matched to them.
            hwRequest.Headers.Add("OP-ID: " + this.m_strOpId);
            // The profile is serialized with the save-with-filename disposition and carries
            // uploadFilePath.
            string profileJson = CreateJsonFromDocObject(docprofile, IWEnumSaveDisposition.iwSaveWithFilename, lockOption, true, string.Empty, uploadFilePath);

            // Every part starts with CRLF "--" plus this boundary, and the body ends with "--"
            // boundary "--". The value must match the one declared in ContentType.
            string bnd = "----------e782bfb09c444ec0af47af8ceac32fb1";
            hwRequest.ContentType = "multipart/form-data; boundary=" + bnd;
            hwRequest.KeepAlive = true;

            AddCookie(hwRequest, new Cookie(REST_X_AUTH_TOKEN, m_strToken?.ToString()));

            // Body layout in memory: the boundary, the JSON "profile" part, the boundary, then the
            // "file" part headers, the raw file bytes and the closing boundary.
            System.IO.MemoryStream memstrm = new System.IO.MemoryStream();
            StreamWriter swriter = new StreamWriter(memstrm);
            swriter.Write("\r\n--" + bnd + "\r\n");
            swriter.Write("Content-Disposition: form-data; name=\"profile\"\r\n" + "Content-Type: application/json; charset=utf-8\r\n" + "Content-Transfer-Encoding: 8bit\r\n\r\n");
            swriter.Write(profileJson);
            swriter.Write("\r\n--" + bnd + "\r\n");
            swriter.Write("Content-Disposition: form-data;" + "name=\"{0}\";filename=\"{1}\"\r\nContent-Type: application/octet-stream; charset=ISO-8859-1\r\n\r\n", "file", filename);
            // The flush must come before the raw bytes go directly into memstrm. Otherwise the
            // buffered part headers would land after the file content.
            swriter.Flush();
            // The whole file is copied into memory, so the request size is the file size plus the
            // part headers. A missing file throws here, outside the try block, so the exception
            // reaches the caller.
            FileStream pfilestrm = new FileStream(uploadFilePath, FileMode.Open, FileAccess.Read);
            byte[] buffer = new byte[BUFFER_SIZE];

            int bytesRead = 0;

            while ((bytesRead = pfilestrm.Read(buffer, 0, buffer.Length)) != 0)
            {
                memstrm.Write(buffer, 0, bytesRead);
            }
            pfilestrm.Close();
            // The closing boundary goes through the writer, and the flush below is needed so it is
            // counted in memstrm.Length.
            swriter.Write("\r\n--" + bnd + "--\r\n");
            swriter.Flush();

            // The exact length must be set before buffering is turned off. With
            // AllowWriteStreamBuffering false, HttpWebRequest streams the body instead of keeping
            // a second copy.
            hwRequest.ContentLength = memstrm.Length;
            hwRequest.AllowWriteStreamBuffering = false;

            var resultJson = "";

            try
            {
                // Waits at most 90000 ms (90 s) for the request stream. A failure or the
                // TimeoutException is handled by the catch below and returns -1.
                Task<Stream> reqStreamTask = hwRequest.GetRequestStreamAsync();
                // Waits at most 90 s. A timeout throws, and the catch turns it into -1.
                if (!reqStreamTask.Wait(90000))
                {
                    throw new TimeoutException("Getting request stream times out!");
                }

                using (Stream requestStream = reqStreamTask.Result)
                {
                    // WriteTo copies the whole memory buffer no matter where the stream position
                    // is.
                    memstrm.WriteTo(requestStream);
                }
                memstrm.Close();

                Task<WebResponse> respTask = hwRequest.GetResponseAsync();
                // Because of Task.Wait, an HTTP error status from GetResponseAsync surfaces as an
                // AggregateException that wraps a WebException. The catch unwraps it.
                if (!respTask.Wait(90000))
                {
                    throw new TimeoutException("Getting response times out!");
                }
                var response = respTask.Result;

                var responseStream = response.GetResponseStream();
                if (responseStream == null)
                {
                    Log.TraceExit(string.Format("GetResponseStream is null\r\n profileJson : {0}", profileJson));
                    return -1;
                }

                using (StreamReader responseReader = new StreamReader(responseStream))
                {
                    resultJson = responseReader.ReadToEnd();
                }



                // The status is recorded only after the body has been read. On this path a status
                // below 400 reaches here, for example 200.
                m_iLastHttpReturnCode = (int)((HttpWebResponse)response).StatusCode;

                response.Close();
                strjson = resultJson;
                // A reply that is not a JSON object makes JObject.Parse throw, and the catch
                // returns -1.
                JObject jret = JObject.Parse(resultJson);
                if (jret != null && jret.HasValues)
                {
                    JToken data = jret[JSON_FIELD_LABEL_DATA];
                    if (data != null && data.HasValues)
                    {
                        // The server's data node is merged with the caller's profile and workspace
                        // id and name into a new document object.
                        updatedDoc = CreateEnhancedDocumentObjectFromJToken(data, docprofile, docprofile.workspace_id, docprofile.workspace_name);
                    }

                    if (updatedDoc != null)
                    {
                        updatedDoc.Parent_ID = docprofile.Parent_ID;

                        // If the caller's copy was checked out and the server's reply is not, the
                        // checkout path is kept as FilePath. Otherwise the profile's FilePath is
                        // used. A non-empty updateIdealFilePath then overrides either choice.
                        if (!updatedDoc.IsCheckedOut && docprofile.IsCheckedOut)
                        {
                            updatedDoc.FilePath = docprofile.checkout_path;
                        }
                        else
                        {
                            updatedDoc.FilePath = docprofile.FilePath;
                        }

                        updatedDoc.UpdatePropertyByProfile(docprofile);

                        if (!string.IsNullOrEmpty(updateIdealFilePath))
                        {
                            updatedDoc.FilePath = updateIdealFilePath;
                        }
                        // End is raised only when a document was built, and it reports the final
                        // FilePath.
                        WPlugInHost.ThisHost?.OnNotify(WPlugInHost.SupportedNotifications.FileUploadEnd, new WFileTransferNotificationArgs() { DocumentProfile = WDocumentProfile.Parse(updatedDoc), FilePath = updatedDoc.FilePath, ServerName = updatedDoc.Server?.Display_name });
                    }
                }


                //UDS centric adjustment
                if (updatedDoc != null)
                {
                    String secContent = "";
                    String strDM5DataDomain = this.m_strDomain;
                    String strDM5DataDB = updatedDoc.Database;
                    String strDM5DataDocNum = updatedDoc.DocNum.ToString();
                    String strDM5DataDocVersion = updatedDoc.VersionNumber.ToString();
                    // Example: domain "D1", database "DB", document number 123 and version 2 give
                    // "!nrtdms:0:!session:D1:!database:DB:!document:123,2:".
                    secContent = $"!nrtdms:0:!session:{strDM5DataDomain}:!database:{strDM5DataDB}:!document:{strDM5DataDocNum},{strDM5DataDocVersion}:";

                    if (secContent != "")
                    {
                        NotifyClient(secContent);
                    }
                }
                Log.Debug($"requestUrl : {strURL + String.Format(REST_DOCUMENT_UPLOAD_VERSION, docprofile.ID)}, profileJson : {profileJson}, time : {(System.DateTime.Now - now).TotalMilliseconds} ms, op-id : {this.m_strOpId}.");
                Log.TraceExit("return :" + JsonConvert.SerializeObject(jret, Formatting.Indented));
            }
            catch (Exception e)
            {
                _lastE = e;
                // The task's inner exception is used for logging, the stored message and the HTTP
                // status, so that the real WebException is inspected.
                if (e is AggregateException)
                {
                    _lastE = e.InnerException;
                }

                Log.PublishException(ExceptionType.Error, _lastE, string.Format("update {0} replace original version of {1}", docprofile?.FilePath, docprofile.ID));
                Log.Warn($"requestUrl : {strURL + String.Format(REST_DOCUMENT_UPLOAD_VERSION, docprofile.ID)}, profileJson : {profileJson}, time : {(System.DateTime.Now - now).TotalMilliseconds} ms, op-id : {this.m_strOpId}.");
                LogResponseErrorMsg(_lastE as WebException);
                m_lastError = _lastE.Message;
                WebException we = _lastE.GetBaseException() as WebException;
                m_iLastHttpReturnCode = (we?.Response is HttpWebResponse) ? (int)(we?.Response as HttpWebResponse).StatusCode : 0;
                return -1;
            }

            // Reached when the reply parsed but had no usable data node. This is a failure even
            // though the HTTP call succeeded.
            if (updatedDoc == null)
            {
                return -1;
            }

            return 0;
        }

        // Return:
        //      0       succ
        //      -1      failed
        //
        public int UploadAsNewVersion(IWObject docObj, IWDocument docprofile, string uploadFilePath, string newVerIdealPath,
            IWEnumFileLockOption lockOption, string auditComments, out IWDocument newVer, ref string strjson)
        {
            // Uploads a file as a new version of docObj.ID with a multipart POST to
            // REST_DOCUMENT_UPLOAD_VERSION. docprofile supplies the profile JSON, and
            // auditComments goes into it. Returns 0 only when the reply produces newVer. The body
            // is built and sent in the same way as in UpdateDocumentWithProfile.
            Log.TraceEnter();
            DateTime now = System.DateTime.Now;
            ClearErrorInfo();

            newVer = null;
            if (docObj == null || docprofile == null)
            {
                Log.TraceExit("return -1: no docProfile");
                return -1;
            }
            if (string.IsNullOrEmpty(uploadFilePath))
            {
                uploadFilePath = docprofile.FilePath;
            }
            //important!!! sometimes docObj.Database is not empty, but the actual value is empty.
            if (string.IsNullOrEmpty(docObj.Database))
            {
                // Replaces docObj with an object looked up by its ID. Only docObj.ID is used
                // afterwards, for the URL and the logs.
                docObj = WIDManager.GetPartialObjectInfoFromID(docObj.ID);
            }

            string strURL = GetV2URL(docprofile);
            if (string.IsNullOrEmpty(strURL))
            {
                return -1;
            }

            string filename = string.IsNullOrEmpty(newVerIdealPath) ? Path.GetFileName(uploadFilePath) : Path.GetFileName(newVerIdealPath);
            WPlugInHost.ThisHost?.OnNotify(WPlugInHost.SupportedNotifications.FileUploadBegin, new WFileTransferNotificationArgs() { DocumentProfile = WDocumentProfile.Parse(docprofile), FilePath = uploadFilePath, ServerName = docprofile.Server?.Display_name });

            HttpWebRequest hwRequest = createHttpWebRequest(strURL + String.Format(REST_DOCUMENT_UPLOAD_VERSION, docObj.ID));
            hwRequest.Method = "POST";
            hwRequest.Headers.Add("OP-ID: " + this.m_strOpId);
            // Serialized as save-as-new-version with the caller's lock option and audit comment.
            string profileJson = CreateJsonFromDocObject(docprofile, IWEnumSaveDisposition.iwSaveAsNewVersion, lockOption, true, auditComments);

            string bnd = "----------e782bfb09c444ec0af47af8ceac32fb1";
            hwRequest.ContentType = "multipart/form-data; boundary=" + bnd;
            hwRequest.KeepAlive = true;

            AddCookie(hwRequest, new Cookie(REST_X_AUTH_TOKEN, m_strToken?.ToString()));

            System.IO.MemoryStream memstrm = new System.IO.MemoryStream();
            StreamWriter swriter = new StreamWriter(memstrm);
            swriter.Write("\r\n--" + bnd + "\r\n");
            swriter.Write("Content-Disposition: form-data; name=\"profile\"\r\n" + "Content-Type: application/json; charset=utf-8\r\n" + "Content-Transfer-Encoding: 8bit\r\n\r\n");
            swriter.Write(profileJson);
            swriter.Write("\r\n--" + bnd + "\r\n");
            swriter.Write("Content-Disposition: form-data;" + "name=\"{0}\";filename=\"{1}\"\r\nContent-Type: application/octet-stream; charset=ISO-8859-1\r\n\r\n", "file", filename);

            swriter.Flush();
            // As in the replace upload, the file is read fully into memory outside the try block.
            FileStream pfilestrm = new FileStream(uploadFilePath, FileMode.Open, FileAccess.Read);
            byte[] buffer = new byte[BUFFER_SIZE];

            int bytesRead = 0;

            while ((bytesRead = pfilestrm.Read(buffer, 0, buffer.Length)) != 0)
            {
                memstrm.Write(buffer, 0, bytesRead);
            }

            pfilestrm.Close();
            swriter.Write("\r\n--" + bnd + "--\r\n");
            swriter.Flush();

            hwRequest.ContentLength = memstrm.Length;
            hwRequest.AllowWriteStreamBuffering = false;

            var resultJson = "";

            try
            {
                // Same 90 s limits as in UpdateDocumentWithProfile; a failure is handled by the
                // catch below and returns -1.
                Task<Stream> reqStreamTask = hwRequest.GetRequestStreamAsync();
                // Both waits use the same 90 s limit as UpdateDocumentWithProfile, and a timeout
                // ends in the catch below with -1.
                if (!reqStreamTask.Wait(90000))
                {
                    throw new TimeoutException("Getting request stream times out!");
                }

                using (Stream requestStream = reqStreamTask.Result)
                {
                    memstrm.WriteTo(requestStream);
                }
                memstrm.Close();

                Task<WebResponse> respTask = hwRequest.GetResponseAsync();
                if (!respTask.Wait(90000))
                {
                    throw new TimeoutException("Getting response times out!");
                }
                var response = respTask.Result;

                var responseStream = response.GetResponseStream();
                if (responseStream == null)
                {
                    Log.TraceExit(string.Format("GetResponseStream is null\r\n profileJson : {0}", profileJson));
                    return -1;
                }

                using (StreamReader responseReader = new StreamReader(responseStream))
                {
                    resultJson = responseReader.ReadToEnd();
                }
                m_iLastHttpReturnCode = (int)((HttpWebResponse)response).StatusCode;

                response.Close();
                strjson = resultJson;
                JObject jret = JObject.Parse(resultJson);
                if (jret != null && jret.HasValues)
                {
                    JToken data = jret[JSON_FIELD_LABEL_DATA];
                    if (data != null && data.HasValues)
                    {
                        // newVer is built from the reply's data node, using the caller's profile
                        // as the base.
                        newVer = CreateEnhancedDocumentObjectFromJToken(data, docprofile, docprofile.workspace_id, docprofile.workspace_name);
                    }

                    if (newVer != null)
                    {
                        newVer.Parent_ID = docprofile.Parent_ID;

                        // A non-empty newVerIdealPath becomes the new version's FilePath.
                        // Otherwise the path set while building the object stays.
                        if (!string.IsNullOrEmpty(newVerIdealPath))
                        {
                            newVer.FilePath = newVerIdealPath;
                        }
                        // The new version takes its hash and link details from the caller's
                        // profile.
                        newVer.Hash = docprofile.Hash;
                        newVer.InheritiMangeLink(docprofile);
                        WPlugInHost.ThisHost?.OnNotify(WPlugInHost.SupportedNotifications.FileUploadEnd, new WFileTransferNotificationArgs() { DocumentProfile = WDocumentProfile.Parse(newVer), FilePath = newVer.FilePath, ServerName = newVer.Server?.Display_name });

                        //----------------old version

                        string secContent = $"!nrtdms:0:!session:{this.m_strDomain}:!database:{docprofile.Database}:!document:{docprofile.DocNum},{docprofile.VersionNumber}:";
                        // Both versions are announced: the old one from docprofile first, then the
                        // new one. For example, document 123 version 2 is followed by whatever
                        // version the server returned, such as 3.
                        NotifyClient(secContent);

                        //----------------new version

                        string secContent2 = $"!nrtdms:0:!session:{this.m_strDomain}:!database:{newVer.Database}:!document:{newVer.DocNum},{newVer.VersionNumber}:";
                        NotifyClient(secContent2);
                    }
                }

                Log.Debug($"requestUrl : {strURL + String.Format(REST_DOCUMENT_UPLOAD_VERSION, docObj.ID)}, profileJson : {profileJson}, time : {(System.DateTime.Now - now).TotalMilliseconds} ms, op-id : {this.m_strOpId}.");
                Log.TraceExit("return :" + JsonConvert.SerializeObject(jret, Formatting.Indented));
            }
            catch (Exception e)
            {
                // An AggregateException from a task wait is unwrapped, and its inner exception
                // becomes _lastE.
                if (e is AggregateException)
                {
                    _lastE = e.InnerException;
                }
                else
                {
                    _lastE = e;
                }

                Log.PublishException(ExceptionType.Error, _lastE, string.Format("update {0} as new version of {1}.", docprofile?.FilePath, docObj.ID));
                Log.Warn($"requestUrl : {strURL + String.Format(REST_DOCUMENT_UPLOAD_VERSION, docObj.ID)}, profileJson : {profileJson}, time : {(System.DateTime.Now - now).TotalMilliseconds} ms, op-id : {this.m_strOpId}.");
                LogResponseErrorMsg(_lastE as WebException);
                m_lastError = _lastE.Message;
                WebException we = _lastE.GetBaseException() as WebException;
                m_iLastHttpReturnCode = (we?.Response is HttpWebResponse) ? (int)(we?.Response as HttpWebResponse).StatusCode : 0;
                return -1;
            }

            // A parsed reply without a data node still returns -1.
            if (newVer == null)
            {
                return -1;
            }

            return 0;
        }

        public int InsertFilingFolder(string strDatabase, ref IWFilingFolder filingfolder, ref string strjson)
        {
            // POSTs the filing folder as JSON. On status 200 it writes Database and the server's
            // sid back into the ref argument. Returns 0 only when a reply object exists and the
            // last status is 200.
            Log.TraceEnter();
            DateTime now = System.DateTime.Now;
            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason : no connection");
                return -1;
            }

            string strURL = GetV2URL(strDatabase);
            if (string.IsNullOrEmpty(strURL))
            {
                return -1;
            }

            if (filingfolder == null)
            {
                Log.TraceExit("return : -1, reason: missing filingfolder;");
                return -1;
            }
            string strContent = "";

            // The body is written by hand, producing an object like
            // {"client_type":...,"folder_id":12,"enabled":"Y",...,"properties":{...},"filters":[1,2]}
            // with no whitespace.
            StringWriter strwriter = new StringWriter(new StringBuilder());
            JsonWriter writer = new JsonTextWriter(strwriter);
            writer.Formatting = Newtonsoft.Json.Formatting.None;
            writer.WriteStartObject();

            writer.WritePropertyName("client_type");
            writer.WriteValue(filingfolder.client_type);
            writer.WritePropertyName("request_type");
            writer.WriteValue(filingfolder.request_type);
            writer.WritePropertyName("filing_option");
            writer.WriteValue(filingfolder.filing_option);
            writer.WritePropertyName("folder_id");
            // folder_id is sent as a number. A non-numeric value throws outside any try block, so
            // the exception reaches the caller.
            writer.WriteValue(Convert.ToInt32(filingfolder.folder_id));
            writer.WritePropertyName("enabled");
            writer.WriteValue("Y");
            writer.WritePropertyName("mailbox_folder_id");
            writer.WriteValue(filingfolder.folder_entryid);
            writer.WritePropertyName("mailbox_id");
            writer.WriteValue(filingfolder.store_entryid);

            // mailbox_owner is left out entirely when it is null or empty.
            if (!string.IsNullOrEmpty(filingfolder.mailbox_owner))
            {
                writer.WritePropertyName("mailbox_owner");
                writer.WriteValue(filingfolder.mailbox_owner);
            }

            writer.WritePropertyName("properties");
            writer.WriteStartObject();
            // Each entry is split on '=', so "Matter=42" writes "Matter":"42". An entry with no
            // '=' makes property[1] throw.
            foreach (string prop in filingfolder.other_properties)
            {
                string[] property = prop.Split(new[] { '=' });
                writer.WritePropertyName(property[0]);
                writer.WriteValue(property[1]);
            }
            writer.WriteEndObject();

            writer.WritePropertyName("filters");
            writer.WriteStartArray();
            // Filters are always the two values 1 and 2.
            writer.WriteValue(1);
            writer.WriteValue(2);
            writer.WriteEndArray();

            writer.WriteEndObject();
            strContent = strwriter.ToString();
            writer.Close();

            JObject jret = null;
            // While the newer endpoint is considered supported, the plural path is tried first.
            if (m_bNewAPISupported)
            {
                jret = ExecuteHttpPostRequest(strURL + "filing-folders", strContent, ref strjson);
            }

            if (jret == null || !m_bNewAPISupported)
            {
                // strjson is cleared so that it holds only the fallback reply.
                strjson = "";

                jret = ExecuteHttpPostRequest(strURL + "filing-folder", strContent, ref strjson);

                if (jret != null)
                {
                    // A non-null reply from the singular endpoint marks the newer one as
                    // unsupported for the rest of this instance.
                    m_bNewAPISupported = false;
                }
            }

            if (jret != null && jret.HasValues)
            {
                try
                {
                    if (m_iLastHttpReturnCode == (int)HttpStatusCode.OK)
                    {
                        filingfolder.Database = strDatabase;
                        // The sid is read from the top level, or from the data node when the top
                        // level has none. A missing or non-numeric sid throws and is caught below.
                        if (jret["sid"] == null)
                        {
                            JToken data = jret[JSON_FIELD_LABEL_DATA];
                            if (data != null && data.HasValues)
                            {
                                filingfolder.sid = data["sid"].Value<Int64>();
                            }
                        }
                        else
                        {
                            filingfolder.sid = jret["sid"].Value<Int64>();
                        }
                    }
                }
                catch (Exception e)
                {
                    _lastE = e;
                    m_lastError = e.Message;
                    WebException we = e.GetBaseException() as WebException;
                    LogResponseErrorMsg(we);
                    m_iLastHttpReturnCode = (we?.Response is HttpWebResponse) ? (int)(we?.Response as HttpWebResponse).StatusCode : 0;
                    Log.TraceExit($"requestUrl : {strURL + "filing-folders"}, sendJson : {strContent}, time : {(System.DateTime.Now - now).TotalSeconds}, op-id : {this.m_strOpId}");
                    return -1;
                }
            }

            Log.TraceExit($"requestUrl : {strURL + "filing-folders"}, sendJson : {strContent}, time : {(System.DateTime.Now - now).TotalSeconds}, op-id : {this.m_strOpId}");
            // A null reply or any non-200 status gives -1, even if the catch above was never
            // entered.
            return (jret != null && m_iLastHttpReturnCode == (int)HttpStatusCode.OK) ? 0 : -1;
        }

        public int GetFilingFolders(string strDatabase, string userid, out IWObjects filingflds, ref string strjson)
        {
            // Lists filing folders, optionally filtered by mailbox owner. After the token check it
            // returns 0 in every case. filingflds stays null when the reply has no data, so
            // callers must test it for null.
            Log.TraceEnter();
            DateTime now = System.DateTime.Now;
            filingflds = null;
            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason : no connection");
                return -1;
            }

            JObject jret = null;
            if (string.IsNullOrEmpty(strDatabase))
            {
                // An empty database name falls back to the preferred database.
                strDatabase = this.m_strPreferredDatabase;
            }
            string strURL = GetV2URL(strDatabase);
            if (m_bNewAPISupported)
            {
                if (string.IsNullOrEmpty(userid))
                {
                    jret = ExecuteHttpGetRequest(strURL + "filing-folders", ref strjson, null);
                }
                else
                {
                    // Each endpoint uses its own format constant for the owner filter, so the
                    // fallback below builds a different URL.
                    jret = ExecuteHttpGetRequest(strURL + string.Format(REST_GET_FILING_FOLDERS_WITH_MAILBOXOWNER, userid), ref strjson, null);
                }
            }

            // Same fallback rule as InsertFilingFolder, including clearing m_bNewAPISupported
            // after a non-null fallback reply.
            if (jret == null || !m_bNewAPISupported)
            {
                if (string.IsNullOrEmpty(userid))
                {
                    jret = ExecuteHttpGetRequest(strURL + "filing-folder", ref strjson, null);
                }
                else
                {
                    jret = ExecuteHttpGetRequest(strURL + string.Format(REST_GET_FILING_FOLDERS_WITH_MAILBOXOWNER_DMS, userid), ref strjson, null);
                }

                if (jret != null)
                {
                    m_bNewAPISupported = false;
                }
            }

            JToken dataJson = null;
            if (jret != null && jret.HasValues)
            {
                dataJson = jret[JSON_FIELD_LABEL_DATA];
            }

            if (dataJson != null && dataJson.HasValues)
            {
                WObjects pobjs = new WObjects();
                // Each child of the data node becomes one folder. Null results from empty tokens
                // are skipped, so the list can be shorter than the data array.
                foreach (JToken token in dataJson.Children())
                {
                    WFilingFolder folder = CreateFilingFolderObjectFromJToken(token);
                    if (folder != null)
                    {
                        pobjs.AddItem(folder);
                    }
                }
                filingflds = pobjs;
            }
            Log.TraceExit($"requestUrl : {strURL + "filing-folders"}, time : {(System.DateTime.Now - now).TotalSeconds}, op-id : {this.m_strOpId}");
            return 0;
        }

        protected weldaVo.iwObjects.WFilingFolder CreateFilingFolderObjectFromJToken(JToken fldobj)
        {
            // Returns null only for a null or empty token. Otherwise a folder is always returned.
            // If a conversion throws partway through, it is logged, and the fields set before it
            // are kept while the rest keep their defaults.
            if (fldobj == null || !fldobj.HasValues)
            {
                return null;
            }

            weldaVo.iwObjects.WFilingFolder folder = new weldaVo.iwObjects.WFilingFolder();
            try
            {
                // ServerName comes from this client's ServerUrl, not from the token.
                folder.ServerName = UrlUtil.GetRelativeUrl(this.ServerUrl, true);
                if (fldobj["folder_id"] != null)
                {
                    folder.folder_id = fldobj["folder_id"].ToString();
                }

                if (fldobj["folder_name"] != null)
                {
                    folder.folder_name = fldobj["folder_name"].ToString();
                }

                if (fldobj["mailbox_folder_id"] != null)
                {
                    folder.folder_entryid = fldobj["mailbox_folder_id"].ToString();
                }

                if (fldobj["sid"] != null)
                {
                    // The sid goes through its string form, so "42" and 42 both give 42. A
                    // non-numeric value throws and is caught below.
                    folder.sid = Convert.ToInt64(fldobj["sid"].ToString());
                }

                if (fldobj["request_type"] != null)
                {
                    // The value must fit in a 16-bit integer. For example, "40000" overflows, the
                    // exception is caught, and the remaining fields are left unset.
                    folder.request_type = (int)Convert.ToInt16(fldobj["request_type"].ToString());
                }

                if (fldobj["filing_option"] != null)
                {
                    folder.filing_option = (int)Convert.ToInt16(fldobj["filing_option"].ToString());
                }

                if (fldobj["database"] != null)
                {
                    folder.Database = fldobj["database"].ToString();
                }

                if (fldobj["mailbox_id"] != null)
                {
                    folder.store_entryid = fldobj["mailbox_id"].ToString();
                }

                if (fldobj["enabled"] != null)
                {
                    // The comparison is exact and case-sensitive, so "y" or "Yes" give false.
                    if (fldobj["enabled"].ToString().Equals("Y"))
                    {
                        folder.enabled = true;
                    }
                    else
                    {
                        folder.enabled = false;
                    }
                }

                if (fldobj["properties"] != null)
                {
                    string propString = "";
                    if (fldobj["properties"] is JObject)
                    {
                        // An object such as {"Matter":"42"} becomes entries in the "Matter=42"
                        // form that InsertFilingFolder splits again.
                        foreach (JToken property in fldobj["properties"])
                        {
                            JProperty p = (JProperty)property;
                            propString = p.Name;
                            propString += "=";
                            propString += p.Value?.ToString();
                            folder.other_properties.AddItem(propString);
                        }                       
                    }
                    else
                    {
                        // For any other shape, such as an array, only the first element's
                        // properties are read. For example, [{"a":"1"},{"b":"2"}] adds just "a=1".
                        foreach (JToken property in fldobj["properties"].First)
                        {
                            JProperty p = (JProperty)property;
                            propString = p.Name;
                            propString += "=";
                            propString += p.Value?.ToString();
                            folder.other_properties.AddItem(propString);
                        }
                    }
                }

                if (fldobj["mailbox_folder_id"] != null)
                {
                    // mailbox_folder_id is stored both here and in folder_entryid above.
                    folder.MailboxFolderId = fldobj["mailbox_folder_id"].ToString();
                }               

                if (fldobj["change_when"] != null)
                {
                    // The change and sync timestamps are converted with
                    // ConvertTokenObjectToDateTime. Absent fields leave the defaults.
                    folder.ChangeWhen = ConvertTokenObjectToDateTime(fldobj["change_when"]);
                }

                if (fldobj["sync_when"] != null)
                {
                    folder.SyncWhen = ConvertTokenObjectToDateTime(fldobj["sync_when"]);
                }
            }
            catch (Exception e)
            {
                Log.PublishException(ExceptionType.Error, e, "CreateFilingFolderObjectFromJToken");
            }

            return folder;
        }
    }
}
