/*
 * Sends document requests to a REST v2 server: it releases and takes checkout locks, submits email
 * filing requests, relates a fixed-format rendition to its source, uploads a file as a new
 * document in a folder, and records document history events. Most request methods follow one
 * pattern. They check for a session token, resolve the base v2 URL from the object or database,
 * build a compact JSON body with a Newtonsoft JsonWriter, send it through the shared HTTP helpers,
 * and return 0 only when the shared field m_iLastHttpReturnCode holds 200. UploadFileToFolder
 * builds its own multipart request instead. Once the new document exists, it may call LockDocument
 * and GetDocumentCheckoutInfo. Successful lock changes and uploads report the affected document
 * through NotifyClient.
 */
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Work.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Timers;

namespace WeldaVo.Server.Rest.Service
{
    public partial class iClientV2 : IiClientV2
    {
        /// <summary>
        /// Releases the server lock on a document with an HTTP DELETE and returns 0 only on a 200
        /// status. On success it clears the local checkout state on updatedDoc, so the caller's
        /// copy matches the server without a refetch; on failure updatedDoc is left untouched.
        /// </summary>
        public int DeleteDocumentLock(IWObject docObj, ref IWDocument updatedDoc, ref string strjson)
        {
            Log.TraceEnter(0);
            var sTime = DateTime.Now;
            // Without a token the method fails before building a URL, and strjson keeps whatever
            // the caller passed in.
            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason : no connection", 0);
                return -1;
            }

            string reqUrl = GetV2URL(docObj);
            if (string.IsNullOrEmpty(reqUrl))
            {
                // An unresolvable URL also yields -1, but without a trace-exit entry and without
                // any request being sent.
                return -1;
            }

            // The DELETE carries an empty body; the helper stores the status in
            // m_iLastHttpReturnCode and the response text in strjson, and both are read below.
            ExecuteHttpDeleteRequest(reqUrl + string.Format(REST_DOCUMENT_LOCK, docObj.ID), string.Empty, ref strjson);
            if (m_iLastHttpReturnCode == 200)
            {
                // Every checkout marker is reset together; the due date goes back to
                // DateTime.MinValue, which LockDocument treats as "no due date" and never sends.
                updatedDoc.SetAttributeByID(WSProfileAttributeID.imProfileCheckedOut, false);
                updatedDoc.SetAttributeByID(WSProfileAttributeID.eWSProfAttrCheckoutComment, string.Empty);
                updatedDoc.checkout_location = string.Empty;
                updatedDoc.SetAttributeByID(WSProfileAttributeID.imProfileCheckoutPath, string.Empty);
                updatedDoc.SetAttributeByID(WSProfileAttributeID.eWSProfAttrCheckoutDueDate, DateTime.MinValue);
                updatedDoc.InUse = false;
                updatedDoc.in_use_by = string.Empty;
                updatedDoc.Operations = null;

                // The notification names the document by session domain, database, document number
                // and version, in the same layout used after LockDocument and UploadFileToFolder
                // succeed.
                string message = string.Format("!nrtdms:0:!session:{0}:!database:{1}:!document:{2},{3}:", m_strDomain, updatedDoc.Database, updatedDoc.DocNum, updatedDoc.VersionNumber);
                NotifyClient(message);
            }
            Log.TraceExit(
                string.Format("requestUrl : {0}, time : {1} ms, op-id : {2}.",
                reqUrl + string.Format(REST_DOCUMENT_LOCK, docObj.ID), (DateTime.Now - sTime).TotalMilliseconds, this.m_strOpId), 0);
            // Any status other than exactly 200 maps to -1, so a different 2xx code from the
            // server counts as failure here.
            return m_iLastHttpReturnCode == 200 ? 0 : -1;
        }

        /// <summary>
        /// Appends one JSON property for each CopyableAttributes entry whose value on the document
        /// is non-null; the key is the attribute ID to read and the value is the JSON property name
        /// to write. The writer must already be inside an open object, because names are written
        /// without starting one. A null document or writer writes nothing.
        /// </summary>
        protected void CopyAdditionalProperties(JsonWriter writer, IWDocument iDoc)
        {
            if (iDoc != null && writer != null)
            {
                foreach (var fieldAssociation in CopyableAttributes)
                {
                    var value = iDoc.GetAttributeValueByID(fieldAssociation.Key);
                    if (value != null)
                    {
                        // Dates are converted to UTC and written as zero-padded ISO 8601 text with
                        // milliseconds and a trailing Z, in the pattern yyyy-MM-ddTHH:mm:ss.fffZ;
                        // ToUniversalTime treats a DateTime of unspecified kind as local time.
                        if (value is DateTime date)
                        {
                            DateTime d = date.ToUniversalTime();
                            value = $"{d.Year:0000}-{d.Month:00}-{d.Day:00}T{d.Hour:00}:{d.Minute:00}:{d.Second:00}.{d.Millisecond:000}Z";
                        }

                        // Values that are not dates go to WriteValue unchanged, so their JSON type
                        // follows the attribute's runtime type.
                        writer.WritePropertyName(fieldAssociation.Value);
                        writer.WriteValue(value);
                    }
                }
            }
        }

