using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Runtime.InteropServices;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using weldaVo.Work.Tools;
using Com.weldaVo.iwCommandUtilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WeldaVo.Server.Rest.Service
{
	/// <summary>
	/// Client object that can be used to perform various operations on the document server like document copy, delete,
	/// preview, search, etc.
	/// Most of the APIs return 0 on success and -1 on failure.
	/// </summary>
	public partial class iClientV2 : IiClientV2
	{
		/// <summary>
		/// Read a page of an existing document rendition in a file.
		/// </summary>
		/// <param name="docObj">A reference to the object holding all the information about the document</param>
		/// <param name="pageno">A value holding the page number of the document to be read</param>
		/// <param name="iWidth">Not used</param>
		/// <param name="iHeight">Not used</param>
		/// <param name="filename">The full name of the file where the page of the document will be written</param>
		/// <param name="previewToken">The full value of the new preview token string</param>
		/// <param name="strjson">The full value of the json response for the call</param>
		/// <returns>0 on success; -1 on failure.</returns>
		public int GetPreviewPage(IWObject docObj,
			int pageno, int iWidth, int iHeight, string filename, ref string previewToken, ref string strjson)
		{
			Log.TraceEnter();
			DateTime dtBeginTimer = DateTime.Now;
			int iRet = -1;

			if (docObj == null || string.IsNullOrEmpty(docObj.ID))
			{
				return -1;
			}

			if (!TokenExists())
			{
				Log.TraceExit("return : -1, reason : no connection");
				return iRet;
			}

			string strServerURL = GetV2URL(docObj);
			if (string.IsNullOrEmpty(strServerURL))
			{
				return -1;
			}

			JObject jresult;
			string reqParam = string.Format(REST_DOCUMENT_RENDITION, docObj.ID) + "?id=";

			// Two requests are made: this one obtains a preview token for the rendition, the next
			// one streams the requested page as an image into the file.
			jresult = ExecuteHttpGetRequest(strServerURL + reqParam, ref strjson);
			if (jresult != null && jresult.HasValues)
			{
				// The rendition call with an empty id returns a fresh identifier; it is handed
				// back to the caller and used as the id in the second request, so the image
				// request depends on this first call succeeding.
				previewToken = jresult["identifier"].ToString();
				// The page request reuses the same rendition path with page, outputFormat=image
				// and the token just received; iWidth and iHeight are not sent, so image size is
				// decided by the server.
				HttpWebRequest request = createHttpWebRequest(strServerURL + string.Format(REST_DOCUMENT_RENDITION, docObj.ID) + "?page=" + pageno.ToString() + "&outputFormat=image&id=" + previewToken);
				request.Method = "GET";
				// Success is reported only when the page stream was written to the file; a valid
				// token with a failed download still returns -1, while previewToken has already
				// been set.
				if (ExecuteHttpGetStreamRequest(request, filename))
				{
					iRet = 0;
				}
			}
			// The logged URL is rebuilt from the same parts as the request, so a change to the
			// page request must be mirrored here to keep the log accurate.
			Log.TraceExit(String.Format("{2} : requestUrl : {0}, time : {1} ms, op-id : {3}.", strServerURL + string.Format(REST_DOCUMENT_RENDITION, docObj.ID) + "?page=" + pageno.ToString() + "&outputFormat=image&id=" + previewToken, (DateTime.Now - dtBeginTimer).TotalMilliseconds, (iRet == 0) ? "succeed" : "failed", m_strOpId));
			return iRet;
		}

		/// <summary>
		/// Get detailed information about the given user. This methos wraps HTTP GET "/users/{userid}".
		/// </summary>
		/// <param name="useId">A string holding a value that can be either the user_id or the email address of an existing user</param>
		/// <param name="database"></param>
		/// <param name="user">A reference to the user object returned populated with all the user information</param>
		/// <param name="strjson">The full value of the json response for the call</param>
		/// <returns>A value of 0 if the call was successful; codes less than 0 to indicate error</returns>
		public int GetUser(string useId, string database, out IWUser user, ref string strjson)
		{
			Log.TraceEnter();
			DateTime dtBeginTimer = DateTime.Now;
			int iRet = -1;
			user = null;

			if (!TokenExists())
			{
				Log.TraceExit("return : -1, reason : no connection");
				return -1;
			}

			if (string.IsNullOrEmpty(database))
			{
				database = this.m_strPreferredDatabase;
			}

			string strServerURL = GetV2URL(database);

			JObject jresult = ExecuteHttpGetRequest(strServerURL + string.Format(REST_GET_USER, useId), ref strjson);
			if (jresult != null && jresult.HasValues)
			{
				var jData = jresult[JSON_FIELD_LABEL_DATA];
				if ((jData != null) && jData.HasValues)
				{
					// A user is built only when data has values, but the call still returns 0 with
					// user left null when the server answers without data.
					user = new WUser(jData.ToString());
				}
				iRet = 0;
			}
			Log.TraceExit(String.Format("{2} : requestUrl : {0}, time : {1} ms, op-id : {3}.", strServerURL + string.Format(REST_GET_USER, useId), (DateTime.Now - dtBeginTimer).TotalMilliseconds, (iRet == 0) ? "succeed" : "failed", m_strOpId));
			return iRet;
		}

		/// <summary>
		/// Search for the user in the given database_id. This method wraps HTTP GET "/users".
		/// </summary>
		/// <param name="database">A string holding a value that can be either the database id.</param>
		/// <param name="userSmtpAddress">An string holding a value of the user's smtp address</param>
		/// <param name="users">A reference to an user list object returned </param>
		/// <param name="strjson">The full value of the json response for the call</param>
		/// <returns>A value of 0 if the call was successful; codes less than 0 to indicate error</returns>
		public int SearchUserBySmtpAddress(string database, string userSmtpAddress, out List<IWUser> users, ref string strjson)
		{
			Log.TraceEnter();
			DateTime dtBeginTimer = DateTime.Now;
			int iRet = -1;
			users = null;

			if (!TokenExists())
			{
				Log.TraceExit("return : -1, reason : no connection");
				return -1;
			}

			if (string.IsNullOrEmpty(database))
			{
				database = this.m_strPreferredDatabase;
			}

			string strServerURL = GetV2URL(database);

			// The address is URL-encoded and passed twice because the search format takes it in
			// two places; the traced URL below uses the raw address instead.
			JObject jresult = ExecuteHttpGetRequest(strServerURL + string.Format(REST_SEARCH_USER_BY_EMAIL, 
				WebUtility.UrlEncode(userSmtpAddress), WebUtility.UrlEncode(userSmtpAddress)), ref strjson);
			if (jresult != null && jresult.HasValues)
			{
				var jsonData = jresult[JSON_FIELD_LABEL_DATA];
				users = new List<IWUser>();
				List<IWUser> result = new List<IWUser>();
				// Assumes data is present in any non-empty response; if it is missing, Children()
				// is called on null and throws.
				foreach (JToken _child in jsonData.Children())
				{
					result.Add(new WUser(_child.ToString()));
				}
				users = result;
				iRet = 0;
			}
			Log.TraceExit(String.Format("{2} : requestUrl : {0}, time : {1} ms, op-id : {3}.", strServerURL + string.Format(REST_SEARCH_USER_BY_EMAIL, userSmtpAddress, userSmtpAddress), (DateTime.Now - dtBeginTimer).TotalMilliseconds, (iRet == 0) ? "succeed" : "failed", m_strOpId));
			return iRet;
		}

		/// <summary>
		/// Retrieves the details of the currently logged in user. This method wraps HTTP GET "/users/me".
		/// </summary>
		/// <param name="user">A reference to the user object returned populated with all the user information</param>
		/// <param name="database"></param>
		/// <param name="strjson">The full value of the json response for the call</param>
		/// <returns>A value of 0 if the call was successful; codes less than 0 to indicate error</returns>
		public int GetLoginUser(string database, out IWUser user, ref string strjson)
		{
			Log.TraceEnter();
			DateTime dtBeginTimer = DateTime.Now;
			user = null;

			if (!TokenExists())
			{
				Log.TraceExit("return : -1, reason : no connection");
				return -1;
			}

			if (string.IsNullOrEmpty(database))
			{
				database = this.m_strPreferredDatabase;
			}

			string strServerURL = GetV2URL(database);
			int iRet = -1;

			JObject jresult = ExecuteHttpGetRequest(strServerURL + REST_GET_ME, ref strjson);
			if (jresult != null && jresult.HasValues)
			{
				// The data field is cast to JObject; a response whose data is absent or not an
				// object fails here rather than returning -1.
				UserResData userResData = WJsonResData.FromJson<UserResData>((JObject)jresult[JSON_FIELD_LABEL_DATA]);
				user = new WUser
				{
					distinguished_name = userResData.distinguished_name,
					email = userResData.email,
					full_name = userResData.full_name,
					id = userResData.id,
					is_external = userResData.is_external,
					location = userResData.location,
					phone = userResData.phone,
					preferred_database = userResData.preferred_database,
					sync_id = userResData.sync_id,
					user_domain = userResData.user_domain,
					user_id = userResData.user_id,
					user_nos = userResData.user_nos,
					share_jwt = userResData.share_jwt
				};
				iRet = 0;
				// The preferred database reported by the server replaces the cached one, so later
				// calls that pass an empty database resolve against this value; calling this first
				// makes those defaults follow the logged-in user.
				this.m_strPreferredDatabase = userResData.preferred_database;
			}
			Log.TraceExit(String.Format("{2} : requestUrl : {0}, time : {1} ms, op-id : {3}.", strServerURL + REST_GET_ME, (DateTime.Now - dtBeginTimer).TotalMilliseconds, (iRet == 0) ? "succeed" : "failed", m_strOpId));
			return iRet;

		}


		/// <summary>
		/// To get a new document (internal proxy).
		/// </summary>
		/// <param name="databaseID">The database id where the new document is to be reserved</param>
		/// <param name="newID">A full value of the global document id on success else NULL in case the call failed</param>
		/// <param name="strjson">The full value of the json response for the call</param>
		/// <returns>A value of 0 if the call was successful; codes less than 0 to indicate error</returns>
		public int GetVirtualDocument(string databaseID, out string newID, ref string strjson)
		{
			Log.TraceEnter();
			DateTime dtBeginTimer = DateTime.Now;
			int iRet = -1;
			newID = null;

			// A missing database also takes this branch, so the logged reason says no connection
			// even when the token exists.
			if (!TokenExists() || string.IsNullOrEmpty(databaseID))
			{
				Log.TraceExit("return : -1, reason : no connection");
				return iRet;
			}

			string strServerURL = GetV2URL(databaseID);
			JObject jresult = ExecuteHttpGetRequest(strServerURL + REST_DOCUMENT_RESERVE, ref strjson);
			if (jresult != null && jresult.HasValues)
			{
				var jData = jresult[JSON_FIELD_LABEL_DATA];
				// The global ID is composed as database!number.version, for example database
				// "DB1", number 1234 and version 1 give "DB1!1234.1". A response without data
				// still returns 0 with newID null.
				if ((jData != null) && jData.HasValues)
					newID = string.Format("{0}!{1}.{2}",
											databaseID,
											jData["document_number"].ToString(),
											jData["version"].ToString()
										);

				iRet = 0;
			}
			Log.TraceExit(String.Format("{2} : requestUrl : {0}, time : {1} ms, op-id : {3}.", strServerURL + REST_DOCUMENT_RESERVE, (DateTime.Now - dtBeginTimer).TotalMilliseconds, (iRet == 0) ? "succeed" : "failed", m_strOpId));
			return iRet;
		}

		/// <summary>
		/// To get a new document version (internal proxy).
		/// It is REST API pass-through V2 url to host this service. the document should be supported by v2
		/// </summary>
		/// <param name="docObj">A reference to the object holding all the information about the document</param>
		/// <param name="newID">A full value of the global document id of the newly created document version (virtual doc)on success else NULL in case the call failed</param>
		/// <param name="strjson">The full value of the json response for the call</param>
		/// <returns>A value of 0 if the call was successful; codes less than 0 to indicate error</returns>
		public int GetVirtualVersion(IWObject docObj, out string newID, ref string strjson)
		{
			Log.TraceEnter();
			DateTime dtBeginTimer = DateTime.Now;
			int iRet = -1;
			newID = null;

			if (!TokenExists())
			{
				Log.TraceExit("return : -1, reason : no connection");
				return iRet;
			}

			string strServerURL = GetV2URL(docObj);
			if (string.IsNullOrEmpty(strServerURL))
			{
				return -1;
			}

			JObject jresult = ExecuteHttpGetRequest(strServerURL + string.Format(REST_DOCUMENT_NEXT_VER, docObj.ID), ref strjson);
			if (jresult != null && jresult.HasValues)
			{
				var jData = jresult[JSON_FIELD_LABEL_DATA];
				// The new version's global ID is read from the related-documents id field of data;
				// 0 is returned even if data is empty and newID stays null.
				if ((jData != null) && jData.HasValues)
					newID = jData[JSON_FIELD_LABEL_RELATED_DOCUMENTS_ID].ToString();

				iRet = 0;
			}
			Log.TraceExit(String.Format("{2} : requestUrl : {0}, time : {1} ms, op-id : {3}.", strServerURL + string.Format(REST_DOCUMENT_NEXT_VER, docObj.ID), (DateTime.Now - dtBeginTimer).TotalMilliseconds, (iRet == 0) ? "succeed" : "failed", m_strOpId));
			return iRet;
		}

		/// <summary>
		/// To get an existing workspace by global workspace ID or numberic workspace ID.
		/// </summary>
		/// <param name="idObj">A reference to the object holding all the information about the workspace</param>
		/// <param name="wks">A reference to hold fetched workspace object</param>
		/// <param name="strjson">The full value of the json response for the call</param>
		/// <returns>0 on success; code less than 0 on failure</returns>
		public int GetWorkspace(IWObject idObj, out IWWorkspace wks, ref string strjson)
		{
			Log.TraceEnter();
			DateTime dtBeginTimer = DateTime.Now;
			wks = null;

			if (idObj == null || String.IsNullOrEmpty(idObj.ID))
			{
				Log.TraceExit("return : -1, reason: missing objectID");
				return -1;
			}

			if (!TokenExists())
			{
				Log.TraceExit("return : -1, reason: no connection");
				return -1;
			}

			string strServerURL = GetV2URL(idObj);
			JObject jresult = ExecuteHttpGetRequest(strServerURL + string.Format(REST_GET_WORKSPACE, idObj.ID), ref strjson);
			if (jresult != null && jresult.HasValues)
			{
				var data = jresult["data"];
				if ((data != null) && data.HasValues)
				{
					wks = WDocProfileManager.CreateWorkspaceObjectFromJToken(data, null);
				}
			}
			else
			{
				// An empty response with HTTP 200 is treated as success with wks null; only a
				// non-200 code fails.
				if (m_iLastHttpReturnCode != 200)
				{
					Log.Error(
						string.Format("Error code :{0} on getting workspace {1}: {2}.", m_iLastHttpReturnCode,
							strServerURL + string.Format(REST_GET_WORKSPACE, idObj.ID), m_lastError));
					return -1;
				}
			}

			// This trace uses the base URL rather than the database-specific V2 URL the request
			// went to.
			Log.TraceExit(string.Format("requestUrl : {0}, time : {1} ms, op-id : {2}.", m_strBaseUrl + string.Format(REST_GET_WORKSPACE, idObj.ID), (DateTime.Now - dtBeginTimer).TotalMilliseconds, m_strOpId));
			return 0;
		}

		/// <summary>
		/// To get children inside a workspace or folder
		/// </summary>
		/// <param name="idObj">An object reference that refers the parent of children</param>
		/// <param name="limit">limit result by the number of items</param>
		/// <param name="objlist">A reference to the list of object results</param>
		/// <param name="strjson">The full value of the json response for the call</param>
		/// <returns>0 on success; code less than 0 on failure</returns>
		public int GetWorkspaceChildren(IWObject idObj, uint limit, out IWObjects objlist, ref string strjson)
		{
			Log.TraceEnter();
			DateTime dtBeginTimer = DateTime.Now;
			objlist = null;

			if (!TokenExists())
			{
				Log.TraceExit("return : -1, reason: no connection");
				return -1;
			}

			// idObj is not checked for null here; a null idObj fails when its ID is read for the
			// request path.
			string strServerURL = GetV2URL(idObj);

			// limit is unsigned, so this check only rejects zero.
			if (limit <= 0)
			{
				Log.TraceExit("return : -1, reason: invalid limit");
				return -1;
			}

			string reqParam = string.Format(REST_WORKSPACES_CHILD_WITH_LIMIT, idObj.ID, limit);

			JObject jresult = ExecuteHttpGetRequest(strServerURL + reqParam, ref strjson);
			JToken data = null;
			if (jresult != null && jresult.HasValues)
			{
				data = jresult[JSON_FIELD_LABEL_DATA];
			}
			else if (m_iLastHttpReturnCode != 200)
			{
				Log.TraceExit("return : -1, reason: request failed");
				return -1;
			}
			if (data != null && data.HasValues)
			{
				WObjects result = new WObjects();
				foreach (JToken _child in data.Children())
				{
					// Only document, folder and folder_shortcut entries are kept; other wstype
					// values are dropped silently, so the list may be shorter than the server's
					// result.
					if (_child["wstype"].ToString() == "document")
					{
						result.AddItem(new WDocument(_child.ToString(), ServerUrl));
					}
					else if (_child["wstype"].ToString() == "folder")
					{
						result.AddItem(new WFolder(_child.ToString(), ServerUrl));
					}
					else if (_child["wstype"].ToString() == "folder_shortcut")
					{
						result.AddItem(new WFolderShortcut(_child.ToString(), ServerUrl));
					}
				}
				objlist = result;
			}

			Log.TraceExit(string.Format("requestUrl : {0}, time : {1} ms, op-id : {2}.", strServerURL + reqParam, (DateTime.Now - dtBeginTimer).TotalMilliseconds, m_strOpId));
			// A failed request returns -1; an empty response still returns 0 with objlist null, so
			// callers must check objlist as well as the return code.
			return 0;
		}

		/// <summary>
		/// Search workspaces using specified search parameters
		/// </summary>
		/// <param name="wsParams">Search parameters used to do search</param>
		/// <param name="database">Database to restrict searching</param>
		/// <param name="objlist">A reference to the list of object results</param>
		/// <param name="iTotalCount">A reference holding the number of total workspaces matched</param>
		/// <param name="strjson">The full value of the json response for the call</param>
		/// <returns>0 on success; code less than 0 on failure</returns>
		public int WorkspaceSearch(IWWorkspaceSearchParameters wsParams, string database, out IWObjects objlist, out int iTotalCount, ref string strjson)
		{
			objlist = null;
			iTotalCount = 0;
			Log.TraceEnter();
			DateTime dtBeginTimer = DateTime.Now;
			bool bGetTotalCount = false;
			objlist = null;

			if (!TokenExists())
			{
				Log.TraceExit("return : -1, reason: no connection");
				return -1;
			}

			string strServerURL = String.Empty;
			// A single database uses its own V2 URL; no database or a comma-separated list goes to
			// the customer endpoint and is passed as the libraries parameter below.
			if (!String.IsNullOrEmpty(database) && !database.Contains(","))
			{
				strServerURL = GetV2URL(database);
			}
			else
			{
				strServerURL = this.CustomerRestEndPoint;
			}
			WQueryBuilder wqb = new WQueryBuilder();
			// Each recognised attribute maps to one query parameter; a repeated attribute
			// overwrites the earlier value, and unknown attributes are ignored by the default
			// case.
			foreach (IWWorkspaceSearchParameter wsp in wsParams)
			{
				switch (wsp.Attribute)
				{
					case WWorkspaceSearchAttributeID.WSSearchAttr_AdditionalFields:
						{
							wqb["additional_fields"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Anywhere:
						{
							wqb["anywhere"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Author:
						{
							wqb["author"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_CheckedOut:
						{
							wqb["checked_out"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Comment:
						{
							wqb["comments"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Custom1:
						{
							wqb["custom1"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Custom2:
						{
							wqb["custom2"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Custom3:
						{
							wqb["custom3"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Custom4:
						{
							wqb["custom4"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Custom5:
						{
							wqb["custom5"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Custom6:
						{
							wqb["custom6"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Custom7:
						{
							wqb["custom7"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Custom8:
						{
							wqb["custom8"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Custom9:
						{
							wqb["custom9"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Custom10:
						{
							wqb["custom10"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Custom11:
						{
							wqb["custom11"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Custom12:
						{
							wqb["custom12"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Custom13:
						{
							wqb["custom13"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Custom14:
						{
							wqb["custom14"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Custom15:
						{
							wqb["custom15"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Custom16:
						{
							wqb["custom16"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Custom29:
						{
							wqb["custom29"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Custom30:
						{
							wqb["custom30"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Version:
						{
							wqb["document_version"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_DocNum:
						{
							wqb["document_number"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_DocEditDate:
						{
							wqb["edit_date"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_EmailOnly:
						{
							wqb["email_only"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_ExcludeEmails:
						{
							wqb["exclude_emails"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_FileType:
						{
							// The file type attribute is sent under the file_target parameter
							// name.
							wqb["file_target"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_HasAttachements:
						{
							wqb["has_attachment"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_IsMine:
						{
							// The IsMine attribute is sent as in_use_by, not as an ownership
							// filter.
							wqb["in_use_by"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_InUse:
						{
							wqb["in_use"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_LastUser:
						{
							wqb["last_user"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Limit:
						{
							wqb["limit"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Name:
						{
							wqb["name"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Offset:
						{
							wqb["offset"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Operator:
						{
							wqb["operator"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Owner:
						{
							wqb["owner"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_ReceivedDate:
						{
							wqb["received_date"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Recipient:
						{
							wqb["recipient"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Sender:
						{
							wqb["sender"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Subject:
						{
							wqb["subject"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Total:
						{
							wqb["total"] = wsp.Value;
							// The total count is read only when total is exactly the lowercase
							// string "true"; other spellings still send the parameter but leave
							// iTotalCount at 0.
							if (wsp.Value == "true")
							{
								bGetTotalCount = true;
							}
							break;
						}
					case WWorkspaceSearchAttributeID.WSSearchAttr_Type:
						{
							wqb["type"] = wsp.Value;
							break;
						}
					case WWorkspaceSearchAttributeID.WSsearchAttr_Language:
						{
							wqb["language"] = wsp.Value;
							break;
						}
					default:
						{
							break;
						}
				}
			}
			// add libaries 
			if (String.IsNullOrEmpty(database))
			{
				wqb[REST_LIBRARIES] = this.m_strPreferredDatabase;
			}
			else
			{
				if (database.Contains(","))
				{
					wqb[REST_LIBRARIES] = database;
				}
			}

			JObject jresult = ExecuteHttpGetRequest(strServerURL + REST_WORKSPACES_SEARCH + wqb.ToString(), ref strjson);
			JToken data = null;
			if (jresult != null && jresult.HasValues)
			{
				data = jresult[JSON_FIELD_LABEL_DATA];
			}
			else if (m_iLastHttpReturnCode != 200)
			{
				Log.TraceExit("return : -1, reason: request failed");
				return -1;
			}
			if (data != null && data.HasValues)
			{
				WObjects result = new WObjects();
				if (bGetTotalCount)
				{
					// total_count is read from the top level of the response, not from data.
					iTotalCount = jresult.Value<int>("total_count");
				}
				// Results sit under data.results, and only entries whose wstype is workspace are
				// returned.
				foreach (JToken _child in data["results"].Children())
				{
					if (_child["wstype"].ToString() == "workspace")
					{
						result.AddItem(new WWorkspace((_child != null) ? _child.ToString() : null, ServerUrl));
					}
				}
				objlist = result;
			}
			Log.TraceExit(string.Format("requestUrl : {0}, time : {1} ms, op-id : {2}.", strServerURL + REST_WORKSPACES_SEARCH + wqb.ToString(), (DateTime.Now - dtBeginTimer).TotalMilliseconds, m_strOpId));
			return 0;
		}

		/// <summary>
		/// To create a copy of an exsiting document by global document id or numeric document id.
		/// </summary>
		/// <param name="fldidObj">A folder object referring the folder where a copy of the document is to be created</param>
		/// <param name="copiedDoc">A copied document to be copied</param>
		/// <param name="newDoc">A reference to the newly created copy of document</param>
		/// <param name="strjson">The full value of the json response for the call</param>
		/// <returns>0 on success; code less than 0 on failure</returns>
		public int CreateDocumentCopy(IWObject fldidObj, IWDocument copiedDoc, out IWDocument newDoc, ref string strjson)
		{
			Log.TraceEnter();
			DateTime dtBeginTimer = DateTime.Now;
			newDoc = null;

			if (!TokenExists())
			{
				Log.TraceExit("return : -1, reason : no connection");
				return -1;
			}

			if (fldidObj == null || string.IsNullOrEmpty(fldidObj.ID))
			{
				Log.TraceExit("return : -1, reason : missing parent folder");
				return -1;
			}

			// The V2 URL is resolved from the source document, so the copy is requested on the
			// source's server; copiedDoc is checked for null only after this call.
			string strServerURL = GetV2URL(copiedDoc);
			if (string.IsNullOrEmpty(strServerURL))
			{
				return -1;
			}

			if (copiedDoc == null)
			{
				return -1;
			}

			// Plug-in hosts are notified before the request; a matching completion notice is sent
			// only when a new document object is produced, so a failed copy leaves a started
			// transfer without a completion.
			WPlugInHost.ThisHost?.OnNotify(WPlugInHost.SupportedNotifications.TransferStarted,
				new WFileTransferNotificationArgs
				{
					DocumentProfile = WDocumentProfile.Parse(copiedDoc),
					ServerName = ((IWObject)copiedDoc).Server?.Display_name
				});

			StringBuilder sbJsonBody = new StringBuilder();
			using (JsonWriter writer = new JsonTextWriter(new StringWriter(sbJsonBody)))
			{
				writer.Formatting = Formatting.None;
				writer.WriteStartObject();
				writer.WritePropertyName("folder_id");
				writer.WriteValue(fldidObj.ID);
				writer.WriteEndObject();
			}
			string reqParam = string.Format(REST_DOCUMENT_CREATE_COPY, copiedDoc.ID);
			JObject jresult = ExecuteHttpPostRequest(strServerURL + reqParam, sbJsonBody.ToString(), ref strjson);
			if (jresult != null && jresult.HasValues)
			{
				var data = jresult[JSON_FIELD_LABEL_DATA];
				if ((data != null) && data.HasValues)
				{
					var jsonDocProfile = data["doc_profile"];
					if ((jsonDocProfile != null) && jsonDocProfile.HasValues)
					{
						newDoc = CreateEnhancedDocumentObjectFromJToken(jsonDocProfile, copiedDoc, null, null);
					}
					if (newDoc != null)
					{
						// The copy is marked as the latest version and placed under the target
						// folder locally, since the profile built from the response may not carry
						// these.
						newDoc.IsLatest = 1;
						newDoc.Parent_ID = fldidObj.ID;

						WPlugInHost.ThisHost?.OnNotify(
							WPlugInHost.SupportedNotifications.TransferCompleted,
							new WFileTransferNotificationArgs
							{
								DocumentProfile = WDocumentProfile.Parse(newDoc),
								ServerName = ((IWObject)newDoc).Server?.Display_name
							});
					}
				}
			}

			Log.TraceExit(string.Format("requestUrl : {0}, newDoc: {1}, time : {2} ms, op-id : {3}.", strServerURL + string.Format(REST_DOCUMENT_CREATE_COPY, copiedDoc.ID), newDoc != null ? newDoc.ID : "", (DateTime.Now - dtBeginTimer).TotalMilliseconds, m_strOpId));
			// -1 is returned when the copy request failed and newDoc is null.
			return (newDoc != null) ? 0 : -1;
		}


		/// <summary>
		/// Create a new subfolder under a parent folder.
		/// </summary>
		/// <param name="fld">The reference to the folder where the new folder has to be created</param>
		/// <param name="fldprof">The folder profile holding whatever information the client want to set. The required fields are name and owner</param>
		/// <param name="newfldid">The id of the newly created folder on success</param>
		/// <param name="strjson">The full value of the json response for the call</param>
		/// <returns>0 on success; -1 on failure</returns>
		public int CreateSubFolder(IWObject fld, IWFolderProfile fldprof, ref string newfldid, ref string strjson)
		{
			Log.TraceEnter();
			DateTime dtBeginTimer = DateTime.Now;
			newfldid = null;

			if (!TokenExists())
			{
				Log.TraceExit("return : -1, reason : no connection");
				return -1;
			}

			string strServerURL = GetV2URL(fld);
			if (string.IsNullOrEmpty(strServerURL))
			{
				return -1;
			}

			string strBody = "";
			StringBuilder sb = new StringBuilder();
			StringWriter sw = new StringWriter(sb);
			JsonWriter writer = new JsonTextWriter(sw);
			writer.Formatting = Formatting.None;
			writer.WriteStartObject();
			// Empty fields are omitted so the server keeps its defaults; name and owner are
			// described as required but are not enforced here.
			if (!string.IsNullOrEmpty(fldprof.Name))
			{
				writer.WritePropertyName("name");
				writer.WriteValue(fldprof.Name);
			}
			if (!string.IsNullOrEmpty(fldprof.Description))
			{
				writer.WritePropertyName("description");
				writer.WriteValue(fldprof.Description);
			}
			if (!string.IsNullOrEmpty(fldprof.Owner))
			{
				writer.WritePropertyName("owner");
				writer.WriteValue(fldprof.Owner);
			}
			if (!string.IsNullOrEmpty(fldprof.DefaultSecurity))
			{
				writer.WritePropertyName("default_security");
				writer.WriteValue(fldprof.DefaultSecurity);
			}
			writer.WritePropertyName("edit_date");
			// edit_date is always sent, converted to UTC format.
			writer.WriteValue(MiscUtility.ToUTCFormat(fldprof.EditDate));
			writer.WriteEndObject();
			// The body is taken before the writer is closed; the writer flushes to the
			// StringBuilder as it writes.
			strBody = sw.ToString();
			writer.Close();
			// end of message body
			sb.Clear();
			string reqParam = string.Format(REST_FOLDERS_OP, fld.ID);
			JObject jresult = ExecuteHttpPostRequest(strServerURL + reqParam, strBody, ref strjson);
			// Each level is checked so that a response without data or without the id field leaves
			// newfldid null instead of throwing; -1 is then returned.
			if (jresult != null && jresult.HasValues && jresult[JSON_FIELD_LABEL_DATA] != null && jresult[JSON_FIELD_LABEL_DATA][JSON_FIELD_LABEL_RELATED_DOCUMENTS_ID] != null)
			{
				newfldid = jresult[JSON_FIELD_LABEL_DATA][JSON_FIELD_LABEL_RELATED_DOCUMENTS_ID].ToString();
			}
			Log.TraceExit(string.Format("requestUrl : {0}, folder profile : {1}, time : {2} ms, op-id : {3}.", strServerURL + string.Format(REST_FOLDERS_OP, fld.ID), strBody, (DateTime.Now - dtBeginTimer).TotalMilliseconds, m_strOpId));
			return (newfldid != null) ? 0 : -1;
		}

		/// <summary>
		/// To delete an existing document. Document can be deleted only if it is not checked-out by anyone else
		/// </summary>
		/// <param name="docObj">Document to be deleted</param>
		/// <param name="strjson">The full value of the json response for the call</param>
		/// <returns>0 on success; code less than 0 on failure</returns>
		public int DeleteDocument(IWObject docObj, ref string strjson)
		{
			Log.TraceEnter();
			DateTime dtBeginTimer = DateTime.Now;
			if (!TokenExists())
			{
				Log.TraceExit("return : -1, reason : no connection");
				return -1;
			}

			// docObj is not checked for null before this call.
			string strServerURL = GetV2URL(docObj);
			if (string.IsNullOrEmpty(strServerURL))
			{
				return -1;
			}

			string reqParam = string.Format(REST_DOCUMENT_OP, docObj.ID);
			// The result object is ignored; success depends only on the last HTTP status code
			// being exactly 200, so other 2xx codes count as failure.
			ExecuteHttpDeleteRequest(strServerURL + reqParam, "", ref strjson);
			Log.TraceExit(string.Format("requestUrl : {0}, time : {1} ms, op-id : {2}.", strServerURL + reqParam, (DateTime.Now - dtBeginTimer).TotalMilliseconds, m_strOpId));
			if (m_iLastHttpReturnCode != 200)
				return -1;
			else
				return 0;
		}
	}
}
