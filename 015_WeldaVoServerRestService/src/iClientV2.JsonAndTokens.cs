/*
 * Builds JSON request bodies and query strings for a document-management REST service, and sends
 * PUT requests that carry an auth token cookie. CreateJsonFromDocObject walks a document profile
 * and uses the Set*Prop helpers so that only attributes holding usable values are emitted. It then
 * adds trustee arrays, audit details and checkout fields, depending on the save disposition and
 * the lock option. The AddQueryStringItem* helpers share a ref string and a ref first-flag, so the
 * first item starts with "?" and later items with "&". ExecuteHttpPutRequest reads the token held
 * in m_strToken and m_dtTokenExpires and refreshes it from response cookies; on a 401 it clears
 * the token, calls Relogin and retries with a rebuilt request.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace WeldaVo.Server.Rest.Service
{
    /// <summary>
    /// Summary description for iClientV2.
    /// </summary>
    public partial class iClientV2 : IiClientV2
    {

        /// <summary>
        /// Returns a compact JSON object with a "doc_profile" sub-object, optional
        /// "user_trustees"/"group_trustees" arrays, an optional "audit" object, the warnings flag
        /// and, when keeping the file checked out, the lock fields. New documents and new drafts
        /// leave out number, version and edit dates, and may carry audit data instead.
        /// </summary>
        private string CreateJsonFromDocObject(IWDocument docprofile, IWEnumSaveDisposition saveDisposition, IWEnumFileLockOption lockOption, bool allowBlankField, string auditComments, string filePath = null)
        {
            // A null profile gives an empty string rather than "{}", so callers can test for no
            // body.
            if (docprofile == null)
            {
                return string.Empty;
            }

            Log.TraceEnter();
            DateTime start = DateTime.Now;

            bool isFileAsPrivate = false;

            // The StringWriter keeps the text; it is read before the JsonWriter is closed at the
            // end.
            StringWriter stringWriter = new StringWriter(new StringBuilder());
            JsonWriter writer = new JsonTextWriter(stringWriter);

            writer.Formatting = Formatting.None;

            writer.WriteStartObject();
            writer.WritePropertyName("doc_profile");
            writer.WriteStartObject();
            // The on-disk length is written only when a path is given and the file exists;
            // otherwise "size" can still come from the profile attribute further down.
            if (filePath != null && File.Exists(filePath))
            {
                FileInfo fInfo = new FileInfo(filePath);
                    // To be compatible with indx 1, Content size should be NOT exceed 2147483647
                writer.WritePropertyName("size");
                writer.WriteValue(fInfo.Length);
            }
            SetStringProp(writer, WSProfileAttributeID.imProfileAuthor, "author", docprofile);
            SetStringProp(writer, WSProfileAttributeID.imProfileClass, "class", docprofile);
            SetStringProp(writer, WSProfileAttributeID.imProfileComment, "comment", docprofile, true);
            SetDateTimeProp(writer, WSProfileAttributeID.imProfileCreateDate, "create_date", docprofile);

            // nindex runs from 1 to 30 across the four loops, so each attribute gets the name
            // custom1 to custom30 in order: 1-20 strings, 21-24 dates, 25-28 booleans, 29-30
            // strings. This relies on each enum range being contiguous.
            int nindex = 1;
            // Custom 1 - 20
            for (WSProfileAttributeID iProfileId = WSProfileAttributeID.imProfileCustom1;
                iProfileId <= WSProfileAttributeID.imProfileCustom20;
                iProfileId++)
            {
                SetStringProp(writer, iProfileId, string.Format("custom{0}", nindex++), docprofile);
            }
            // Custom 21 - 24
            for (WSProfileAttributeID iProfileId = WSProfileAttributeID.imProfileCustom21;
                iProfileId <= WSProfileAttributeID.imProfileCustom24;
                iProfileId++)
            {
                SetDateTimeProp(writer, iProfileId, string.Format("custom{0}", nindex++), docprofile);
            }
            // Custom 25 - 28
            for (WSProfileAttributeID iProfileId = WSProfileAttributeID.imProfileCustom25;
                iProfileId <= WSProfileAttributeID.imProfileCustom28;
                iProfileId++)
            {
                SetBoolProp(writer, iProfileId, string.Format("custom{0}", nindex++), docprofile);
            }
            // Custom 29 - 30
            for (WSProfileAttributeID iProfileId = WSProfileAttributeID.imProfileCustom29;
                iProfileId <= WSProfileAttributeID.imProfileCustom30;
                iProfileId++)
            {
                SetStringProp(writer, iProfileId, string.Format("custom{0}", nindex++), docprofile);
            }
            // Custom 31
            SetStringProp(writer, WSProfileAttributeID.WS_Attr_Custom31, string.Format("custom{0}", 31), docprofile, allowBlankField);

            SetStringProp(writer, WSProfileAttributeID.imProfileDatabase, "database", docprofile);
            SetStringProp(writer, WSProfileAttributeID.imProfileDefaultSecurity, "default_security", docprofile);
            // A profile marked "private" (any case) that also has a "FileAsPrivate" additional
            // property is remembered here, so that empty trustee arrays can be sent when it has no
            // ACLs of its own.
            string strDefaultSecurity = docprofile.DefaultSecurity;
            if (!string.IsNullOrEmpty(strDefaultSecurity)
                && strDefaultSecurity.ToLower() == "private"
                && docprofile.AdditionalProperties.ItemByName("FileAsPrivate") != null)
            {
                isFileAsPrivate = true;
            }
            SetStringProp(writer, WSProfileAttributeID.imProfileName, "name", docprofile);
            // Number and edit dates are sent only when saving over an existing document; the
            // comment below gives the service-side reason.
            if (saveDisposition != IWEnumSaveDisposition.WS_SaveDisposition_NewDoc &&
                saveDisposition != IWEnumSaveDisposition.WS_SaveDisposition_NewDraft)
            {
                // Adding doc numer to the JSON may fail if the NRL is not required but VD is supplied when checking in the document.
                SetStringProp(writer, WSProfileAttributeID.imProfileDocNum, "document_number", docprofile);
                SetDateTimeProp(writer, WSProfileAttributeID.imProfileEditDate, "edit_date", docprofile);
                SetDateTimeProp(writer, WSProfileAttributeID.imProfileEditProfileTime, "edit_profile_date", docprofile);
            }
            SetStringProp(writer, WSProfileAttributeID.imProfileExtension, "extension", docprofile, true);
            SetDateTimeProp(writer, WSProfileAttributeID.imProfileFileCreateDate, "file_create_date", docprofile);
            SetDateTimeProp(writer, WSProfileAttributeID.imProfileFileEditDate, "file_edit_date", docprofile);
            if (docprofile.HasAttachment)
            {
                writer.WritePropertyName("has_attachment");
                writer.WriteValue(true);
            }
            if (!string.IsNullOrEmpty(docprofile.content_type))
            {
                writer.WritePropertyName("content_type");
                writer.WriteValue(docprofile.content_type);
            }
            // The related-documents id, "indexable" and "iwl" are added only for existing
            // documents with a non-empty ID. The two flags are written only when true, never as
            // false.
            if (saveDisposition != IWEnumSaveDisposition.WS_SaveDisposition_NewDoc &&
                saveDisposition != IWEnumSaveDisposition.WS_SaveDisposition_NewDraft)
            {
                if (!string.IsNullOrEmpty(docprofile.ID))
                {
                    writer.WritePropertyName(JSON_FIELD_LABEL_RELATED_DOCUMENTS_ID);
                    writer.WriteValue(docprofile.ID);

                    if (docprofile.Indexable)
                    {
                        writer.WritePropertyName("indexable");
                        writer.WriteValue(true);
                    }

                    if (!string.IsNullOrEmpty(docprofile.IWL))
                    {
                        writer.WritePropertyName("iwl");
                        writer.WriteValue(docprofile.IWL);
                    }
                }
            }
            // This writes the login user into the caller's profile object, a side effect that
            // outlives this call. When no user is logged in, UserID is empty.
            if (string.IsNullOrEmpty(docprofile.Operator))
            {
                docprofile.Operator = UserID;
            }
            SetStringProp(writer, WSProfileAttributeID.imProfileOperator, "operator", docprofile);
            // "size" may already have been written from the file above, and both "sub_class" and
            // "subclass" receive the same attribute, so the receiver sees these names as written
            // here.
            SetStringProp(writer, WSProfileAttributeID.imProfileSize, "size", docprofile, true);
            SetStringProp(writer, WSProfileAttributeID.imProfileSubClass, "sub_class", docprofile);
            SetStringProp(writer, WSProfileAttributeID.imProfileSubClass, "subclass", docprofile);
            SetStringProp(writer, WSProfileAttributeID.imProfileType, "type", docprofile);
            if (saveDisposition != IWEnumSaveDisposition.WS_SaveDisposition_NewDoc &&
                saveDisposition != IWEnumSaveDisposition.WS_SaveDisposition_NewDraft)
            {
                // Adding version to the JSON may fail if the NRL is not required but VD is supplied when checking in the document.
                SetStringProp(writer, WSProfileAttributeID.imProfileVersion, "version", docprofile);
            }
            SetStringProp(writer, WSProfileAttributeID.WS_Attr_Msg_ID, "msg_id", docprofile);
            SetDateTimeProp(writer, WSProfileAttributeID.imProfileEmailSendTime, "sent_date", docprofile);
            // Closes "doc_profile"; everything after this is at the top level of the request.
            writer.WriteEndObject();


            // publish document security
            if (docprofile.documentSecurity != null && docprofile.documentSecurity.Count > 0)
            {
                // Splits the ACLs by type: only an ordinal, case-insensitive "user" goes to users,
                // and every other type, including null, goes to groups.
                WACLs users = new WACLs();
                WACLs groups = new WACLs();
                foreach (WACL acl in docprofile.documentSecurity)
                {
                    if (string.Compare(acl.type, "user", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        users.Add(acl);
                    }
                    else
                    {
                        groups.Add(acl);
                    }
                }
                // Each trustee becomes an object holding its id under the related-documents id
                // label and its access level. An empty list writes no array at all.
                if (users.Count > 0)
                {
                    writer.WritePropertyName("user_trustees");
                    writer.WriteStartArray();
                    foreach (WACL acl in users)
                    {
                        writer.WriteStartObject();

                        // Trustee id
                        writer.WritePropertyName(JSON_FIELD_LABEL_RELATED_DOCUMENTS_ID);
                        writer.WriteValue(acl.id);

                        // Access
                        writer.WritePropertyName("access");
                        writer.WriteValue(acl.access_level);

                        writer.WriteEndObject();
                    }
                    writer.WriteEndArray();
                    // The temporary lists are cleared once written; they are local and not used
                    // again.
                    users.Clear();
                }
                if (groups.Count > 0)
                {
                    writer.WritePropertyName("group_trustees");
                    writer.WriteStartArray();
                    foreach (WACL acl in groups)
                    {
                        writer.WriteStartObject();

                        // Trustee id
                        writer.WritePropertyName(JSON_FIELD_LABEL_RELATED_DOCUMENTS_ID);
                        writer.WriteValue(acl.id);

                        // Access
                        writer.WritePropertyName("access");
                        writer.WriteValue(acl.access_level);

                        writer.WriteEndObject();
                    }
                    writer.WriteEndArray();
                    groups.Clear();
                }
            }
            else if (isFileAsPrivate)
            {
                AddEmptyACLs(writer);
            }



            // publish audit detail
            // The audit info will fail the WS command when saveDisposition is not 1 (NewDoc) or 2 (NewDraft)
            // and also the NRL doesn't require VD to create a new version and installVal is supplied.
            // Hence the publishing is controlled here.
            if (saveDisposition == IWEnumSaveDisposition.WS_SaveDisposition_NewDraft
                || saveDisposition == IWEnumSaveDisposition.WS_SaveDisposition_NewDoc)
            {
                // Audit and reserved number are considered only for new documents and drafts that
                // carry a VirtualID.
                if (!string.IsNullOrEmpty(docprofile.VirtualID))
                {
                    if (saveDisposition == IWEnumSaveDisposition.WS_SaveDisposition_NewDraft)
                    {
                        // Takes the digits after the first "!" in the VirtualID; for "abc!123" the
                        // last group is the capture "123", written as the long 123. The regex has
                        // a one-second match timeout.
                        Regex rg = new Regex("!([0-9]+)", RegexOptions.None, TimeSpan.FromSeconds(1));
                        Match match = rg.Match(docprofile.VirtualID);

                        if (match.Success)
                        {
                            writer.WritePropertyName("reserved_doc_num");
                            writer.WriteValue(Convert.ChangeType(match.Groups[match.Groups.Count - 1].Value, typeof(long)));
                        }
                    }

                    // publish audit
                    // to force the audit to be published in the request when the doc profile object doesn't have the type of checkin required.
                    // e.g.: when WSForceDocVersionCreated(unmanaged case) is enabled, 
                    // .. AND this WSAttrAdditionalInfo value is supplied but not host_audit
                    // .. the audit info is not written into the request.
                    // insert the additional information dictionary key in WSCheckin() function in iwServer project.
                    if (docprofile.AdditionalProperties != null
                        && docprofile.AdditionalProperties.ItemByName(JSON_FIELD_LABEL_RELATED_DOCUMENTS_ID) != null)
                    {
                        writer.WritePropertyName("audit");
                        writer.WriteStartObject();
                        writer.WritePropertyName("activity_code");
                        // A new draft is logged as a check-in activity, and a new document as
                        // WS_HIST_CHECKPIN.
                        if (saveDisposition == IWEnumSaveDisposition.WS_SaveDisposition_NewDraft)
                        {
                            writer.WriteValue(IWDocumentHistoryType.WS_HIST_CHECKIN);
                        }
                        else
                        {
                            writer.WriteValue(IWDocumentHistoryType.WS_HIST_CHECKPIN);
                        }

                        writer.WritePropertyName("application");
                        // The application name is the current process name in upper case, and the
                        // location is this machine's name.
                        writer.WriteValue(Process.GetCurrentProcess().ProcessName.ToUpper());

                        string strHostname = "";
                        strHostname = System.Environment.MachineName;
                        writer.WritePropertyName("location");
                        writer.WriteValue(strHostname);

                        if (!string.IsNullOrEmpty(auditComments))
                        {
                            writer.WritePropertyName(JSON_FIELD_LABEL_RELATED_DOCUMENTS_COMMENTS);
                            writer.WriteValue(auditComments);
                        }
                        writer.WriteEndObject();
                    }
                }
            }

            // Always sent, so the service returns warnings for required and disabled fields.
            writer.WritePropertyName("warnings_for_required_and_disabled_fields");
            writer.WriteValue(true);

            // Lock fields are sent only when keeping the file checked out and some path is known;
            // without a path, keep_locked is not sent at all.
            if (lockOption == IWEnumFileLockOption.WS_FileLock_KeepCheckedOut)
            {
                if (!string.IsNullOrEmpty(docprofile.checkout_path) ||
                    !string.IsNullOrEmpty(docprofile.FilePath))
                {
                    writer.WritePropertyName("keep_locked");
                    writer.WriteValue(true);

                    // Path
                    writer.WritePropertyName("path");

                    // checkout_path wins over FilePath. A temp path has ".tmp" replaced with the
                    // document extension, e.g. "a1.tmp" with extension "docx" becomes "a1.docx".
                    // Replace affects every ".tmp" in the path.
                    if (!string.IsNullOrEmpty(docprofile.checkout_path))
                    {
                        if (FileUtil.IsTempFile(docprofile.checkout_path))
                        {
                            string tempDocFileName = docprofile.checkout_path.Replace(".tmp", "." + docprofile.DocExtension);
                            writer.WriteValue(tempDocFileName);
                        }
                        else
                        {
                            writer.WriteValue(docprofile.checkout_path);
                        }
                    }
                    else if (FileUtil.IsTempFile(docprofile.FilePath))
                    {
                        string tempDocFileName = docprofile.FilePath.Replace(".tmp", "." + docprofile.DocExtension);
                        writer.WriteValue(tempDocFileName);
                    }
                    else
                    {
                        writer.WriteValue(docprofile.FilePath);
                    }

                    // Location
                    if (!string.IsNullOrEmpty(docprofile.checkout_location))
                    {
                        writer.WritePropertyName("location");
                        writer.WriteValue(docprofile.checkout_location);
                    }
                    else
                    {
                        writer.WritePropertyName("location");
                        writer.WriteValue(System.Environment.MachineName);
                    }
                    // Due data
                    if ((docprofile.checkout_due_date != DateTime.MinValue &&
                        docprofile.checkout_due_date != DateTime.MaxValue)
                        && (docprofile.checkout_due_date != SqlDateTime.MinValue)
                        && (docprofile.checkout_due_date != SqlDateTime.MaxValue)
                        && (docprofile.checkout_due_date.Year > 1899))
                    {
                        writer.WritePropertyName("due_date");
                        writer.WriteValue(docprofile.checkout_due_date.ToUTCFormat());
                    }
                    // Checkout date
                    if ((docprofile.checkout_date != DateTime.MinValue &&
                        docprofile.checkout_date != DateTime.MaxValue)
                        && (docprofile.checkout_date != SqlDateTime.MinValue)
                        && (docprofile.checkout_date != SqlDateTime.MaxValue)
                        && (docprofile.checkout_date.Year > 1899))
                    {
                        writer.WritePropertyName("checkout_date");
                        writer.WriteValue(docprofile.checkout_date.ToUTCFormat());
                    }
                    // Checkout comments
                    if (!string.IsNullOrEmpty(docprofile.checkout_comments))
                    {
                        writer.WritePropertyName(JSON_FIELD_LABEL_RELATED_DOCUMENTS_COMMENTS);
                        writer.WriteValue(docprofile.checkout_comments);
                    }
                }
            }

            writer.WriteEndObject();

            // The text is taken before Close, which also closes the underlying StringWriter.
            string strResult = stringWriter.ToString();
            writer.Close();
            Log.TraceExit(string.Format("time : {0} ms.", (DateTime.Now - start).TotalMilliseconds));
            return strResult;
        }

        /// <summary>
        /// Writes both trustee properties as empty arrays; used when a private profile has no ACLs
        /// to send.
        /// </summary>
        protected void AddEmptyACLs(JsonWriter writer)
        {
            writer.WritePropertyName("user_trustees");
            writer.WriteStartArray();
            writer.WriteEndArray();

            writer.WritePropertyName("group_trustees");
            writer.WriteStartArray();
            writer.WriteEndArray();
        }

        #region JSON

        /// <summary>
        /// Writes propname with the attribute in UTC format when it is a DateTime whose date lies
        /// strictly inside the SqlDateTime range. A null attribute writes nothing, and a value of
        /// another type fails the cast and is logged, not thrown. For example, a DateTime.MinValue
        /// placeholder is dropped.
        /// </summary>
        private void SetDateTimeProp(JsonWriter writer, WSProfileAttributeID profid, string propname, IWDocument wdoc)
        {
            if (wdoc.GetAttributeValueByID(profid) != null)
            {
                try
                {
                    DateTime dt = (DateTime)wdoc.GetAttributeValueByID(profid);
                    if (dt.Date != DateTime.MinValue &&
                        dt.Date != DateTime.MaxValue &&
                        dt.Date != SqlDateTime.MinValue &&
                        dt.Date != SqlDateTime.MaxValue &&
                        dt.Date > SqlDateTime.MinValue &&
                        dt.Date < SqlDateTime.MaxValue)
                    {
                        writer.WritePropertyName(propname);
                        writer.WriteValue(dt.ToUTCFormat());
                    }
                }
                catch (Exception e)
                {
                    Log.PublishException(ExceptionType.Error, e, "SetDateTimeProp");
                }
            }
        }

        /// <summary>
        /// Same as the five-argument form with allowBlankField false, so empty values are omitted.
        /// </summary>
        private void SetStringProp(JsonWriter writer, WSProfileAttributeID profid, string propname, IWDocument wdoc)
        {
            SetStringProp(writer, profid, propname, wdoc, false);
        }

        /// <summary>
        /// Writes the attribute's ToString() result when it is non-empty. An empty result is
        /// written as "" only when allowBlankField is true. A null attribute is always skipped.
        /// </summary>
        private void SetStringProp(JsonWriter writer, WSProfileAttributeID profid, string propname, IWDocument wdoc, bool allowBlankField)
        {
            if (wdoc.GetAttributeValueByID(profid) != null)
            {
                string s = wdoc.GetAttributeValueByID(profid).ToString();
                if (!string.IsNullOrEmpty(s))
                {
                    writer.WritePropertyName(propname);
                    writer.WriteValue(s);
                }
                else if (allowBlankField)
                {
                    writer.WritePropertyName(propname);
                    writer.WriteValue("");
                }
            }
        }

        /// <summary>
        /// Writes the attribute unchanged under propname. The Convert.ChangeType call to bool acts
        /// as a check: a value that cannot become a bool throws out of this method, because nothing
        /// here catches it.
        /// </summary>
        private static void SetBoolProp(JsonWriter writer, WSProfileAttributeID profid, string propname, IWDocument wDoc)
        {
            if (wDoc.GetAttributeValueByID(profid) != null)
            {
                object obj = wDoc.GetAttributeValueByID(profid);
                if (obj != null)
                {
                    bool bval = (bool)Convert.ChangeType(obj, typeof(bool));

                    writer.WritePropertyName(propname);
                    writer.WriteValue(obj);
                }
            }
        }

        #endregion

        /// <summary>
        /// Always appends name=true or name=false. With bFirst set, it replaces strQS with
        /// "?name=..." and clears the flag; later calls append "&amp;name=...". For example, ("a",
        /// true) then ("b", false) gives "?a=true&amp;b=false".
        /// </summary>
        private void AddQueryStringItemBool(ref string strQS, ref bool bFirst, string strName, bool bValue)
        {
            if (bValue == false)
            {
                if (bFirst)
                {
                    strQS = "?" + strName + "=false";
                    bFirst = false;
                }
                else
                {
                    strQS += "&" + strName + "=false";
                }
            }
            else
            {
                if (bFirst)
                {
                    strQS = "?" + strName + "=true";
                    bFirst = false;
                }
                else
                {
                    strQS += "&" + strName + "=true";
                }
            }
        }

        /// <summary>
        /// Appends only positive values, so zero and negatives leave strQS and bFirst untouched.
        /// For example, ("top", 5) on an empty query gives "?top=5".
        /// </summary>
        private void AddQueryStringItemLong(ref string strQS, ref bool bFirst, string strName, long lValue)
        {
            if (lValue > 0)
            {
                if (bFirst)
                {
                    strQS = "?" + strName + "=" + lValue;
                    bFirst = false;
                }
                else
                {
                    strQS += "&" + strName + "=" + lValue;
                }
            }
        }

        /// <summary>
        /// Appends only non-empty strings, unencoded, as name=value, following the same first-item
        /// rule.
        /// </summary>
        private void AddQueryStringItemString(ref string strQS, ref bool bFirst, string strName, string strValue)
        {
            if (strValue != null && strValue.Length > 0)
            {
                if (bFirst)
                {
                    strQS = "?" + strName + "=" + strValue;
                    bFirst = false;
                }
                else
                {
                    strQS += "&" + strName + "=" + strValue;
                }
            }
        }

        /// <summary>
        /// Turns a value into comma-separated text and appends it. A List&lt;string&gt; is tried
        /// first, then an ArrayList, then a plain string conversion. A failed conversion throws and
        /// is swallowed, leaving null, so the next form is tried.
        /// </summary>
        private void AddQueryStringItem(ref string strQS, ref bool bFirst, string strName, object aValue)
        {
            if (aValue != null)
            {
                if (strQS == null)
                {
                    strQS = "";
                }

                string strConcatenatedItems = string.Empty;

                // string[] concating.
                List<String> converedList = null;
                try
                {
                    converedList = Convert.ChangeType(aValue, typeof(List<String>)) as List<String>;
                }
                catch
                {
                    // No-Op
                }

                // Joining stops at the first null or empty element, so ["a","b","","c"] gives
                // "a,b" and "c" is dropped.
                if (converedList != null && converedList.Count > 0)
                {
                    for (int i = 0; i < converedList.Count; i++)
                    {
                        string val = converedList[i];

                        if (string.IsNullOrEmpty(val))
                        {
                            break;
                        }

                        if (!string.IsNullOrEmpty(strConcatenatedItems))
                        {
                            strConcatenatedItems += ",";
                        }

                        strConcatenatedItems += val;
                    }
                }
                else
                {
                    // Array List concating.
                    ArrayList converedArrayList = null;
                    try
                    {
                        converedArrayList = Convert.ChangeType(aValue, typeof(ArrayList)) as ArrayList;
                    }
                    catch
                    {
                        // No-Op
                    }

                    if (converedArrayList != null && converedArrayList.Count > 0)
                    {
                        for (int i = 0; i < converedArrayList.Count; i++)
                        {
                            // Non-string ArrayList elements become null through the "as" cast and
                            // end the join at that point.
                            string val = converedArrayList[i] as string;

                            if (string.IsNullOrEmpty(val))
                            {
                                break;
                            }

                            if (!string.IsNullOrEmpty(strConcatenatedItems))
                            {
                                strConcatenatedItems += ",";
                            }

                            strConcatenatedItems += val;
                        }
                    }
                    else
                    {
                        try
                        {
                            strConcatenatedItems = Convert.ChangeType(aValue, typeof(string)) as string;
                        }
                        catch
                        {
                            // No-Op
                        }
                    }
                }

                // A value that converts to nothing still appends "name=" with an empty value.
                if (bFirst)
                {
                    strQS = "?" + strName + "=" + strConcatenatedItems;
                    bFirst = false;
                }
                else
                {
                    strQS += "&" + strName + "=" + strConcatenatedItems;
                }
            }
        }

        /// <summary>
        /// Logs the HTTP status and the error response body, returning 1 when the body was read and
        /// 0 otherwise. A 401 returns 0 without reading the body, because the caller handles it by
        /// logging in again.
        /// </summary>
        private int LogResponseErrorMsg(WebException e)
        {
            if (e == null)
            {
                return 0;
            }

            if (e.Response == null)
            {
                return 0;
            }

            // Assumes the failed response is an HttpWebResponse; a different response type would
            // throw here, outside the try.
            HttpStatusCode responseCode = ((HttpWebResponse)e.Response).StatusCode;

            if (responseCode == HttpStatusCode.Unauthorized)
            { // need to login
                return 0;
            }
            try
            {
                Stream responseStream = e.Response.GetResponseStream();
                if (responseStream != null)
                {
                    using (StreamReader streamReader = new StreamReader(responseStream))
                    {
                        string strResult = streamReader.ReadToEnd();
                        Log.Info(string.Format("({0}) : {1}", responseCode, strResult));
                        return 1;
                    }
                }
            }
            catch
            {

            }

            return 0;
        }


        #region IiXFA members etc
        public string RestUrl
        {
            get { return m_strBaseUrl; }
            set { m_strBaseUrl = value; }
        }

        /// <summary>
        /// Recomputed from RestUrl on every read, so it follows changes to RestUrl.
        /// </summary>
        public string RestHostUrl
        {
            get
            {
                return UrlUtil.GetHostUrl(RestUrl);
            }
        }

        public string ServerUrl { get; set; }

        public string CustomerRestEndPoint
        {
            get
            {
                return _customerRestEndPoint;
            }
            // Normalises to a trailing slash, e.g. "api/v2" becomes "api/v2/". A null or empty
            // value is stored as given.
            set
            {
                if (!string.IsNullOrEmpty(value) && !value.EndsWith("/"))
                {
                    _customerRestEndPoint = value + "/";
                }
                else
                {
                    _customerRestEndPoint = value;
                }
            }
        }

        public object Token
        {
            get { return m_strToken; }
            set { m_strToken = value; }
        }

        public string ExtensionID
        {
            get
            {
                return _extensionID;
            }
            // Write-once: the value is stored only while no extension id is set, and later
            // assignments are ignored.
            set
            {
                if (string.IsNullOrEmpty(_extensionID))
                {
                    _extensionID = value;
                }
            }
        }

        public DateTime TokenExpires
        {
            get { return m_dtTokenExpires; }
            set { m_dtTokenExpires = value; }
        }

        // for Rest, there is no user id, we use the login user.
        public string UserID
        {
            // Comes from LoginUser, and is empty rather than null when no user is logged in.
            get
            {
                var user = LoginUser;
                if (user != null)
                {
                    return user.user_id;
                }

                return string.Empty;
            }
        }

        public string CustomerID
        {
            get { return (_customerID); }
            set { _customerID = value; }
        }

        public IWUser LoginUser { get; set; }

        public int LastHttpStatusCode
        {
            // Set by ExecuteHttpPutRequest; it is 0 when the last failure had no HTTP response.
            get { return (m_iLastHttpReturnCode); }
        }

        public string[] Databases
        {
            get
            {
                // Each read returns a new string array copied from the ArrayList, so changes to it
                // do not reach the stored list.
                if (_aDatabases != null)
                {
                    return (string[])_aDatabases.ToArray(typeof(string));
                }

                return null;
            }
        }

        public string[] FarDatabases
        {
            get
            {
                if (_aFarDatabases != null)
                {
                    return (string[])_aFarDatabases.ToArray(typeof(string));

                }

                return null;
            }
        }

        public IWEnumLoginType LoginType
        {
            get
            {
                return _loginType;
            }
            set
            {
                _loginType = value;
            }
        }

        public string Domain
        {
            get
            {
                return (m_strDomain);
            }
        }

        public int LastErrorCode
        {
            get { return m_lastErrorCode; }
        }

        public string LastError
        {
            get { return m_lastError; }
        }

        public Exception LastException
        {
            get { return _lastE; }
        }
        #endregion



        /// <summary>
        /// add cookie to webrequest.
        /// </summary>
        protected bool AddCookie(WebRequest webRequest, Cookie cookie)
        {
            var httpWebRequest = webRequest as HttpWebRequest;

            if (httpWebRequest == null)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(m_strDomain))
            {
                cookie.Domain = m_strDomain;
            }

            if (httpWebRequest.CookieContainer == null)
            {
                httpWebRequest.CookieContainer = new CookieContainer();
            }

            httpWebRequest.CookieContainer.Add(cookie);

            return true;
        }

        /// <summary>
        /// Use new token to extend session time
        /// </summary>
        public virtual void RefreshToken()
        {
            Relogin();
        }

        /// <summary>
        /// A token counts as present only when its string form is non-empty.
        /// </summary>
        private bool TokenExists()
        {
            return m_strToken != null && !string.IsNullOrEmpty(m_strToken.ToString());
        }

        /// <summary>
        /// Reports true only for an existing token with a known expiry that lies within one minute
        /// of now or in the past. For example, an expiry of 10:00 is already treated as expired at
        /// 9:59:30. An unknown expiry (MinValue) or no token gives false.
        /// </summary>
        public bool TokenExpired()
        {
            var bTokenExpired = false;
            if (TokenExists())
            {
                DateTime current = DateTime.Now;
                var bufferTime = new TimeSpan(0, 0, 1, 0);
                if (m_dtTokenExpires != DateTime.MinValue && current >= (m_dtTokenExpires - bufferTime))
                {
                    // 1 hour may be to much, in some condition like secsml, sp, it may cause 1306 error.
                    // change it to 1 min.
                    bTokenExpired = true;
                }
                else
                {
                    bTokenExpired = false;
                }
            }
            else
            {
                bTokenExpired = false;
            }
            return bTokenExpired;
        }

        #region  restfull

        /// <summary>
        /// Sends strtext as a UTF-8 JSON body and returns the parsed JObject. It returns null for
        /// an empty body, a missing stream or a failure. A 401 clears the token, logs in again and
        /// retries; at most six re-logins are tried before it gives up.
        /// </summary>
        protected internal virtual JObject ExecuteHttpPutRequest(WebRequest request, string strtext, bool logRequestWhenFailed = true)
        {
            Log.TraceEnter();
            DateTime start = DateTime.Now;

            ClearErrorInfo();
            // The retry counter is shared state and is reset per call, so each request gets its
            // own retry budget.
            s_reloginCount = 0;
            while (true)
            {
                // The token cookie is added again on each pass, because a retried request is a new
                // object without the old cookie.
                if (TokenExists())
                {
                    AddCookie(request, new Cookie(REST_X_AUTH_TOKEN, m_strToken?.ToString()));
                }
                string strResult = "";
                byte[] byteData = UTF8Encoding.UTF8.GetBytes(strtext);
                request.ContentType = CONTENT_TYPE_APPLICATION_JSON;
                request.ContentLength = byteData.Length;
                // OP-ID is added on every pass; RecreateRequest leaves it out of the copied
                // headers so a retry does not carry it twice.
                request.Headers.Add("OP-ID: " + m_strOpId);
                try
                {
                    using (Stream postStream = request.GetRequestStream())
                    {
                        // Send the data.
                        postStream.Write(byteData, 0, byteData.Length);
                    }

                    using (WebResponse webResponse = request.GetResponse())
                    using (Stream responseStream = webResponse.GetResponseStream())
                    {
                        // A new token in the response cookies replaces the stored token and expiry
                        // before the body is read.
                        GetTokenFromCookie(webResponse);

                        if (responseStream == null)
                        {
                            Log.TraceExit("GetResponseStream is null.");
                            return null;
                        }

                        using (StreamReader streamReader = new StreamReader(responseStream))
                        {
                            strResult = streamReader.ReadToEnd();
                        }

                        m_iLastHttpReturnCode = (int)((HttpWebResponse)webResponse).StatusCode;

                        // The body must be a JSON object; an empty body yields null, and a JSON
                        // array or other value makes JObject.Parse throw.
                        var result = !string.IsNullOrEmpty(strResult) ? JObject.Parse(strResult) : null;
                        Log.Debug(string.Format("time : {0} ms.", (DateTime.Now - start).TotalMilliseconds));
                        Log.TraceExit("return : " + JsonConvert.SerializeObject(result, Formatting.Indented));
                        return result;
                    }
                }
                catch (WebException e)
                {
                    _lastE = e;
                    // The request body is left out of the log when logRequestWhenFailed is false.
                    Log.PublishException(ExceptionType.Error, e, string.Format("Put request {0}", logRequestWhenFailed ? strtext : ""));
                    LogResponseErrorMsg(e);

                    m_iLastHttpReturnCode = e.Response != null ? (int)((HttpWebResponse)e.Response).StatusCode : 0;
                    m_lastError = e.Message;

                    if (m_iLastHttpReturnCode == (int)HttpStatusCode.Unauthorized)
                    {
                        // Aborting, clearing the token and resetting the login type happen before
                        // Relogin, so the relogin starts from a logged-out state.
                        request.Abort();
                        m_strToken = null;
                        _loginType = IWEnumLoginType.IWLOGIN_TYPE_UNKNOWN;

                        // The counter goes 0 to 5 before this check stops the loop, so the seventh
                        // 401 in one call ends it.
                        if (s_reloginCount > 5)
                        {
                            s_reloginCount = 0;
                            break;
                        }

                        s_reloginCount++;
                        Relogin();

                        // A failed relogin leaves the token null, and the loop then breaks with no
                        // result.
                        if (m_strToken != null)
                        {
                            // The aborted request cannot be sent again, so a new one is built.
                            request = RecreateRequest(request);
                            // continue loop
                            continue;
                        }
                    }
                    // Any other web failure ends the loop at once without retrying; exceptions
                    // other than WebException are not caught here.
                    break;
                }
            }

            Log.TraceExit(string.Format("no result : url : {0}, time : {1} ms.", strtext, (DateTime.Now - start).TotalMilliseconds));
            return null;
        }

        /// <summary>
        /// Copies the URI, method and HttpWebRequest settings into a new request. Restricted
        /// headers such as Content-Type and Content-Length cannot be set through Headers, so they
        /// are skipped here; the put loop sets them again. Cookie and OP-ID are also skipped,
        /// because the loop adds them anew.
        /// </summary>
        private static WebRequest RecreateRequest(WebRequest request)
        {
            WebRequest newRequest = WebRequest.Create(request.RequestUri);
            newRequest.Method = request.Method;
            HttpWebRequest oldHttp = request as HttpWebRequest;
            HttpWebRequest newHttp = newRequest as HttpWebRequest;
            if (oldHttp != null && newHttp != null)
            {
                newHttp.Timeout = oldHttp.Timeout;
                newHttp.Credentials = oldHttp.Credentials;
                newHttp.PreAuthenticate = oldHttp.PreAuthenticate;
                newHttp.Proxy = oldHttp.Proxy;
                newHttp.Accept = oldHttp.Accept;
                newHttp.UserAgent = oldHttp.UserAgent;
            }
            foreach (string name in request.Headers.AllKeys)
            {
                if (!WebHeaderCollection.IsRestricted(name)
                    && !string.Equals(name, "OP-ID", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(name, "Cookie", StringComparison.OrdinalIgnoreCase))
                {
                    newRequest.Headers[name] = request.Headers[name];
                }
            }
            return newRequest;
        }

        /// <summary>
        /// Updates the stored token and expiry only when the cookie filled in by fixCookies has the
        /// auth-token name; any other cookie leaves the token as it was.
        /// </summary>
        private void GetTokenFromCookie(WebResponse response)
        {
            // Assumes an HTTP response; the cast throws for any other WebResponse.
            HttpWebResponse miniWebRes = (HttpWebResponse)response;
            Cookie ncookie = new Cookie();
            // Get Login token from cookie
            fixCookies(miniWebRes, ref ncookie);
            if (ncookie.Name == REST_X_AUTH_TOKEN)
            {
                m_strToken = ncookie.Value;
                m_dtTokenExpires = ncookie.Expires;
            }
        }


        #endregion


    }
}