        /// <summary>
        /// EmailFilingRequest - Calling the server REST API to save a new Email filing  request.
        /// This API will call the server in the context of the loggined user (if any).
        /// </summary>
        /// <param name="requestList">Email filing requests to submit</param>
        /// <param name="database">database number</param>
        /// <param name="strjson">(OUT) server JSON response</param>
        /// <returns> 0 for success or failure code on error</returns>
        public int EmailFilingRequest(IWObjects requestList, string database, ref string strjson)
        {
            // The token check comes first, so a missing session returns -1 before the database
            // argument is even looked at.
            Log.TraceEnter(0);
            var sTime = DateTime.Now;
            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason : no connection", 0);
                return -1;
            }

            // The database is required both as the doc_profile "database" field and for resolving
            // the request URL further down.
            if (string.IsNullOrEmpty(database))
            {
                return -1;
            }

            // The body is a JSON array with one object per request, and each object holds
            // doc_profile, properties, filters and email_profile in that order.
            using (var stringWriter = new StringWriter(new StringBuilder()))
            {
                var jsonWriter = new JsonTextWriter(stringWriter) { Formatting = Formatting.None };
                JsonWriter writer = jsonWriter;
                writer.WriteStartArray();

                // Every element of requestList must be an IWEMFilingRequest; the foreach casts
                // each one, and any other type throws an InvalidCastException at runtime.
                foreach (IWEMFilingRequest request in requestList)
                {
                    writer.WriteStartObject();
                    // Filing doc profile
                    writer.WritePropertyName("doc_profile");
                    writer.WriteStartObject();

                    IWDocument docProfile = request.DocProfile;
                    if (!string.IsNullOrEmpty(database))
                    {
                        writer.WritePropertyName("database");
                        writer.WriteValue(database);
                    }

                    // The profile's Description is sent under the JSON name "name", and each
                    // optional string field is written only when it is non-empty.
                    if (!string.IsNullOrEmpty(docProfile.Description))
                    {
                        writer.WritePropertyName("name");
                        writer.WriteValue(docProfile.Description);
                    }

                    if (!string.IsNullOrEmpty(docProfile.Author))
                    {
                        writer.WritePropertyName("author");
                        writer.WriteValue(docProfile.Author);
                    }

                    if (!string.IsNullOrEmpty(docProfile.Operator))
                    {
                        writer.WritePropertyName("operator");
                        writer.WriteValue(docProfile.Operator);
                    }

                    if (!string.IsNullOrEmpty(docProfile.Type))
                    {
                        writer.WritePropertyName("type");
                        writer.WriteValue(docProfile.Type);
                    }

                    if (!string.IsNullOrEmpty(docProfile.Class))
                    {
                        writer.WritePropertyName("class");
                        writer.WriteValue(docProfile.Class);
                    }

                    if (!string.IsNullOrEmpty(docProfile.DefaultSecurity))
                    {
                        writer.WritePropertyName("default_security");
                        writer.WriteValue(docProfile.DefaultSecurity);
                    }

                    if (!string.IsNullOrEmpty(docProfile.DocExtension))
                    {
                        writer.WritePropertyName("extension");
                        writer.WriteValue(docProfile.DocExtension);
                    }

                    // Extra profile attributes from CopyableAttributes are added after the fixed
                    // fields, while the doc_profile object is still open.
                    CopyAdditionalProperties(writer, docProfile);
                    writer.WriteEndObject();

                    // Filing properties object
                    writer.WritePropertyName("properties");
                    writer.WriteStartObject();

                    // Populate the user doc profile properties if any
                    foreach (string prop in request.OtherProperties)
                    {
                        // Each entry must have the form name=value; for example "matter=1234"
                        // writes "matter":"1234". Split keeps only the text between the first and
                        // second '=', so "a=b=c" sends a with value b.
                        string[] propAry = prop.Split('=');
                        writer.WritePropertyName(propAry[0]); // Name
                        writer.WriteValue(propAry[1]); // Value
                    }

                    writer.WriteEndObject();

                    // Filting filters, two values(1, 2) array
                    writer.WritePropertyName("filters");
                    writer.WriteStartArray();
                    // The filters array is always the constant pair 1 and 2, whatever the request
                    // holds.
                    writer.WriteValue(1);
                    writer.WriteValue(2);
                    writer.WriteEndArray();

                    // Email Filing Profile
                    writer.WritePropertyName("email_profile");
                    writer.WriteStartObject();

                    var profile = request.EmailFilingProfile;
                    // client_type, retry_count, shared_access, status and submit_date are always
                    // written. Numeric fields are written only when greater than zero, and string
                    // fields only when non-empty.
                    writer.WritePropertyName("client_type");
                    writer.WriteValue(profile.ClientType);

                    if (profile.DocumentNumber > 0)
                    {
                        writer.WritePropertyName("document_number");
                        writer.WriteValue(profile.DocumentNumber);
                    }

                    if (!string.IsNullOrEmpty(profile.EmailGuid))
                    {
                        writer.WritePropertyName("email_guid");
                        writer.WriteValue(profile.EmailGuid);
                    }

                    if (!string.IsNullOrEmpty(profile.FolderID))
                    {
                        writer.WritePropertyName("folder_id");
                        writer.WriteValue(profile.FolderID);
                    }

                    if (!string.IsNullOrEmpty(profile.FolderPath))
                    {
                        writer.WritePropertyName("folder_path");
                        writer.WriteValue(profile.FolderPath);
                    }

                    if (!string.IsNullOrEmpty(profile.Locale))
                    {
                        writer.WritePropertyName("locale");
                        writer.WriteValue(profile.Locale);
                    }

                    if (!string.IsNullOrEmpty(profile.MailboxID))
                    {
                        writer.WritePropertyName("mailbox_id");
                        writer.WriteValue(profile.MailboxID);
                    }

                    if (!string.IsNullOrEmpty(profile.MessageID))
                    {
                        writer.WritePropertyName("msg_id");
                        writer.WriteValue(profile.MessageID);
                    }

                    if (!string.IsNullOrEmpty(profile.Operator))
                    {
                        writer.WritePropertyName("operator");
                        writer.WriteValue(profile.Operator);
                    }

                    if (profile.Options > 0)
                    {
                        writer.WritePropertyName("options");
                        writer.WriteValue(profile.Options);
                    }

                    if (!string.IsNullOrEmpty(profile.ProjectID))
                    {
                        // the project id is the part after the last '!'
                        int index = profile.ProjectID.LastIndexOf("!");
                        // Only the text after the last '!' is parsed, so "x!y!42" sends 42; with
                        // no '!' the index is -1 and the whole string is parsed. Text that is not
                        // numeric throws a FormatException from Convert.ToInt32.
                        int projectId = Convert.ToInt32(profile.ProjectID.Substring(index + 1));
                        writer.WritePropertyName("project_id");
                        writer.WriteValue(projectId);
                    }

                    writer.WritePropertyName("retry_count");
                    writer.WriteValue(profile.RetryCount);

                    writer.WritePropertyName("shared_access");
                    writer.WriteValue(profile.SharedAccess);

                    writer.WritePropertyName("status");
                    writer.WriteValue(profile.Status);

                    if (!string.IsNullOrEmpty(profile.StatusDescription))
                    {
                        writer.WritePropertyName("status_description");
                        writer.WriteValue(profile.StatusDescription);
                    }

                    writer.WritePropertyName("submit_date");
                    writer.WriteValue(profile.SubmitDate);

                    if (profile.Type > 0)
                    {
                        writer.WritePropertyName("type");
                        writer.WriteValue(profile.Type);
                    }

                    if (!string.IsNullOrEmpty(profile.User))
                    {
                        writer.WritePropertyName("user");
                        writer.WriteValue(profile.User);
                    }

                    if (profile.version > 0)
                    {

                        writer.WritePropertyName("version");
                        writer.WriteValue(profile.version);
                    }

                    // The first WriteEndObject closes email_profile and the second closes this
                    // request's object.
                    writer.WriteEndObject();
                    writer.WriteEndObject();
                }

                writer.WriteEndArray();
                // The body text is taken from the StringWriter before the JSON writer is closed.
                string reqBody = stringWriter.ToString();
                jsonWriter.Close();
                // The URL is resolved from the database name only after the body is built, so an
                // empty URL returns -1 without sending anything.
                string reqUrl = GetV2URL(database);
                if (string.IsNullOrEmpty(reqUrl))
                {
                    return -1;
                }

                ExecuteHttpPostRequest(reqUrl + REST_EMAIL_FILING_REQUEST, reqBody, ref strjson);
                Log.TraceExit(
                           string.Format("requestUrl : {0}, Email filing request : {1}, time : {2} ms, op-id : {3}.",
                           (reqUrl + REST_EMAIL_FILING_REQUEST), reqBody, (DateTime.Now - sTime).TotalMilliseconds, this.m_strOpId), 0);
            }

