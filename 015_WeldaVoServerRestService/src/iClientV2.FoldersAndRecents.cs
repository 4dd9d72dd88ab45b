/*
 * Builds request URLs for a V2 REST API from a customer endpoint and a library (database) name,
 * sends GET requests for folders, folder paths, search results, recent items, favorites and
 * matters, and turns the JSON replies into object collections, paths or dictionaries. Every public
 * method first checks TokenExists and gives up without a token. It then picks a base URL through
 * one of the GetV2URL helpers and calls ExecuteHttpGetRequest, which also fills the caller's ref
 * JSON string. Shared state read here includes CustomerRestEndPoint, m_strPreferredDatabase,
 * _aDatabases, UserID and m_strOpId, plus LastErrorCode and LastHttpStatusCode, which some methods
 * turn into their return code.
 */
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace WeldaVo.Server.Rest.Service
{
    public partial class iClientV2 : IiClientV2
    {
        /// <summary>
        /// Resolves the library an object lives in and returns its library-scoped base URL. It
        /// returns empty for a null object or an empty ID, and also when no library name can be
        /// found. Documents, folders and emails carry their own Database. For any other type, or
        /// when that value is empty, the object is completed from its ID by WIDManager before
        /// Database is read again. The ref call replaces only this method's parameter, because wObj
        /// was passed by value, so the caller's reference is unchanged.
        /// </summary>
        private string GetV2URL(IWObject wObj)
        {
            String v2URL = string.Empty;
            // Checks the ID as well as the object, because an object without an ID cannot be
            // looked up through WIDManager below.
            if (wObj == null || string.IsNullOrEmpty(wObj.ID))
            {
                Log.Info("return: empty, reason: missing IWObject.");
                return v2URL;
            }

            string database = string.Empty;

            if (wObj is IWDocument)
            {
                database = ((IWDocument)wObj).Database;
            }
            else if (wObj is IWFolder)
            {
                database = ((IWFolder)wObj).Database;
            }
            else if (wObj is IWEmail)
            {
                database = ((IWEmail)wObj).Database;
            }

            // Fallback for unknown types and for typed objects with a blank Database.
            // GetPartialObjectInfoFromID may swap wObj for a new instance, so Database is read
            // from wObj only after the call.
            if (string.IsNullOrEmpty(database))
            {
                WIDManager.GetPartialObjectInfoFromID(ref wObj);
                database = wObj.Database;
            }

            // If the database is still empty here, the string overload returns an empty string.
            // Callers treat that as "no URL" and return -1.
            return GetV2URL(database);
        }

        /// <summary>
        /// Produces "{endpoint}libraries/{database}/". An empty or null database gives an empty
        /// string rather than a URL with a blank segment.
        /// </summary>
        private string GetV2URL(string database)
        {
            if (string.IsNullOrEmpty(database))
            {
                return string.Empty;
            }

            // No separator is inserted before "libraries", so CustomerRestEndPoint must already
            // end in '/'. Example: endpoint "E/" with database "DB1" gives "E/libraries/DB1/".
            // Request paths are appended directly after the trailing slash.
            return string.Format("{0}libraries/{1}/", CustomerRestEndPoint, database);
        }

        /// <summary>
        /// get customer rest api end point, in my DMS
        /// </summary>
        /// <returns></returns>
        private string GetV2URL()
        {
            // Uses the preferred library. When m_strPreferredDatabase is empty, the result is an
            // empty string, and callers that do not check it will request a bare relative path.
            return GetV2URL(m_strPreferredDatabase);
        }

        /// <summary>
        /// get the users level api end point
        /// </summary>
        /// <param name="database"></param>
        /// <returns></returns>
        private string GetV2UserURL(string database)
        {
            // Same empty-database rule as GetV2URL(string): no library gives no URL.
            if (string.IsNullOrEmpty(database))
            {
                return string.Empty;
            }

            // Adds the current user below the library. Example: endpoint "E/", database "DB1" and
            // UserID "U1" give "E/libraries/DB1/users/U1/". Only GetMyMatters uses this user-level
            // form.
            return CustomerRestEndPoint + "libraries/" + database + "/users/" + UserID + "/";
        }

        #region Folder

        /// <summary>
        /// Get Folder
        /// </summary>
        /// <param name="idObj"></param>
        /// <param name="sourceTag"></param>
        /// <param name="fld"></param>
        /// <param name="strJson"></param>
        /// <returns></returns>
        public int GetDmsFolder(IWObject idObj, string sourceTag, out IWFolder fld, ref String strJson)
        {
            // Fetches one folder by the ID of idObj and builds fld from the reply's data field. It
            // returns -1 only when there is no token or no library URL can be derived. Every other
            // outcome returns 0, including an HTTP failure, an empty reply or a thrown exception.
            // Callers must therefore test fld for null rather than trust the return code. This is
            // the only method in this file that wraps its request and parsing in try/catch.
            Log.TraceEnter(TraceDataFlag.Internal);
            DateTime startTime = DateTime.Now;

            // The out parameter is cleared first so it is assigned on every return path, including
            // the early -1 returns.
            fld = null;
            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason: no connection", TraceDataFlag.Internal);
                return -1;
            }

            String v2URL = GetV2URL(idObj);
            if (string.IsNullOrEmpty(v2URL))
            {
                return -1;
            }

            JObject json = null;
            try
            {
                // The folder ID is substituted into the REST_GET_FOLDER template, and the result
                // is appended to the library URL derived from the same object.
                string requestUrl = v2URL + string.Format(REST_GET_FOLDER, idObj.ID);
                json = ExecuteHttpGetRequest(requestUrl, ref strJson, sourceTag);
                // HasValues is false for an empty object, so a reply of {} leaves fld null without
                // touching the data field.
                if (json != null && json.HasValues)
                {
                    // The folder record sits under the data field, not at the top level of the
                    // reply. CreateFolderObjectFromJToken receives that subtree.
                    JToken jt_folder = json[JSON_FIELD_LABEL_DATA];
                    fld = CreateFolderObjectFromJToken(jt_folder);
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. The exception is swallowed and the method still
                // returns 0 with fld possibly null.
                Log.Error(ex.Message);
            }

            // The trace rebuilds the request URL instead of reusing requestUrl, because requestUrl
            // is scoped to the try block.
            Log.TraceExit(string.Format("requestUrl : {0}, time : {1} ms, op-id : {2}.",
                v2URL + string.Format(REST_GET_FOLDER, idObj.ID),
                (DateTime.Now - startTime).TotalMilliseconds,
                m_strOpId));

            return 0;
        }

        /// <summary>
        /// Get Folder children
        /// </summary>
        /// <param name="idObj"></param>
        /// <param name="limit"></param>
        /// <param name="objlist"></param>
        /// <param name="strjson"></param>
        /// <param name="exclude_docs"></param>
        /// <returns></returns>
        public int GetFolderChildren(IWObject idObj, uint limit, out IWObjects objlist, ref String strjson,bool exclude_docs = false)
        {
            // Lists the children of the folder identified by idObj. limit 0 asks for the
            // unrestricted children endpoint, and any positive value selects the limited template.
            // exclude_docs is forwarded to the server as a query value. The result list comes from
            // Convert2IWObjects, and the method returns 0 whenever a token and a library URL
            // exist, whatever the HTTP result.
            Log.TraceEnter(TraceDataFlag.Internal);
            DateTime startTime = DateTime.Now;

            objlist = null;
            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason: no connection", TraceDataFlag.Internal);
                return -1;
            }

            String v2URL = GetV2URL(idObj);
            if (string.IsNullOrEmpty(v2URL))
            {
                return -1;
            }

            if (0 > limit)
            {
                Log.TraceExit("return : -1, reason: invalid limit", TraceDataFlag.Internal);
                return -1;
            }

            string requestUrlSub = string.Empty;
            // Chooses between two URL templates. Example: ID "F1", limit 20 and exclude_docs true
            // format the limited template with ("F1", 20, "true"). With limit 0, only ("F1",
            // "true") go into the unlimited template.
            if (limit > 0)
            {
                // bool.ToString gives "True" or "False", so it is lower-cased to produce the
                // "true" or "false" text the query expects.
                requestUrlSub = string.Format(REST_FOLDERS_CHILDREN_WITH_LIMIT, idObj.ID, limit, exclude_docs.ToString().ToLowerInvariant());
            }
            else
            {
                requestUrlSub = string.Format(REST_FOLDERS_CHILDREN, idObj.ID, exclude_docs.ToString().ToLowerInvariant());
            }

            JObject json = ExecuteHttpGetRequest(v2URL + requestUrlSub, ref strjson);
            // Convert2IWObjects does the JSON-to-list conversion, so this method does no parsing
            // of its own.
            objlist = Convert2IWObjects(json);

            Log.TraceExit(string.Format("requestUrl : {0}, time : {1} ms, op-id : {2}.",
                v2URL + requestUrlSub,
                (DateTime.Now - startTime).TotalMilliseconds,
                m_strOpId));

            return 0;

        }

        /// <summary>
        /// Get Edit screen domain and field mapping for each field
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public int GetVisibleFields(out string json)
        {
            // Fetches the field layout for the "edit_document" screen of the preferred library, as
            // raw JSON in the out string. The parsed JObject returned by the request is discarded.
            // Success means only that the request left the JSON string non-empty.
            Log.TraceEnter(TraceDataFlag.Internal);
            json = String.Empty;
            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason: no connection", TraceDataFlag.Internal);
                return -1;
            }

            String v2URL = GetV2URL();
            // json starts as String.Empty and is passed by ref, so an unchanged empty string after
            // the call is what turns into -1 below.
            ExecuteHttpGetRequest(v2URL + string.Format(REST_GET_VISIBLE_FIELDS, "edit_document"), ref json);
            Log.TraceExit();
            return json != string.Empty ? 0 : -1;
        }

        /// <summary>
        ///  Get the document editable custom fields From Customer thru V2 API.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public int GetEditableFields(out string json)
        {
            // Same pattern as GetVisibleFields, but for the editable custom fields of the
            // preferred library. It returns 0 only when the request wrote some text into json.
            Log.TraceEnter(TraceDataFlag.Internal);
            json = String.Empty;
            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason: no connection", TraceDataFlag.Internal);
                return -1;
            }

            String v2URL = GetV2URL();
            ExecuteHttpGetRequest(v2URL + REST_GET_EDITABLE_FIELDS, ref json);
            Log.TraceExit();
            return json != string.Empty ? 0 : -1;
        }

        /// <summary>
        /// Folder Search
        /// </summary>
        /// <param name="wsParams"></param>
        /// <param name="database"></param>
        /// <param name="objlist"></param>
        /// <param name="iTotalCount"></param>
        /// <param name="strjson"></param>
        /// <returns></returns>
        public int FolderSearch(IWFolderSearchParameters wsParams, String database, out IWObjects objlist, out int iTotalCount, ref string strjson)
        {
            // Searches folders by the given search parameters. A single library name scopes the
            // URL to that library. An empty name, or a comma-separated list, uses the customer
            // endpoint and passes the libraries as a query item instead. Only items whose wstype
            // is "folder" or "folder_shortcut" are returned. iTotalCount is filled only when the
            // total parameter was exactly "true". The method returns 0 after a token check,
            // whether or not the request succeeded.
            objlist = null;
            iTotalCount = 0;
            Log.TraceEnter(TraceDataFlag.Internal);
            DateTime startTime = DateTime.Now;

            bool isTotal = false;
            objlist = null;
            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason: no connection", TraceDataFlag.Internal);
                return -1;
            }

            String v2URL = string.Empty;
            // Example: "DB1" gives "E/libraries/DB1/" with no libraries item. "DB1,DB2" and ""
            // both use "E/", with the libraries item set further down.
            if (string.IsNullOrEmpty(database) || database.Contains(","))
            {
                v2URL = CustomerRestEndPoint;
            }
            else
            {
                v2URL = GetV2URL(database);
            }

            WQueryBuilder queryBuilder = new WQueryBuilder();
            // Each known attribute is copied under its query key. Attributes not listed in the
            // switch fall to default and add nothing to the query.
            foreach (IWFolderSearchParameter wsParam in wsParams)
            {
                WFolderSearchAttributeID attrib = wsParam.Attribute;
                switch (attrib)
                {
                    /// anywhere
                    case WFolderSearchAttributeID.wscSearchAttributeAnywhere:
                        queryBuilder["anywhere"] = wsParam.Value;
                        break;
                    /// email
                    case WFolderSearchAttributeID.wscSearchAttributeEmail:
                        queryBuilder["email"] = wsParam.Value;
                        break;
                    /// limit
                    case WFolderSearchAttributeID.wscSearchAttributeLimit:
                        queryBuilder["limit"] = wsParam.Value;
                        break;
                    /// name
                    case WFolderSearchAttributeID.wscSearchAttributeName:
                        queryBuilder["name"] = wsParam.Value;
                        break;
                    /// offset
                    case WFolderSearchAttributeID.wscSearchAttributeOffset:
                        queryBuilder["offset"] = wsParam.Value;
                        break;
                    case WFolderSearchAttributeID.wscSearchAttributeSubtype:
                        queryBuilder["subtype"] = wsParam.Value;
                        break;
                    case WFolderSearchAttributeID.wscSearchAttributeTotal:
                        queryBuilder["total"] = wsParam.Value;
                        // The comparison is ordinal and case-sensitive, so "True" still sends the
                        // total item but does not set isTotal. In that case total_count is not
                        // read.
                        if (wsParam.Value == "true")
                        {
                            isTotal = true;
                        }
                        break;
                    /// object type(folder/tab/batch...)
                    case WFolderSearchAttributeID.wscSearchAttributeType:
                        queryBuilder["type"] = wsParam.Value;
                        break;
                    default:
                        break;
                }
            }

            /// if database list is empty, use preferred one.
            if (string.IsNullOrEmpty(database))
            {
                // With no library given, the search still runs against the customer endpoint but
                // is limited to the preferred library through the libraries item.
                queryBuilder[REST_LIBRARIES] = m_strPreferredDatabase;
            }
            else if (database.Contains(","))
            {
                /// separated library names by comma.
                queryBuilder[REST_LIBRARIES] = database;
            }

            // The query builder's text is appended directly after REST_FOLDERS_SEARCH, so the
            // request path and the query join here with no extra separator.
            JObject json = ExecuteHttpGetRequest(v2URL + REST_FOLDERS_SEARCH + queryBuilder.ToString(), ref strjson);
            JToken folders = null;

            if (json != null && json.HasValues)
            {
                folders = json[JSON_FIELD_LABEL_DATA];
            }

            // folders can only be non-null when json was non-null and had values. That makes
            // reading total_count from json inside this block safe from a null reference.
            if (folders != null && folders.HasValues)
            {
                WObjects objectAList = new WObjects();

                if (isTotal)
                {
                    iTotalCount = json.Value<int>("total_count");
                }
                // Items are kept in reply order. A null result from either factory is dropped, and
                // any other wstype is skipped, so objlist can be shorter than the data array.
                foreach (JToken jt_folder in folders.Children())
                {
                    if (jt_folder["wstype"].ToString() == "folder")
                    {
                        IWFolder fld = CreateFolderObjectFromJToken(jt_folder);
                        if (fld != null)
                        {
                            objectAList.AddItem(fld);
                        }
                    }
                    else if (jt_folder["wstype"].ToString() == "folder_shortcut")
                    {
                        IWFolder fld = CreateFolderShortcutObjectFromJToken(jt_folder);
                        if (fld != null)
                        {
                            objectAList.AddItem(fld);
                        }
                    }
                }

                // objlist stays null when the reply had no data. A non-empty data array whose
                // items are all filtered out still yields an empty, non-null list.
                objlist = objectAList;
            }

            Log.TraceExit(string.Format("requestUrl : {0}, time : {1} ms, op-id : {2}.",
                v2URL + REST_FOLDERS_SEARCH + queryBuilder.ToString(),
                (DateTime.Now - startTime).TotalMilliseconds,
                m_strOpId));
            return 0;
        }

        /// <summary>
        ///  Get Workspace Path
        /// </summary>
        /// <param name="idObj"></param>
        /// <param name="strPath"></param>
        /// <param name="strJson"></param>
        /// <returns></returns>
        public int GetDmsFolderPath(IWObject idObj, String sourceTag, out String strPath, ref String strJson)
        {
            // Asks the server for the chain of entries leading to the folder and joins their names
            // into a backslash-prefixed path. Example: entries named "A" then "B" give "\A\B". An
            // entry without a name adds a bare "\". strPath stays null when the reply has no data.
            // The return code is 0 once a token and a library URL exist.
            Log.TraceEnter(TraceDataFlag.Internal);
            DateTime startTime = DateTime.Now;

            strPath = null;
            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason : no connection", TraceDataFlag.Internal);
                return -1;
            }

            String v2URL = GetV2URL(idObj);
            if (string.IsNullOrEmpty(v2URL))
            {
                return -1;
            }

            string requestUrl = v2URL + string.Format(REST_GET_FOLDER_PATH, idObj.ID);
            JObject json = ExecuteHttpGetRequest(requestUrl, ref strJson, sourceTag);
            if (json != null && json.HasValues)
            {
                JToken jt_folder = json[JSON_FIELD_LABEL_DATA];
                if (jt_folder != null && jt_folder.HasValues)
                {
                    System.Text.StringBuilder sbPath = new System.Text.StringBuilder();
                    // Entries are joined in the order the server lists them, so the path order
                    // depends entirely on the reply order.
                    foreach (JToken f in jt_folder.Children())
                    {
                        sbPath.Append("\\");
                        sbPath.Append(f["name"]?.ToString());
                    }

                    strPath = sbPath.ToString();
                }
            }

            Log.TraceExit(string.Format("requestUrl : {0}, time : {1} ms, op-id : {2}.",
              v2URL + string.Format(REST_GET_FOLDER_PATH, idObj.ID),
              (DateTime.Now - startTime).TotalMilliseconds,
              m_strOpId));
            return 0;
        }

        /// <summary>
        /// Get WS and path based on incoming item object
        /// </summary>
        /// <param name="idObj"></param>
        /// <param name="strPath"></param>
        /// <param name="rootWorkspace"></param>
        /// <param name="strJson"></param>
        /// <returns></returns>
        public int GetDmsFolderWorkspace(IWObject idObj, String sourceTag, out String strPath, out IWWorkspace rootWorkspace, ref String strJson)
        {
            // Issues the same path request as GetDmsFolderPath and builds the same path string. In
            // the same pass, it also picks a root workspace from the path entries. When no entry
            // qualifies, rootWorkspace stays null while strPath may still be set.
            Log.TraceEnter(TraceDataFlag.Internal);
            DateTime startTime = DateTime.Now;

            strPath = null;
            rootWorkspace = null;
            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason : no connection", TraceDataFlag.Internal);
                return -1;
            }

            String v2URL = GetV2URL(idObj);
            if (string.IsNullOrEmpty(v2URL))
            {
                return -1;
            }

            string requestUrl = v2URL + string.Format(REST_GET_FOLDER_PATH, idObj.ID);
            JObject json = ExecuteHttpGetRequest(requestUrl, ref strJson, sourceTag);
            if (json != null && json.HasValues)
            {
                JToken jt_folder = json[JSON_FIELD_LABEL_DATA];
                if (jt_folder != null && jt_folder.HasValues)
                {
                    System.Text.StringBuilder sbPath = new System.Text.StringBuilder();
                    foreach (JToken f in jt_folder.Children())
                    {
                        // A path entry becomes the root workspace when it is a workspace, or a
                        // folder with a non-empty parent_id. The entries are visited in order and
                        // only the first match is kept, so the first matching entry in the path
                        // wins.
                        if (rootWorkspace == null &&
                            (f["wstype"]?.ToString() == "workspace" ||
                            (f["wstype"]?.ToString() == "folder" && !string.IsNullOrEmpty(f["parent_id"]?.ToString()))))
                            {
                                // The workspace is built from the entry's full JSON text together
                                // with ServerUrl, so every field of that path entry is passed to
                                // WWorkspace.
                                rootWorkspace = new WWorkspace(f.ToString(), ServerUrl);
                            }

                        sbPath.Append("\\");
                        sbPath.Append(f["name"]?.ToString());
                    }

                    strPath = sbPath.ToString();
                }
            }

            Log.TraceExit(string.Format("requestUrl : {0}, time : {1} ms, op-id : {2}.",
              v2URL + string.Format(REST_GET_FOLDER_PATH, idObj.ID),
              (DateTime.Now - startTime).TotalMilliseconds,
              m_strOpId));
            return 0;
        }

        /// <summary>
        /// Get Folder Name Value Pairs
        /// </summary>
        /// <param name="idObj"></param>
        /// <param name="namevalues"></param>
        /// <param name="strjson"></param>
        /// <returns></returns>
        public int GetFolderNameValuePairs(IWObject idObj, out Dictionary<string, string> namevalues, ref string strjson)
        {
            // Reads a folder's name/value properties into a dictionary. The dictionary is created
            // before the token check, so callers always receive a non-null instance, even on -1.
            // Empty or missing data leaves it empty. The return code is 0 once a token and a
            // library URL exist.
            Log.TraceEnter(TraceDataFlag.Internal);
            DateTime startTime = DateTime.Now;

            namevalues = new Dictionary<string, string>();
            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason : no connection", TraceDataFlag.Internal);
                return -1;
            }

            String v2URL = GetV2URL(idObj);
            if (string.IsNullOrEmpty(v2URL))
            {
                return -1;
            }

            JObject json = ExecuteHttpGetRequest(v2URL + string.Format(REST_GET_FOLDER_NAME_VALUE_PAIRS, idObj.ID), ref strjson);
            if (json != null && json.HasValues)
            {
                JToken nameValues = json[JSON_FIELD_LABEL_DATA];
                if (nameValues != null && nameValues.HasValues)
                {
                    // Each child of the data field is cast to JProperty, so data must be a JSON
                    // object, not an array. Values go through JToken.ToString: a string value
                    // appears without quotes, while a nested object or array appears as its JSON
                    // text.
                    foreach (JProperty nameValue in nameValues)
                    {
                        namevalues.Add(nameValue.Name, nameValue.Value.ToString());
                    }
                }
            }

            Log.TraceExit(string.Format("requestUrl : {0}, time : {1} ms, op-id : {2}.",
              v2URL + string.Format(REST_GET_FOLDER_NAME_VALUE_PAIRS, idObj.ID),
              (DateTime.Now - startTime).TotalMilliseconds,
              m_strOpId));

            return 0;
        }

        public int GetRecentFolders(long since_days, long limit, long offset, bool bTotal, string database, out IWObjects fls, out int iTotalCount, ref string strjson)
        {
            // Lists recently used folders across the libraries held in _aDatabases. The result and
            // count follow the same rules as the other recent-item methods: total_count from the
            // reply when bTotal is set, otherwise the size of the converted list. The return code
            // reflects the request, which is 0 only when LastErrorCode is 0 and LastHttpStatusCode
            // is 200.
            Log.TraceEnter(TraceDataFlag.Internal);
            DateTime startTime = DateTime.Now;
            fls = null;
            iTotalCount = 0;

            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason : no connection", TraceDataFlag.Internal);
                return -1;
            }

            // A zero or negative limit becomes 500, so the server is never asked for an unbounded
            // or negative page.
            if (limit <= 0)
            {
                limit = 500;
            }

            // get all the folder list
            string queryString = "";
            // bFirst is shared by every helper call. As in BuildRecentDocumentsQueryString, it
            // records whether an item has been written yet, so that only the first one opens the
            // query.
            bool bFirst = true;

            // add new parmeter 
            AddQueryStringItemString(ref queryString, ref bFirst, REST_LIBRARIES, string.Join(",", _aDatabases.ToArray()));
            // Items are appended in a fixed order after libraries, which is the comma-joined
            // _aDatabases list. Example: ["DB1","DB2"], 7 days, limit 500, offset 0 and total
            // false produce libraries, since_days, limit, offset and total in that order.
            AddQueryStringItemLong(ref queryString, ref bFirst, "since_days", since_days);
            AddQueryStringItemLong(ref queryString, ref bFirst, "limit", limit);
            AddQueryStringItemLong(ref queryString, ref bFirst, "offset", offset);
            AddQueryStringItemBool(ref queryString, ref bFirst, "total", bTotal);

            JObject jtoken = ExecuteHttpGetRequest(CustomerRestEndPoint + REST_FOLDERS_RECENT + queryString, ref strjson);
            fls = Convert2IWObjects(jtoken);
            if (bTotal)
            {
                // A null reply gives a count of 0. Otherwise total_count is read from the top
                // level of the reply, not from the data field.
                iTotalCount = jtoken != null ? jtoken.Value<int>("total_count") : 0;
            }
            else
            {
                iTotalCount = fls?.Count ?? 0;
            }

            Log.TraceExit(string.Format("requestUrl : {0}, time : {1} ms, op-id : {2}.",
                CustomerRestEndPoint + REST_FOLDERS_RECENT + queryString,
                (DateTime.Now - startTime).TotalMilliseconds,
                m_strOpId));
            // The status is read from state left by the request rather than from the parsed reply,
            // so a 200 with an empty list still returns 0.
            return (LastErrorCode == 0 && LastHttpStatusCode == 200) ? 0 : -1;
        }
        #endregion

        public int GetRecentDocuments(long types, long since_days, long limit, long offset, bool bTotal, List<string> fileTypes, string database, out IWObjects docs, out int iTotal, ref string strjson)
        {
            // Library-scoped recent documents. This overload validates its inputs before checking
            // the token. An empty database, or types above 127, set m_lastErrorCode to -1 and
            // store the exception message in m_lastError, then return -1 without sending a
            // request. 127 is the value BuildRecentDocumentsQueryString treats as all activity
            // types, and 0 is widened to it there.
            Log.TraceEnter(TraceDataFlag.Internal);
            DateTime startTime = DateTime.Now;

            docs = null;
            iTotal = 0;

            if (string.IsNullOrEmpty(database))
            {
                m_lastErrorCode = -1;
                // Only the exception's Message is kept. The exception object is never thrown.
                m_lastError = new ArgumentException("the datbase cannot be null or empty", nameof(database)).Message;
                Log.TraceExit("return : -1, reason : " + m_lastError, TraceDataFlag.Internal);
                return -1;
            }

            if (types > 127)
            {
                m_lastErrorCode = -1;
                m_lastError = new ArgumentOutOfRangeException(nameof(types)).Message;
                Log.TraceExit("return : -1, reason : " + m_lastError, TraceDataFlag.Internal);
                return -1;
            }

            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason : no connection", TraceDataFlag.Internal);
                return -1;
            }

            if (limit <= 0)
            {
                limit = 500;
            }

            string v2URL = GetV2URL(database);

            // The long is cast to the flags enum without further checks once the 127 ceiling
            // passed. BuildRecentDocumentsQueryString then builds the activity list from it.
            string requestUrlSub = BuildRecentDocumentsQueryString((WSRecentDocumentTypes)types, since_days, limit, offset, bTotal, fileTypes);

            // "recent-documents" is appended to the library URL ending in '/', and the query
            // string starts with '?' or is empty.
            JObject json = ExecuteHttpGetRequest(v2URL + "recent-documents" + requestUrlSub, ref strjson);

            docs = Convert2IWObjects(json);
            if (bTotal)
            {
                iTotal = json != null ? json.Value<int>("total_count") : 0;
            }
            else
            {
                iTotal = docs?.Count ?? 0;
            }

            Log.TraceExit(string.Format("requestUrl : {0}, time : {1} ms, op-id : {2}.",
                v2URL + "recent-documents" + requestUrlSub,
                (DateTime.Now - startTime).TotalMilliseconds,
                m_strOpId));

            return (LastErrorCode == 0 && LastHttpStatusCode == 200) ? 0 : -1;
        }

        /// <summary>
        ///  Get Recent Documents from Customer thru V2 API.
        /// </summary>
        /// <param name="types"></param>
        /// <param name="since_days"></param>
        /// <param name="limit"></param>
        /// <param name="offset"></param>
        /// <param name="bTotal"></param>
        /// <param name="fileTypes"></param>
        /// <param name="docs"></param>
        /// <param name="iTotalCount"></param>
        /// <param name="strjson"></param>
        public void GetRecentDocuments(WSRecentDocumentTypes types, long since_days, long limit, long offset, bool bTotal, List<string> fileTypes,
                                       out IWObjects docs, out int iTotalCount, ref string strjson)
        {
            // Customer-wide variant with no library argument and no return value. A missing token
            // sets m_lastErrorCode to -1 and m_lastError before returning. Callers must therefore
            // inspect the error state, and docs, to tell failure from an empty result. Unlike the
            // long overload, types is not range-checked here.
            Log.TraceEnter(TraceDataFlag.Internal);

            docs = null;
            iTotalCount = 0;
            if (!TokenExists())
            {
                m_lastErrorCode = -1;
                m_lastError = "Missing Token";
                Log.TraceExit("return : -1, reason : missing token", TraceDataFlag.Internal);
                return;
            }

            if (limit <= 0)
            {
                limit = 500;
            }

            string requestUrlSub = BuildRecentDocumentsQueryString(types, since_days, limit, offset, bTotal, fileTypes);

            // The request goes to CustomerRestEndPoint itself, so the results are not limited to a
            // single library by the URL.
            JObject json = ExecuteHttpGetRequest(CustomerRestEndPoint + "recent-documents" + requestUrlSub, ref strjson);

            docs = Convert2IWObjects(json);
            if (bTotal)
            {
                iTotalCount = json != null ? json.Value<int>("total_count") : 0;
            }
            else
            {
                iTotalCount = docs != null ? docs.Count : 0;
            }

            Log.TraceExit();
        }

        private string BuildRecentDocumentsQueryString(WSRecentDocumentTypes types, long since_days, long limit, long offset, bool bTotal, List<string> fileTypes)
        {
            // Turns the activity flags and paging options into a query string. The flags are
            // tested in a fixed order: edit, view, download, email, version, print, then copy. The
            // first match starts "?activity=" and later matches are appended with commas. Example:
            // edited, viewed and printed give "?activity=edit,view,print", followed by the
            // since_days, limit, offset, total and type items. If none of the seven flags is set,
            // bFirst stays true and the first helper item opens the query.
            Log.TraceEnter(TraceDataFlag.Internal);
            // Create request URL for recent-docs
            string queryString = string.Empty;
            bool bFirst = true;

            // Default is all the types.
            if (types == 0) types = (WSRecentDocumentTypes)127;

            // Edit is tested first, so when it is set it always leads the activity list and needs
            // no bFirst check.
            if ((types & WSRecentDocumentTypes.wsRecentDocumentTypeEdited) > 0)
            {
                queryString = "?activity=edit";
                bFirst = false;
            }
            if ((types & WSRecentDocumentTypes.wsRecentDocumentTypeViewed) > 0)
            {
                if (bFirst == true)
                {
                    queryString = "?activity=view";
                    bFirst = false;
                }
                else
                {
                    queryString += "," + "view";
                }
            }
            if ((types & WSRecentDocumentTypes.wsRecentDocumentTypeDownloaded) > 0)
            {
                if (bFirst == true)
                {
                    queryString = "?activity=download";
                    bFirst = false;
                }
                else
                {
                    queryString += "," + "download";
                }
            }

            if ((types & WSRecentDocumentTypes.wsRecentDocumentTypeEmailed) > 0)
            {
                if (bFirst == true)
                {
                    queryString = "?activity=email";
                    bFirst = false;
                }
                else
                {
                    queryString += "," + "email";
                }
            }

            if ((types & WSRecentDocumentTypes.wsRecentDocumentTypeVersioned) > 0)
            {
                if (bFirst == true)
                {
                    queryString = "?activity=version";
                    bFirst = false;
                }
                else
                {
                    queryString += "," + "version";
                }
            }

            if ((types & WSRecentDocumentTypes.wsRecentDocumentTypepPrinted) > 0)
            {
                if (bFirst == true)
                {
                    queryString = "?activity=print";
                    bFirst = false;
                }
                else
                {
                    queryString += "," + "print";
                }
            }

            if ((types & WSRecentDocumentTypes.wsRecentDocumentTypeCopy) > 0)
            {
                if (bFirst == true)
                {
                    queryString = "?activity=copy";
                    bFirst = false;
                }
                else
                {
                    queryString += "," + "copy";
                }
            }


            // bFirst is handed on by ref, so these items are joined to the activity list already
            // built above, or open the query when no activity was written.
            AddQueryStringItemLong(ref queryString, ref bFirst, "since_days", since_days);
            AddQueryStringItemLong(ref queryString, ref bFirst, "limit", limit);
            AddQueryStringItemLong(ref queryString, ref bFirst, "offset", offset);
            AddQueryStringItemBool(ref queryString, ref bFirst, "total", bTotal);
            // fileTypes goes through the list overload under the "type" key. How it treats a null
            // or empty list is decided by that helper.
            AddQueryStringItem(ref queryString, ref bFirst, "type", fileTypes);
            Log.TraceExit();
            return queryString;
        }

        /// <summary>
        ///  Get Recent Emails from Customer thru V2 API.
        /// </summary>
        /// <param name="since_days"></param>
        /// <param name="docs"></param>
        /// <param name="strjson"></param>
        /// <returns></returns>
        public int GetRecentEmails(int since_days, out IWObjects docs, ref string strjson)
        {
            // Fetches recent emails across the libraries held in _aDatabases. Each data item is
            // built into an email object, and items that yield null are skipped. docs stays null
            // when the reply has no data. The method returns 0 whenever a token exists, regardless
            // of the HTTP outcome.
            Log.TraceEnter(TraceDataFlag.Internal);
            DateTime startTime = DateTime.Now;

            docs = null;
            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason : no connection", TraceDataFlag.Internal);
                return -1;
            }


            // add all database
            string queryString = "";
            bool bFirst = true;

            // The only query item is the comma-joined library list, so with an empty _aDatabases
            // the item carries an empty value.
            AddQueryStringItemString(ref queryString, ref bFirst, REST_LIBRARIES, string.Join(",", _aDatabases.ToArray()));

            // call new rest API V 2
            JObject json = ExecuteHttpGetRequest(CustomerRestEndPoint + REST_EMAIL_RECENT + queryString, ref strjson);
            JToken jt_emails = null;

            if (json != null && json.HasValues)
            {
                jt_emails = json[JSON_FIELD_LABEL_DATA];
            }

            if (jt_emails != null && jt_emails.HasValues)
            {
                WObjects objectAList = new WObjects();
                foreach (JToken jt_email in jt_emails.Children())
                {
                    WEmail email = CreateEmailObjectFromJToken(jt_email);
                    if (email != null)
                        objectAList.AddItem(email);
                }

                docs = objectAList;
            }

            // The logged URL omits the query string, unlike most other traces in this class.
            Log.TraceExit(string.Format("requestUrl : {0}, since-day : {1}, time : {2} ms, op-id : {3}."
                , CustomerRestEndPoint + REST_EMAIL_RECENT,
                since_days,
                (DateTime.Now - startTime).TotalMilliseconds,
                m_strOpId));
            return 0;
        }

        /// <summary>
        ///  Get Recent Viewed Documents from Customer thru V2 API.
        /// </summary>
        /// <param name="database"></param>
        /// <param name="docs"></param>
        /// <param name="strjson"></param>
        /// <returns></returns>
        public int GetRecentViewedDocuments(string database, out IWObjects docs, ref string strjson)
        {
            // Fetches viewed documents from the preferred library only, using a fixed
            // "?activity=view" query with no paging items. The return code follows LastErrorCode
            // and LastHttpStatusCode, as in the other recent-item methods.
            Log.TraceEnter(TraceDataFlag.Internal);
            DateTime startTime = DateTime.Now;

            docs = null;
            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason : no connection.", TraceDataFlag.Internal);
                return -1;
            }

            String v2URL = GetV2URL();

            // new rest api V2
            JObject json = ExecuteHttpGetRequest(v2URL + "recent-documents?activity=view", ref strjson);
            docs = Convert2IWObjects(json);

            Log.TraceExit(string.Format("requestUrl : {0}, time : {1} ms, op-id : {2}.",
                v2URL + "recent-documents",
                (DateTime.Now - startTime).TotalMilliseconds,
                m_strOpId));

            return (LastErrorCode == 0 && LastHttpStatusCode == 200) ? 0 : -1;
        }

        /// <summary>
        ///  Get Recent Workspaces from Customer thru V2 API.
        /// </summary>
        /// <param name="since_days"></param>
        /// <param name="limit"></param>
        /// <param name="offset"></param>
        /// <param name="bTotal"></param>
        /// <param name="database"></param>
        /// <param name="wks"></param>
        /// <param name="iTotalCount"></param>
        /// <param name="strjson"></param>
        /// <returns></returns>
        public int GetRecentWorkspaces(long since_days, long limit, long offset, bool bTotal, string database, out IWObjects wks, out int iTotalCount, ref string strjson)
        {
            // Recent workspaces across _aDatabases, built exactly like GetRecentFolders: limit
            // defaults to 500, and the query is libraries, since_days, limit, offset, total. Only
            // REST_WORKSPACES_RECENT differs. The count and return code follow the same rules.
            Log.TraceEnter(TraceDataFlag.Internal);
            DateTime startTime = DateTime.Now;

            iTotalCount = 0;
            wks = null;
            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason : no connection", TraceDataFlag.Internal);
                return -1;
            }

            // build url
            string queryString = "";
            bool bFirst = true;

            if (limit <= 0)
            {
                limit = 500;
            }

            AddQueryStringItemString(ref queryString, ref bFirst, REST_LIBRARIES, string.Join(",", _aDatabases.ToArray()));
            AddQueryStringItemLong(ref queryString, ref bFirst, "since_days", since_days);
            AddQueryStringItemLong(ref queryString, ref bFirst, "limit", limit);
            AddQueryStringItemLong(ref queryString, ref bFirst, "offset", offset);
            AddQueryStringItemBool(ref queryString, ref bFirst, "total", bTotal);


            JObject json = ExecuteHttpGetRequest(CustomerRestEndPoint + REST_WORKSPACES_RECENT + queryString, ref strjson);

            wks = Convert2IWObjects(json);
            if (bTotal)
            {
                iTotalCount = json != null ? json.Value<int>("total_count") : 0;
            }
            else
            {
                iTotalCount = wks != null ? wks.Count : 0;
            }

            Log.TraceExit(string.Format("requestUrl : {0}, return status code: {1}, time : {2} ms, op-id : {3}.",
                CustomerRestEndPoint + REST_WORKSPACES_RECENT + queryString,
                LastHttpStatusCode,
                (DateTime.Now - startTime).TotalMilliseconds,
                m_strOpId));
            return (LastErrorCode == 0 && LastHttpStatusCode == 200) ? 0 : -1;
        }

        /// <summary>
        ///  Get My Favorites from Customer thru V2 API.
        /// </summary>
        /// <param name="limit"></param>
        /// <param name="offset"></param>
        /// <param name="bTotal"></param>
        /// <param name="fileTypes"></param>
        /// <param name="database"></param>
        /// <param name="favs"></param>
        /// <param name="strjson"></param>
        /// <returns></returns>
        public int GetMyFavorites(long limit, long offset, bool bTotal, List<string> fileTypes, string database, out IWObjects favs, out int iTotalCount, ref string strjson)
        {
            // Lists the user's favorites in one library, falling back to the preferred library
            // when none is given. Paging is sent to the server, while the fileTypes filter is
            // applied locally after the reply arrives. total_count is read before that filtering,
            // so iTotalCount can be larger than the number of items in favs.
            Log.TraceEnter(TraceDataFlag.Internal);
            DateTime startTime = DateTime.Now;

            favs = null;
            iTotalCount = 0;

            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason : no connection", TraceDataFlag.Internal);
                return -1;
            }

            if (string.IsNullOrEmpty(database))
            {
                database = m_strPreferredDatabase;
            }

            String v2URL = GetV2URL(database);

            if (limit <= 0)
            {
                limit = 500;
            }

            // Create request URL for my favorites
            bool bFirst = true;
            string queryString = "";

            // Unlike the recent-item queries, no libraries item is added, because the library is
            // already part of the URL.
            AddQueryStringItemLong(ref queryString, ref bFirst, "limit", limit);
            AddQueryStringItemLong(ref queryString, ref bFirst, "offset", offset);
            AddQueryStringItemBool(ref queryString, ref bFirst, "total", bTotal);

            // call new rest API V 2
            JObject json = ExecuteHttpGetRequest(v2URL + REST_GET_MYFAVORITES + queryString, ref strjson);
            JToken favorites = null;

            if (json != null && json.HasValues)
            {
                if (bTotal)
                {
                    // Read only when bTotal is set and the reply has values. Otherwise iTotalCount
                    // stays 0, rather than falling back to the list size as the recent-item
                    // methods do.
                    iTotalCount = json.Value<int>("total_count");
                }
                favorites = json[JSON_FIELD_LABEL_DATA];
            }

            if (favorites != null && favorites.HasValues)
            {
                WObjects objectAList = new WObjects();

                foreach (JToken jt_favorite in favorites.Children())
                {
                    // Each item is built by WDocProfileManager, so the object's concrete type
                    // comes from the item's own data rather than from a wstype check here.
                    IWObject wObject = WDocProfileManager.CreateWObjectFromJToken(jt_favorite, ServerUrl);
                    if (wObject != null)
                    {
                        // Only document shortcuts with a non-empty TargetType are filtered, and
                        // everything else is always kept. Example: with fileTypes ["DOCX"], a
                        // shortcut whose TargetType is "docx" upper-cases to "DOCX" and is kept,
                        // while one of "pdf" is dropped.
                        if (wObject is IWDocumentShortcut && fileTypes != null && !string.IsNullOrEmpty(((IWDocumentShortcut)wObject).TargetType))
                        {
                            // TargetType is upper-cased but fileTypes entries are compared as
                            // given, with List.Contains, so only upper-case entries can ever
                            // match.
                            if (fileTypes.Contains(((IWDocumentShortcut)wObject).TargetType.ToUpperInvariant()))
                            {
                                objectAList.AddItem(wObject);
                            }
                        }
                        else
                        {
                            objectAList.AddItem(wObject);
                        }
                    }
                }

                favs = objectAList;
            }

            Log.TraceExit(string.Format("requestUrl : {0}, return status code{1}, time : {2} ms, op-id : {3}.",
                v2URL + REST_GET_MYFAVORITES,
                LastHttpStatusCode,
                (DateTime.Now - startTime).TotalMilliseconds,
                m_strOpId));
            return (LastErrorCode == 0 && LastHttpStatusCode == 200) ? 0 : -1;
        }

        /// <summary>
        ///  Get My Matters from Customer thru V2 API.
        /// </summary>
        /// <param name="limit"></param>
        /// <param name="offset"></param>
        /// <param name="bTotal"></param>
        /// <param name="database"></param>
        /// <param name="wks"></param>
        /// <param name="iTotalCount"></param>
        /// <param name="strjson"></param>
        /// <returns></returns>
        public int GetMyMatters(long limit, long offset, bool bTotal, string database, out IWObjects wks, out int iTotalCount,ref string strjson)
        {
            // Lists the user's matters through the user-level URL built by GetV2UserURL from the
            // library and UserID, falling back to the preferred library. Limit, offset and total
            // are the only query items. The count is total_count when bTotal is set, or else the
            // list size, and the return code comes from LastErrorCode and LastHttpStatusCode.
            Log.TraceEnter(TraceDataFlag.Internal);
            DateTime startTime = DateTime.Now;

            wks = null;
            iTotalCount = 0;

            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason : no connection", TraceDataFlag.Internal);
                return -1;
            }

            if (string.IsNullOrEmpty(database))
            {
                database = m_strPreferredDatabase;
            }

            // This is the only call to the user-level URL. REST_GET_MYMATTERS is appended after
            // ".../users/{UserID}/".
            String v2URL = GetV2UserURL(database);

            if (limit <= 0)
            {
                limit = 500;
            }


            bool bFirst = true;
            string queryString = "";

            // add new parmeter 
            AddQueryStringItemLong(ref queryString, ref bFirst, "limit", limit);
            AddQueryStringItemLong(ref queryString, ref bFirst, "offset", offset);
            AddQueryStringItemBool(ref queryString, ref bFirst, "total", bTotal);

            JObject json = ExecuteHttpGetRequest(v2URL + REST_GET_MYMATTERS + queryString, ref strjson);

            wks = Convert2IWObjects(json);

            if (bTotal)
            {
                iTotalCount = json != null ? json.Value<int>("total_count") : 0;
            }
            else
            {
                iTotalCount = wks != null ? wks.Count : 0;
            }

            Log.TraceExit(string.Format("requestUrl : {0}, return status code: {1}, time : {2} ms, op-id : {3}. ",
                v2URL + REST_GET_MYMATTERS,
                LastHttpStatusCode,
                (DateTime.Now - startTime).TotalMilliseconds,
                m_strOpId));
            return (LastErrorCode == 0 && LastHttpStatusCode == 200) ? 0 : -1;
        }

    }
}