            // The status read here is the one ExecuteHttpPostRequest stored, so the early returns
            // above never reach this line.
            return m_iLastHttpReturnCode == 200 ? 0 : -1;
        }

        /// <summary>
        /// Takes a checkout lock on a document by POSTing its path, location, due date and comment,
        /// and returns 0 only on a 200 status. On success it stamps the caller's checkout info with
        /// the current UTC time and notifies the client; on failure it sets the caller's reference
        /// to null.
        /// </summary>
        public int LockDocument(IWObject doc, ref IWCheckoutInfo wDocCheckoutInfo, ref string strjson)
        {
            Log.TraceEnter(0);
            var sTime = DateTime.Now;
            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason : no connection.", 0);
                return -1;
            }

            string reqUrl = GetV2URL(doc);
            if (string.IsNullOrEmpty(reqUrl))
            {
                return -1;
            }

            // A null checkout record is rejected only after the token and URL checks, so those
            // failures take precedence.
            if (wDocCheckoutInfo == null)
            {
                Log.TraceExit("return : -1, reason : missing Checkout information.", 0);
                return -1;
            }

            string reqBody = "";
            // package for service POST
            using (var stringWriter = new StringWriter(new StringBuilder()))
            {
                // pass profile fields and values
                var jsonWriter = new JsonTextWriter(stringWriter) { Formatting = Formatting.None };
                JsonWriter writer = jsonWriter;
                writer.WriteStartObject();
                // The path is sent only when non-empty, while the location is always sent.
                if (!string.IsNullOrEmpty(wDocCheckoutInfo.checkout_path))
                {
                    writer.WritePropertyName("path");
                    writer.WriteValue(wDocCheckoutInfo.checkout_path);
                }

                // an empty checkout location defaults to the local machine name
                string tempLocation = wDocCheckoutInfo.checkout_location;
                // An empty location is replaced with the local machine name, and that name is also
                // written back to the caller's object, so the caller sees the location that was
                // sent.
                if (string.IsNullOrEmpty(tempLocation))
                {
                    wDocCheckoutInfo.checkout_location = tempLocation = Environment.MachineName;
                }

                writer.WritePropertyName("location");
                writer.WriteValue(tempLocation);
                // The due date is sent only when it is none of four sentinel values: the .NET
                // minimum or maximum, or the SQL minimum or maximum, which are compared through
                // SqlDateTime's implicit conversion.
                if (wDocCheckoutInfo.checkout_due_date != DateTime.MinValue && wDocCheckoutInfo.checkout_due_date != DateTime.MaxValue &&
                    wDocCheckoutInfo.checkout_due_date != SqlDateTime.MinValue && wDocCheckoutInfo.checkout_due_date != SqlDateTime.MaxValue)
                {
                    writer.WritePropertyName("due_date");
                    writer.WriteValue(MiscUtility.ToUTCFormat(wDocCheckoutInfo.checkout_due_date));
                }

                if (!string.IsNullOrEmpty(wDocCheckoutInfo.checkout_comment))
                {
                    // The comment goes out under the same JSON label constant that
                    // RelateFixedFormatDocument uses for its comment field.
                    writer.WritePropertyName(JSON_FIELD_LABEL_RELATED_DOCUMENTS_COMMENTS);
                    writer.WriteValue(wDocCheckoutInfo.checkout_comment);
                }
                writer.WriteEndObject();

                // request body
                reqBody = stringWriter.ToString();
                jsonWriter.Close();
            }

            ExecuteHttpPostRequest(reqUrl + string.Format(REST_DOCUMENT_LOCK, doc.ID), reqBody, ref strjson);
            if (m_iLastHttpReturnCode != 200)
            {
                // On failure the ref parameter becomes null, so a caller that reads the checkout
                // info afterwards has to test for null.
                wDocCheckoutInfo = null;
            }
            else
            {
                long docNum;
                long version;
                // The document is only an IWObject here, so the database, number and version for
                // the notification are parsed out of its ID.
                string dbStr = WDocProfileManager.GetDBNumVerFromID(doc.ID, out docNum, out version);
                string message = string.Format("!nrtdms:0:!session:{0}:!database:{1}:!document:{2},{3}:", m_strDomain, dbStr, docNum, version);

                NotifyClient(message);

                // The checkout date is stamped with the client's current UTC time, not a value
                // read from the server response.
                wDocCheckoutInfo.checkout_date = System.DateTime.UtcNow;
                Log.Debug(string.Format("<checkpoint: patch checkout_date> {0}", wDocCheckoutInfo.checkout_date));
            }

            Log.TraceExit(
                string.Format("requestUrl : {0}, package : {1}, time : {2} ms, op-id : {3}.",
                reqUrl + string.Format(REST_DOCUMENT_LOCK, doc.ID),
                reqBody, (DateTime.Now - sTime).TotalMilliseconds, this.m_strOpId), 0);

            return m_iLastHttpReturnCode == 200 ? 0 : -1;
        }


        /// <summary>
        /// Relate a fixed format document to the source document
        ///  PUT https://{server-url}/api/v2/customers/{customer_id}/libraries/{library_id}/documents/{id}/related-documents
        /// </summary>
        public int RelateFixedFormatDocument(IWDocument sourceDocument, IWDocument destinationDocument, ref string json)
        {
            // Links a destination document to the source as a fixed-format relation. The URL comes
            // from the source document and the related-documents path is formatted with the source
            // ID.
            Log.TraceEnter(0);
            var sTime = DateTime.Now;
            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason : no connection.", 0);
                return -1;
            }

            string reqUrl = GetV2URL(sourceDocument);
            StringBuilder sb = new StringBuilder();
            StringWriter stringWriter = new StringWriter(sb);
            JsonTextWriter jsonWriter = new JsonTextWriter(stringWriter);
            string reqBody = "";

            jsonWriter.Formatting = Formatting.None;
            // The body has two fields: the comment label, set to the fixed-format relation
            // constant, and the related-document ID, set to the destination document's ID.
            jsonWriter.WriteStartObject();
            jsonWriter.WritePropertyName(JSON_FIELD_LABEL_RELATED_DOCUMENTS_COMMENTS);
            jsonWriter.WriteValue(JSON_FIELD_FIXED_FORMAT_RELATION);
            jsonWriter.WritePropertyName(JSON_FIELD_LABEL_RELATED_DOCUMENTS_ID);
            jsonWriter.WriteValue(destinationDocument.ID);
            jsonWriter.WriteEndObject();

            reqBody = stringWriter.ToString();
            jsonWriter.Close();
            // Clearing the builder does not affect reqBody, because ToString has already copied
            // the text into a separate string.
            sb.Clear();

            string subUrl = string.Format(REST_RELATE_DOCUMENTS, sourceDocument.ID);
            string url = reqUrl + subUrl;

            ExecuteHttpPostRequest(url, reqBody, ref json);

            Log.TraceExit(
                string.Format("requestUrl : {0}, package : {1}, time : {2} ms, op-id : {3}.",
                url,
                reqBody, (DateTime.Now - sTime).TotalMilliseconds, this.m_strOpId), 0);

            // As with the other helpers, only a 200 status counts as success.
            return m_iLastHttpReturnCode == 200 ? 0 : -1;
        }

        /// <summary>
        /// UploadFileToFolder - Calling the server REST API to create a new document with file contents and
        /// a DocProfileFields object loaded with the profile and contents information .
        /// The upload operation will be placed in the specfied folder
        /// </summary>
        /// <param name="folder">IWFolder object where the file will be saved to</param>
        /// <param name="filename">Path to the document file to transfer</param>
        /// <param name="docprofile">IWDocument object with all document 'template' field values to be set on file</param>
        /// <param name="lockOption">Document lock option: Check-out to a local file or leave checked-in</param>
        /// <param name="auditComments">audit comment</param>
        /// <param name="newDoc">(OUT) server created document data</param>
        /// <param name="strjson">(OUT) server JSON response</param>
        /// <returns> 0 for success or failure code on error</returns>
        public int UploadFileToFolder(IWFolder folder, string filename, IWDocument docprofile, IWEnumFileLockOption lockOption, string auditComments, out IWDocument newDoc, ref string strjson)
        {
            Log.TraceEnter(0);
            var sTime = DateTime.Now;
            // Earlier error details are cleared so that _lastE and m_lastError describe only this
            // upload.
            ClearErrorInfo();
            // newDoc starts as null, so every early return and every failure leaves the out
            // parameter null.
            newDoc = null;

            // There is no token check here; missing inputs return -1 before any request, and the
            // trace line still records the file name and folder ID.
            if ((folder == null) || (docprofile == null))
            {
                Log.TraceExit($"UploadFileToFolder: {filename} to {folder?.ID}", 0);
                return -1;
            }

            // The folder's URL takes precedence, and the profile's URL is the fallback when the
            // folder resolves to nothing.
            string reqUrl = GetV2URL(folder);
            if (string.IsNullOrEmpty(reqUrl))
            {
                reqUrl = GetV2URL(docprofile);
            }

            if (string.IsNullOrEmpty(reqUrl))
            {
                return -1;
            }

            // pre-save notification to plugins
            WPlugInHost.ThisHost?.OnNotify(
              WPlugInHost.SupportedNotifications.eFileUploadStarting,
              new WFileTransferNotificationArgs
              {
                  DocumentProfile = WDocumentProfile.Parse(docprofile),
                  FilePath = docprofile.FilePath,
                  ServerName = docprofile.Server?.Display_name
              });

            // These checks throw instead of returning -1, and they sit outside the try block, so
            // the exception reaches the caller after plugins have already received the
            // upload-starting notification.
            if (string.IsNullOrEmpty(docprofile.Type))
                throw new MissingFieldException("Type");

            if (string.IsNullOrEmpty(docprofile.Class))
                throw new MissingFieldException("Class");

            // The request is declared outside the try block so that the catch handler can abort it
            // when the server answers 401.
            HttpWebRequest httpRequest = null;
            string profileJson = string.Empty;
            try
            {
                httpRequest = createHttpWebRequest(reqUrl + string.Format(REST_DOCUMENTS_UPLOAD, folder.ID));
                httpRequest.Method = "POST";
                // The OP-ID header carries the same operation ID that the trace lines log, which
                // ties client and server entries together.
                httpRequest.Headers.Add("OP-ID: " + this.m_strOpId);
                //! build a JSON string with all file properties and values
                docprofile.CreateDate = DateTime.MinValue; // this will cause the create date to be omitted
                // A profile with a reserved number (its VirtualID) goes up as that number's new
                // draft, the disposition that sends the number.
                profileJson = CreateJsonFromDocObject(docprofile, string.IsNullOrEmpty(docprofile.VirtualID) ? IWEnumSaveDisposition.eDSSaveAsWhereSaved : IWEnumSaveDisposition.WS_SaveDisposition_NewDraft, lockOption, false, auditComments);

                // The boundary is a fixed token, and it must not occur inside the profile JSON or
                // the file bytes for the multipart parts to split correctly.
                string boundary = "----------e782bfb09c444ec0af47af8ceac32fb0";
                httpRequest.ContentType = "multipart/form-data; boundary=" + boundary;
                httpRequest.KeepAlive = true;
                // The session token travels as a cookie on this request, whereas the JSON helpers
                // send it in their own way.
                AddCookie(httpRequest, new Cookie(REST_X_AUTH_TOKEN, m_strToken?.ToString()));
                // FileInfo.Length is read when ContentLength is computed, so a missing file throws
                // there, and the catch block turns that into -1.
                FileInfo fileInfo = new FileInfo(filename);
                UTF8Encoding encoding = new UTF8Encoding();
                // The same delimiter bytes, with a leading and trailing CRLF, are written three
                // times: before the profile part, before the file part, and after the file.
                string boundaryString = "\r\n--" + boundary + "\r\n";
                byte[] boundaryBytes1 = encoding.GetBytes(boundaryString);
                string jsonHeader = "Content-Disposition: form-data; name=\"profile\"\r\nContent-Type: application/json; charset=utf-8\r\nContent-Transfer-Encoding: 8bit\r\n\r\n";
                byte[] jsonHeaderbytes = encoding.GetBytes(jsonHeader);
                byte[] jsonBytes = encoding.GetBytes(profileJson);

                // content-disposition needs to preserve file name, to tell server the file name, otherwise the uploaded file will be in GUID
                // add content-disposition of file
                string fileHeader = string.Format("Content-Disposition: form-data;name=\"myFile\";filename=\"{0}\"\r\n", Path.GetFileName(filename));
                // add content-type of file
                fileHeader = fileHeader + "Content-Type: application/octet-stream; charset=ISO-8859-1\r\n\r\n";
                byte[] fileHeaderbytes = encoding.GetBytes(fileHeader);

                // The declared length must equal the bytes written below exactly. For example, a
                // 48-byte delimiter, a 150-byte profile header, a 300-byte profile, a 110-byte
                // file header and a 1000-byte file give 3*48+150+300+110+1000 = 1704. Any added or
                // reordered part must change this sum too.
                httpRequest.ContentLength = boundaryBytes1.Length * 3 + jsonHeaderbytes.Length + jsonBytes.Length + fileHeaderbytes.Length + fileInfo.Length;
                // With buffering turned off the body is streamed as it is written, which is why
                // the exact ContentLength above has to be set first.
                httpRequest.AllowWriteStreamBuffering = false;

                //! group the data(profile and file) in a REST/http format= [JSON PACKAGE] + [FILE]
                Task<Stream> grsTask = httpRequest.GetRequestStreamAsync();
                // The client waits at most 90 seconds for the request stream, and a timeout is
                // thrown into the catch block below, where it becomes -1.
                if (!grsTask.Wait(90000))
                {
                    throw new TimeoutException("Getting request stream times out!");
                }

                using (var postDataStream = grsTask.Result)
                {
                    // build web request, add profile, contents and boundaries

                    postDataStream.Write(boundaryBytes1, 0, boundaryBytes1.Length);
                    // Write order: delimiter, profile header, profile JSON, delimiter, file
                    // header, file bytes, closing delimiter.
                    postDataStream.Write(jsonHeaderbytes, 0, jsonHeaderbytes.Length);
                    postDataStream.Write(jsonBytes, 0, jsonBytes.Length);
                    postDataStream.Write(boundaryBytes1, 0, boundaryBytes1.Length);
                    postDataStream.Write(fileHeaderbytes, 0, fileHeaderbytes.Length);

                    // add the file contents
                    using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                    {
                        // The file is copied in BUFFER_SIZE chunks, and only bytesRead bytes are
                        // written each pass, so the last partial chunk is not padded.
                        byte[] buffer = new byte[BUFFER_SIZE];
                        int bytesRead = 0;
                        while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            postDataStream.Write(buffer, 0, bytesRead);
                        }
                    }
                    postDataStream.Write(boundaryBytes1, 0, boundaryBytes1.Length);
                }

                // retrieve server response
                string responseMsg = string.Empty;
                // HttpWebRequest raises error statuses as a WebException, so only successful
                // responses are read here and failures go to the catch block.
                Task<WebResponse> grTask = httpRequest.GetResponseAsync();
                if (!grTask.Wait(90000))
                {
                    throw new TimeoutException("Getting response times out!");
                }

                using (var webResponse = grTask.Result)
                {
                    // 201 call create new docId. 
                    var resStrm = webResponse.GetResponseStream();
                    // A missing response stream ends the upload with -1 and newDoc still null.
                    if (resStrm == null)
                    {
                        Log.TraceExit($"GetResponseStream is null\r\n profileJson : {profileJson}", 0);
                        return -1;
                    }

                    using (StreamReader rdr = new StreamReader(resStrm))
                    {
                        responseMsg = rdr.ReadToEnd();
                    }

                    // The status is stored in the shared field so that callers can inspect it
                    // after this method returns.
                    m_iLastHttpReturnCode = (int)((HttpWebResponse)webResponse).StatusCode;
                }

                strjson = responseMsg;
                // Non-JSON or non-object text makes JObject.Parse throw, and the catch block turns
                // that into -1.
                var root = JObject.Parse(responseMsg);
                if (root != null && root.HasValues)
                {
                    // newDoc is built only when the response has a non-empty data field. Otherwise
                    // the method still returns 0 with newDoc null.
                    var dataJson = root[JSON_FIELD_LABEL_DATA];
                    if (dataJson != null && dataJson.HasValues)
                    {
                        newDoc = new WDocument(responseMsg, this.ServerUrl, null);

                    }

                    if (newDoc != null)
                    {
                        // The server response does not carry these values, so the parent folder,
                        // the hash and the link are copied from the request side.
                        newDoc.Parent_ID = folder.ID;
                        newDoc.Hash = docprofile.Hash;
                        newDoc.InheritiMangeLink(docprofile);
                        string message = string.Format("!nrtdms:0:!session:{0}:!database:{1}:!document:{2},{3}:", m_strDomain, newDoc.Database, newDoc.DocNum, newDoc.VersionNumber);
                        NotifyClient(message);

                        // If the caller asked to keep the document checked out but the server did
                        // not lock it, the upload takes the lock itself.
                        if ((!newDoc.IsCheckedOut) && (lockOption == IWEnumFileLockOption.WS_FileLock_KeepCheckedOut))
                        {
                            IWCheckoutInfo coInfo = new WCheckoutInfo();
                            if (!string.IsNullOrEmpty(docprofile.checkout_path))
                            {
                                coInfo.checkout_path = docprofile.checkout_path;
                            }
                            else
                            {
                                // A temp-file path is renamed to the document's extension; for
                                // example, abc.tmp with extension docx becomes abc.docx.
                                // String.Replace changes every occurrence of ".tmp" in the path.
                                if (FileUtil.IsTempFile(docprofile.FilePath))
                                {
                                    coInfo.checkout_path = docprofile.FilePath.Replace(".tmp", "." + docprofile.DocExtension);
                                }
                                else
                                {
                                    coInfo.checkout_path = docprofile.FilePath;
                                }
                            }

                            // The lock result is not checked here; the checkout record fetched
                            // next decides what is copied onto newDoc.
                            LockDocument(newDoc, ref coInfo, ref strjson);
                            if (lockOption == IWEnumFileLockOption.WS_FileLock_KeepCheckedOut)
                            {
                                GetDocumentCheckoutInfo(newDoc, out coInfo, ref strjson);
                                if (coInfo != null)
                                {
                                    // The server's checkout record is copied onto newDoc, and the
                                    // document is then marked in use and checked out.
                                    newDoc.SetAttributeByID(WSProfileAttributeID.imProfileCheckoutPath, coInfo.checkout_path);
                                    newDoc.checkout_location = coInfo.checkout_location;
                                    newDoc.SetAttributeByID(WSProfileAttributeID.eWSProfAttrCheckoutDueDate, coInfo.checkout_due_date);
                                    newDoc.SetAttributeByID(WSProfileAttributeID.eWSProfAttrCheckinDate, coInfo.checkout_date);
                                    newDoc.SetAttributeByID(WSProfileAttributeID.eWSProfAttrCheckoutComment, coInfo.checkout_comment);
                                    newDoc.InUse = true;
                                    newDoc.SetAttributeByID(WSProfileAttributeID.imProfileCheckedOut, true);

                                    newDoc.in_use_by = coInfo.in_use_by;
                                    newDoc.SetAttributeByID(WSProfileAttributeID.imProfileInUseByDescription, coInfo.in_use_by_description);
                                }
                            }
                        }
                        // The server may create and lock the new document immediately (auto checkout).
                        // In that case the document checkout information has to be fetched.
                        else if (newDoc.IsCheckedOut && string.Compare(this.LoginUser.id, newDoc.in_use_by, System.StringComparison.OrdinalIgnoreCase) == 0
                            && string.IsNullOrEmpty(newDoc.checkout_location) && string.IsNullOrEmpty(newDoc.checkout_path))
                        {
                            // This branch covers a server that locked the new document to the
                            // logged-in user (compared case-insensitively) without recording a
                            // location or path, so the record is fetched to fill them in.
                            IWCheckoutInfo checkoutInfo;
                            GetDocumentCheckoutInfo(newDoc, out checkoutInfo, ref strjson);
                            if (checkoutInfo != null)
                            {
                                newDoc.checkout_path = checkoutInfo.checkout_path;
                                newDoc.checkout_location = checkoutInfo.checkout_location;
                                newDoc.checkout_due_date = checkoutInfo.checkout_due_date;
                                newDoc.checkout_date = checkoutInfo.checkout_date;
                                newDoc.checkout_comments = checkoutInfo.checkout_comment;
                                newDoc.in_use_by = checkoutInfo.in_use_by;
                                newDoc.SetAttributeByID(WSProfileAttributeID.imProfileInUseByDescription, checkoutInfo.in_use_by_description);
                            }
                        }

                        // post save notification to plugins
                        WPlugInHost.ThisHost?.OnNotify(
                                  WPlugInHost.SupportedNotifications.eFileUploadComplete,
                                  new WFileTransferNotificationArgs
                                  {
                                      DocumentProfile = WDocumentProfile.Parse(newDoc),
                                      FilePath = !string.IsNullOrEmpty(newDoc.checkout_path) ? newDoc.checkout_path : docprofile.FilePath,
                                      ServerName = newDoc.Server?.Display_name
                                  });
                    }
                }

                // The success log records the request URL, the profile JSON and the elapsed time.
                Log.Debug(string.Format("requestUrl : {0}, profileJson : {1}, time : {2} ms, op-id : {3}.",
                                  reqUrl + string.Format(REST_DOCUMENTS_UPLOAD, folder.ID), profileJson,
                                  (DateTime.Now - sTime).TotalMilliseconds, this.m_strOpId), 0);
                Log.TraceExit($"return : {JsonConvert.SerializeObject(root, Newtonsoft.Json.Formatting.Indented)}", 0);
            }
            catch (Exception updateFileException)
            {
                // Task.Wait and Task.Result wrap failures in an AggregateException, so the inner
                // exception is kept for logging and for m_lastError.
                _lastE = updateFileException;
                if (updateFileException is System.AggregateException)
                {
                    _lastE = updateFileException.InnerException;
                }

                Log.PublishException(ExceptionType.Error, _lastE, $"update file '{filename}' to folder '{folder.ID}', profileJson: {profileJson}");
                Log.Warn(string.Format("requestUrl : {0}, profileJson : {1}, time : {2} ms, op-id : {3}.",
                                   reqUrl + string.Format(REST_DOCUMENTS_UPLOAD, folder.ID), profileJson,
                                   (DateTime.Now - sTime).TotalMilliseconds, this.m_strOpId));

                // The server's error body is copied into strjson when a web response is available;
                // any failure while reading it is ignored so that the original error is still
                // reported.
                WebException webE = _lastE.GetBaseException() as WebException;
                try
                {
                    var resStrm = webE.Response.GetResponseStream();
                    if (resStrm != null)
                    {
                        using (StreamReader rdr = new StreamReader(resStrm))
                        {
                            strjson = rdr.ReadToEnd();
                            Log.Info("Server error : " + strjson);
                        }
                    }
                }
                catch (Exception)
                {
                }

                // The status comes from the error response when there is one, and is 0 for
                // timeouts, file errors and other failures without an HTTP reply.
                m_iLastHttpReturnCode = (webE?.Response is HttpWebResponse) ? (int)(webE?.Response as HttpWebResponse).StatusCode : 0;
                m_lastError = _lastE.Message;
                // If token expires, need login again
                if (m_iLastHttpReturnCode == 401)
                {
                    // On a 401 the request is aborted, the token is dropped and Relogin runs, so
                    // later calls use a fresh session; this upload itself is not retried and still
                    // returns -1.
                    if (httpRequest != null)
                    {
                        httpRequest.Abort();
                    }

                    m_strToken = null;
                    Relogin();
                }

                return -1;
            }

            // 0 means no exception occurred, even when the response lacked data and newDoc stayed
            // null.
            return 0;
        }

        /// <summary>
        /// UpdateDocumentHistory - Calling the server REST API to audit log events happening on the document in the format of
        /// doc profile e.g. save, close, open, routed for comment
        /// </summary>
        /// <param name="doc">document the event happened on</param>
        /// <param name="docHist">history event to record</param>
        /// <param name="strjson">(OUT) server JSON response</param>
        /// <returns> 0 for success or -1 on error</returns>

        public int UpdateDocumentHistory(IWDocument doc, IWDocumentHistory docHist, ref string strjson)
        {
            Log.TraceEnter(0);
            var sTime = DateTime.Now;
            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason : no connection", 0);
                return -1;
            }

            // The history record is checked only after the token check, so a missing session is
            // reported first.
            if (docHist == null)
            {
                Log.TraceExit("return : -1, reason: missing documentHistory;", 0);
                return -1;
            }

            string reqUrl = GetV2URL(doc);
            if (string.IsNullOrEmpty(reqUrl))
            {
                return -1;
            }

            // The application name and a supported activity code are both required. Each failing
            // check returns -1 without a request or a trace-exit entry.
            if (string.IsNullOrEmpty(docHist.application))
            {
                return -1;
            }

            if (!IsSupportedActivityType(docHist.activity_code))
            {
                return -1;
            }

            string reqBody = "";

            using (var stringWriter = new StringWriter(new StringBuilder()))
            {
                // pass profile fields and values
                var jsonWriter = new JsonTextWriter(stringWriter) { Formatting = Formatting.None };
                JsonWriter writer = jsonWriter;
                writer.WriteStartObject();

                // The body wraps the event in an "audit" object, and activity_code and application
                // are always written inside it.
                writer.WritePropertyName("audit");
                writer.WriteStartObject();

                writer.WritePropertyName("activity_code");
                writer.WriteValue(docHist.activity_code);

                writer.WritePropertyName("application");
                writer.WriteValue(docHist.application);

                if (!string.IsNullOrEmpty(docHist.comments))
                {
                    writer.WritePropertyName("comments");
                    writer.WriteValue(docHist.comments);
                }

                // pages_printed is sent only for print events and duration only for close events;
                // other activities send neither field.
                if (docHist.activity_code == IWDocumentHistoryType.eHistActivityPrint)
                {
                    writer.WritePropertyName("pages_printed");
                    writer.WriteValue(docHist.pages_printed);
                }

                if (docHist.activity_code == IWDocumentHistoryType.eHistActivityClose)
                {
                    writer.WritePropertyName("duration");
                    writer.WriteValue(docHist.duration);
                }

                writer.WriteEndObject();

                writer.WriteEndObject();

                reqBody = stringWriter.ToString();
                jsonWriter.Close();
            }

            // The history path is formatted with the document ID, and the status of the POST sets
            // the return value.
            ExecuteHttpPostRequest(reqUrl + string.Format(REST_DOCUMENT_HISTORY, doc.ID), reqBody, ref strjson);

            Log.TraceExit(
                string.Format("requestUrl : {0}, sendJson : {1}, time : {2} ms, op-id : {3}.",
                reqUrl + string.Format(REST_DOCUMENT_HISTORY, doc.ID), reqBody,
                (DateTime.Now - sTime).TotalMilliseconds, this.m_strOpId), 0);

            // A 200 status returns 0 and anything else returns -1, the same rule the other request
            // methods use.
            return m_iLastHttpReturnCode == 200 ? 0 : -1;
        }
    }
}
