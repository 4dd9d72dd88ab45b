/*
 * Client-side calls to a version 2 REST service for filing folders, custom table entries, captions
 * and workspace folders. Each public method checks TokenExists before any request. It then builds
 * its URL from GetV2URL plus a route constant and often a query string, and hands it to one of the
 * ExecuteHttp request helpers. The lookups fall back to m_strPreferredDatabase when no database is
 * given, and custom table items in replies pass through CreateCustomAttributeObjectFromJToken.
 * Methods mostly return -1 for a missing token or unsupported input and 0 otherwise, logging with
 * Log.TraceEnter and Log.TraceExit along with elapsed time and m_strOpId.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Dynamic;
using System.Diagnostics;
using System.Security;

using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WeldaVo.Server.Rest.Service
{
	public partial class iClientV2 : weldaVo.IWInterfaces.IiClientV2
	{
		/// <summary>
		/// Turns a JSON token into a DateTime, giving DateTime(0), with ticks zero, when the token
		/// is null or neither conversion works. It first tries a direct conversion, which suits
		/// tokens already holding a date. If that throws, it reads the token as a long and passes
		/// it to MiscUtility.FromUnixTime, and a second failure is swallowed.
		/// </summary>
		protected DateTime ConvertTokenObjectToDateTime(JToken pVal)
		{
			DateTime dtReturn = new DateTime(0);

			if (pVal != null)
			{
				try
				{
					dtReturn = (DateTime)Convert.ChangeType(pVal, typeof(DateTime));
				}
				catch
				{
					try
					{
						dtReturn = MiscUtility.FromUnixTime((long)Convert.ChangeType(pVal, typeof(long)));
					}
					catch { }
				}
			}

			return dtReturn;
		}

		/// <summary>
		/// Sends the folder's settings as a compact JSON body in a PUT to filing-folders/{sid}. The
		/// reply from ExecuteHttpPutRequest is not examined and strjson is untouched, so after the
		/// two guard checks the method returns 0 whatever the server answered.
		/// </summary>
		public int UpdateFilingFolder(string strDatabase, IWFilingFolder filingfolder, ref string strjson)
		{
			Log.TraceEnter();
			DateTime dtStartTime = DateTime.Now;

			if (!TokenExists()) // no connection made yet
			{
				Log.TraceExit("return : -1, reason : no connection");
				return -1;
			}

			if (filingfolder == null)
			{
				Log.TraceExit("return : -1, reason: missing filingfolder;");
				return -1;
			}

			string sJsonBody = string.Empty;
			using (StringWriter w = new StringWriter(new StringBuilder()))
			{
				using (JsonWriter writer = new JsonTextWriter(w))
				{
					writer.Formatting = Formatting.None;

					writer.WriteStartObject();

					writer.WritePropertyName("client_type");
					writer.WriteValue(filingfolder.client_type);

					writer.WritePropertyName("request_type");
					writer.WriteValue(filingfolder.request_type);

					writer.WritePropertyName("filing_option");
					writer.WriteValue(filingfolder.filing_option);

					writer.WritePropertyName("folder_id");
					// folder_id goes through Convert.ToInt32, so the JSON carries a number; a
					// value that does not convert to a 32-bit integer throws here.
					writer.WriteValue(Convert.ToInt32(filingfolder.folder_id));

					writer.WritePropertyName("enabled");
					// The boolean is sent as the string "Y" or "N", not as JSON true or false.
					writer.WriteValue(filingfolder.enabled ? "Y" : "N");

					writer.WritePropertyName("mailbox_folder_id");
					writer.WriteValue(filingfolder.folder_entryid);

					writer.WritePropertyName("mailbox_id");
					writer.WriteValue(filingfolder.store_entryid);

					// mailbox_owner is left out of the body entirely when null or empty, while the
					// other mailbox fields are always written.
					if (!string.IsNullOrEmpty(filingfolder.mailbox_owner))
					{
						writer.WritePropertyName("mailbox_owner");
						writer.WriteValue(filingfolder.mailbox_owner);
					}

					writer.WritePropertyName("change_when");
					writer.WriteValue(filingfolder.ChangeWhen.ToUTCFormat());

					writer.WritePropertyName("sync_when");
					writer.WriteValue(filingfolder.SyncWhen.ToUTCFormat());

					writer.WritePropertyName("properties");
					writer.WriteStartObject();
					// Each other_properties entry is split on '='; the first piece is the key and
					// the second the value, so "color=red" becomes "color":"red" and "a=b=c"
					// becomes "a":"b".
					foreach (string s in filingfolder.other_properties)
					{
						string[] pair = s.Split('=');
						writer.WritePropertyName(pair[0]);
						writer.WriteValue(pair[1]);
					}
					writer.WriteEndObject();

					// The filters array is written with the fixed values 1 and 2, whatever the
					// folder holds.
					writer.WritePropertyName("filters");
					writer.WriteStartArray();
					writer.WriteValue(1);
					writer.WriteValue(2);
					writer.WriteEndArray();

					writer.WriteEndObject(); // Write end object

					sJsonBody = w.ToString();
				}
			}

			string strBaseURL = GetV2URL(strDatabase);

			HttpWebRequest httpWebRequest = createHttpWebRequest(strBaseURL + string.Format("filing-folders/{0}", filingfolder.sid));

			httpWebRequest.Method = "PUT";
			httpWebRequest.KeepAlive = true;

			var pJsonValueReturned = ExecuteHttpPutRequest(httpWebRequest, sJsonBody, true);

			Log.TraceExit(string.Format("requestUrl : {0}, sendJson : {1}, time : {2}, op-id : {3}", strBaseURL + string.Format("filing-folders/{0}", filingfolder.sid), sJsonBody, (DateTime.Now - dtStartTime).TotalSeconds, m_strOpId ));

			return 0;
		}

		/// <summary>
		/// Deletes a filing folder by sid, trying the plural filing-folders route while
		/// m_bNewAPISupported is true and the singular filing-folder route otherwise.
		/// m_bNewAPISupported is shared state: once the singular route answers with a non-null
		/// reply, the flag is cleared and later calls go straight to the singular route.
		/// </summary>
		public int DeleteFilingFolder(string strDatabase, Int64 sid, ref string strjson)
		{
			Log.TraceEnter();
			DateTime dtStartTime = DateTime.Now;

			if (!TokenExists()) // no connection made yet
			{
				Log.TraceExit("return : -1, reason : no connection");
				return -1;
			}

			string strBaseURL = GetV2URL(strDatabase);

			JObject pJsonValueReturned = null;
			if (m_bNewAPISupported)
				pJsonValueReturned = ExecuteHttpDeleteRequest(strBaseURL + string.Format("filing-folders/{0}", sid), "", ref strjson);
			// A null reply from the plural route, or the flag already being false, leads to the
			// singular route; strjson is reset first so text from the earlier attempt does not
			// remain.
			if (pJsonValueReturned == null || !m_bNewAPISupported)
			{
				strjson = "";
				pJsonValueReturned = ExecuteHttpDeleteRequest(strBaseURL + string.Format("filing-folder/{0}", sid), "", ref strjson);
				if (pJsonValueReturned != null)
				{
					m_bNewAPISupported = false;
				}
			}

			// The logged URL always shows the plural route even when the singular one was used,
			// and 0 is returned whether or not either delete gave a reply.
			Log.TraceExit(string.Format("requestUrl : {0}, time : {1}, op-id : {2}", strBaseURL + string.Format("filing-folders/{0}", sid), (DateTime.Now - dtStartTime).TotalSeconds, m_strOpId ));

			return 0;
		}

		/// <summary>
		/// Fetches one entry of a custom table by type and alias, sending the type as its integer
		/// value. customAtti stays null when the reply is null or empty or its data field has no
		/// values, yet the method still returns 0, so callers must check customAtti rather than the
		/// return code.
		/// </summary>
		public int GetCustomTableEntry(WCustomAttributType customType, string alias, string database, out IWCustomAttribute customAtti, ref string strjson)
		{
			customAtti = null;

			Log.TraceEnter();

			DateTime dt = DateTime.Now;

			if (!TokenExists())
			{
				Log.TraceExit("return : -1, reason : no connection");
				return -1;
			}

			if (string.IsNullOrEmpty(database))
			{
				database = m_strPreferredDatabase;
			}

			var strBaseURL = GetV2URL(database);
			string strUrl = strBaseURL + string.Format(REST_GET_CUSTOM_TABLE_ENTRY, (int)customType, alias);

			JObject pJsonValueReturned = ExecuteHttpGetRequest(strUrl, ref strjson);
			if (pJsonValueReturned != null && pJsonValueReturned.HasValues)
			{
				customAtti = CreateCustomAttributeObjectFromJToken(pJsonValueReturned[JSON_FIELD_LABEL_DATA]);
			}

			// The logged URL formats customType without the int cast, so the enum name appears
			// where the request used the number.
			Log.TraceExit(string.Format("requestUrl : {0}, time : {1} ms, op-id : {2}.", strBaseURL + string.Format(REST_GET_CUSTOM_TABLE_ENTRY, customType, alias), (DateTime.Now - dt).TotalMilliseconds, m_strOpId));

			return 0;
		}

		/// <summary>
		/// Fetches a child entry under a parent alias. Only two types are handled: WD_CUSTOM2
		/// requests the table pair 1 and 2, and WD_CUSTOM30 the pair 29 and 30; any other type
		/// returns -1 without a TraceExit call.
		/// </summary>
		public int GetChildCustomTableEntry(WCustomAttributType customType, string parentAlias, string childAlias, string database, out IWCustomAttribute customAtti, ref string strjson)
		{
			customAtti = null;

			Log.TraceEnter();

			DateTime dt = DateTime.Now;

			JObject pJsonValueReturned = null;

			if (!TokenExists())
			{
				Log.TraceExit("return : -1, reason : no connection");
				return -1;
			}

			if (string.IsNullOrEmpty(database))
			{
				database = m_strPreferredDatabase;
			}

			var strBaseURL = GetV2URL(database);

			if (customType == WCustomAttributType.WD_CUSTOM2)
			{
				pJsonValueReturned = ExecuteHttpGetRequest(strBaseURL + string.Format(REST_GET_CHILD_CUSTOM_TABLE_ENTRY, 1, parentAlias, 2, childAlias), ref strjson);
			}
			else if (customType == WCustomAttributType.WD_CUSTOM30)
			{
				pJsonValueReturned = ExecuteHttpGetRequest(strBaseURL + string.Format(REST_GET_CHILD_CUSTOM_TABLE_ENTRY, 29, parentAlias, 30, childAlias), ref strjson);
			}
			else
				return -1;

			if (pJsonValueReturned != null && pJsonValueReturned.HasValues)
			{
				customAtti = CreateCustomAttributeObjectFromJToken(pJsonValueReturned[JSON_FIELD_LABEL_DATA]);
			}

			// These log lines show the route without the base URL.
			if(customType == WCustomAttributType.WD_CUSTOM2)
				Log.TraceExit(string.Format("requestUrl : {0}, time : {1} ms, op-id : {2}.", string.Format(REST_GET_CHILD_CUSTOM_TABLE_ENTRY, 1, parentAlias, 2, childAlias), (DateTime.Now - dt).TotalMilliseconds, m_strOpId));
			else if (customType == WCustomAttributType.WD_CUSTOM30)
				Log.TraceExit(string.Format("requestUrl : {0}, time : {1} ms, op-id : {2}.", string.Format(REST_GET_CHILD_CUSTOM_TABLE_ENTRY, 29, parentAlias, 30, childAlias ), (DateTime.Now - dt).TotalMilliseconds, m_strOpId));

			return 0;
		}

		/// <summary>
		/// Fetches captions for a comma-separated alias list, giving the raw reply back in strjson
		/// without parsing it into objects. It returns 0 only when the reply is non-null and has
		/// values and strjson is not empty; otherwise it returns -1.
		/// </summary>
		public int GetCaptionsByIDs(string database, out string strjson, string ids = null, int limit = MAX_LIMIT)
		{
			Log.TraceEnter();
			strjson = string.Empty;

			if (!TokenExists()) // no connection made yet
			{
				Log.TraceExit("return : -1, reason: no connection");
				return -1;
			}

			if (string.IsNullOrEmpty(database))
			{
				database = m_strPreferredDatabase;
			}

			var strBaseURL = GetV2URL(database);

			// The locale comes from Locale.CustomUICulture when set, otherwise from the thread's
			// UI culture; its LCID is passed through RemapLocales and sent as both locale and
			// preferred_locale.
			System.Globalization.CultureInfo currentLocale = Locale.CustomUICulture != null ? Locale.CustomUICulture : System.Globalization.CultureInfo.CurrentUICulture;
			int preferred_locale = RemapLocales(currentLocale.LCID);

			JObject pJsonValueReturned = null;

			DateTime dt = DateTime.Now;

			// Trailing commas are stripped, so "a,b,," becomes "a,b"; a null or empty ids is left
			// as it is and still added through the helper.
			if (!string.IsNullOrEmpty(ids))
				ids = ids.TrimEnd(',');

			// A limit of 0 means MAX_LIMIT; negative values pass through unchanged.
			if (limit == 0)
				limit = MAX_LIMIT;

			var strUrl = string.Empty;
			var bFirst = true;

			// strUrl and bFirst are passed by reference through every helper call, so the order of
			// these calls fixes the order of the query items.
			AddQueryStringItemString(ref strUrl, ref bFirst, "alias", ids);
			AddQueryStringItemLong(ref strUrl, ref bFirst, "locale", preferred_locale);
			AddQueryStringItemLong(ref strUrl, ref bFirst, "limit", limit);
			AddQueryStringItemLong(ref strUrl, ref bFirst, "preferred_locale", preferred_locale);

			pJsonValueReturned = ExecuteHttpGetRequest(strBaseURL + REST_GET_CAPTIONS + strUrl, ref strjson);

			int nReturn = -1;
			if (pJsonValueReturned != null && pJsonValueReturned.HasValues && !string.IsNullOrEmpty(strjson))
			{
				nReturn = 0;
			}

			Log.TraceExit(string.Format("requestUrl : {0}, time : {1} ms, op-id : {2}.", strBaseURL + REST_GET_CAPTIONS + strUrl, (DateTime.Now - dt).TotalMilliseconds, m_strOpId));

			return nReturn;
		}

		/// <summary>
		/// Any LCID other than the one mapped below is returned as it is, e.g. 0x0409 stays 0x0409.
		/// </summary>
		protected int RemapLocales(int nLocale)
		{
			if (nLocale == 0x0c0a) // Spanish (Spain, Modern Sort)
			{
				return 0x040a; // Spanish (Spain, Traditional Sort)
			}
			return nLocale;
		}

		/// <summary>
		/// Searches one custom table, paging with iLimit and iOffset, and begins_with chooses a
		/// starts_with or contains match on query. When the data field is missing or empty,
		/// cusAttrs stays null and iTotalCount stays 0, yet 0 is still returned.
		/// </summary>
		public int SearchCustomTableEntries(WCustomAttributType customType, int iLimit, int iOffset, string query, bool bTotalFlag, string database, out IWCustomAttributes cusAttrs, out int iTotalCount, ref string strjson, bool begins_with = true)
		{
			Log.TraceEnter();
			DateTime dt = DateTime.Now;

			iTotalCount = 0;
			cusAttrs = null;

			if (!TokenExists())
			{
				Log.TraceExit(string.Format("no token found : wctype : {0}, limit : {1}, offset : {2}, bTotal : {3}, query : {4}", customType, iLimit, iOffset, bTotalFlag, query));
				return -1;
			}

			if (string.IsNullOrEmpty(database))
			{
				database = m_strPreferredDatabase;
			}

			var strBaseURL = GetV2URL(database);

			var strUrl = string.Empty;
			var bFirst = true;
			AddQueryStringItemLong(ref strUrl, ref bFirst, "limit", iLimit);
			AddQueryStringItemLong(ref strUrl, ref bFirst, "offset", iOffset);
			AddQueryStringItemBool(ref strUrl, ref bFirst, "total", bTotalFlag);
			// The query is URL-encoded before being added, so text such as "a b&c" reaches the
			// server as one value rather than splitting the query string.
			AddQueryStringItemString(ref strUrl, ref bFirst, "query", WebUtility.UrlEncode(query));
			AddQueryStringItemString(ref strUrl, ref bFirst, "query_match_type", begins_with ? "starts_with" : "contains");

			JObject pJsonValueReturned = ExecuteHttpGetRequest(strBaseURL + string.Format(REST_SEARCH_CUSTOM_TABLE_ENTRIES, (int)customType) + strUrl, ref strjson);

			JToken dataArray = null;
			if (pJsonValueReturned != null && pJsonValueReturned.HasValues)
			{
				dataArray = pJsonValueReturned[JSON_FIELD_LABEL_DATA];
			}

			if (dataArray != null && dataArray.HasValues)
			{
				if (bTotalFlag)
				{
					// total_count is read only when a total was asked for and at least one data
					// item came back.
					iTotalCount = pJsonValueReturned.Value<int>("total_count");
				}

				WCustomAttributes objWCustomAttributes = new WCustomAttributes();
				foreach (JToken docobj in dataArray.Children())
				{
					IWCustomAttribute CustomAtti = CreateCustomAttributeObjectFromJToken(docobj);

					// Items that produce no object are skipped, so cusAttrs may hold fewer entries
					// than the data array.
					if (CustomAtti != null)
					{
						objWCustomAttributes.AddItem(CustomAtti);
					}
				}

				cusAttrs = objWCustomAttributes;
			}

			Log.TraceExit(string.Format("requestUrl : {0}, time : {1} ms, op-id : {2}.", strBaseURL + string.Format(REST_SEARCH_CUSTOM_TABLE_ENTRIES, (int)customType) + strUrl , (DateTime.Now - dt).TotalMilliseconds, m_strOpId));

			return 0;
		}

		/// <summary>
		/// Searches child entries of WD_CUSTOM2 or WD_CUSTOM30, optionally limited to one parent
		/// alias. Any other type falls to the default branch and returns -1 before the token is
		/// even checked. Unlike the other lookups here, a request that throws is caught and
		/// recorded in _lastE, m_lastError and m_iLastHttpReturnCode, and -1 is returned.
		/// </summary>
		public int SearchChildCustomTableEntries(WCustomAttributType customType, string parentAlias, int iLimit, int iOffset, string query, bool bTotalFlag, string database, out IWCustomAttributes cusAttrs, out int iTotalCount, 
												ref string strjson, bool begins_with = true)
		{
			Log.TraceEnter();
			var stopWatch = new Stopwatch();
			stopWatch.Start();

			iTotalCount = 0;
			cusAttrs = null;

			switch(customType)
			{
				case WCustomAttributType.WD_CUSTOM2:
				case WCustomAttributType.WD_CUSTOM30:
					if (!TokenExists())
					{
						stopWatch.Stop();
						Log.TraceExit(string.Format("-1; the token does not exist; wctype: {0}, limit: {1}, offset: {2}, bTotal: {3}, query: {4}, time: {5} ms, op-id: {6}", 
														customType, iLimit, iOffset, bTotalFlag, query, stopWatch.ElapsedMilliseconds, m_strOpId));
						return -1;
					}

					if (string.IsNullOrEmpty(database))
					{
						database = m_strPreferredDatabase;
					}

					var strBaseURL = GetV2URL(database);
					// An empty base URL for the chosen database ends the call with -1 before any
					// query is built.
					if (string.IsNullOrEmpty( strBaseURL))
					{
						stopWatch.Stop();
						Log.TraceExit(string.Format("-1; cannot get URL; wctype: {0}, limit: {1}, offset: {2}, bTotal: {3}, query: {4}, time: {5} ms, op-id: {6}", 
														customType, iLimit, iOffset, bTotalFlag, query, stopWatch.ElapsedMilliseconds, m_strOpId));
						return -1;
					}

					var strUrl = string.Empty;
					var bFirst = true;
					// parent_alias is sent only when given, and then comes first in the query
					// string; without it the search is not limited to one parent.
					if (!string.IsNullOrEmpty(parentAlias))
					{
						AddQueryStringItemString(ref strUrl, ref bFirst, "parent_alias", parentAlias);
					}
					AddQueryStringItemLong(ref strUrl, ref bFirst, "limit", iLimit);
					AddQueryStringItemLong(ref strUrl, ref bFirst, "offset", iOffset);
					AddQueryStringItemBool(ref strUrl, ref bFirst, "total", bTotalFlag);
					AddQueryStringItemString(ref strUrl, ref bFirst, "query", WebUtility.UrlEncode(query));
					AddQueryStringItemString(ref strUrl, ref bFirst, "query_match_type", begins_with ? "starts_with" : "contains");

					JObject pJsonValueReturned = null;
					// The route takes the child type's own number, not a parent and child pair as
					// in GetChildCustomTableEntry.
					string strRequestUrl = strBaseURL + string.Format(REST_SEARCH_CUSTOM_TABLE_ENTRIES, (int)customType) + strUrl;
					try
					{
						pJsonValueReturned = ExecuteHttpGetRequest(strRequestUrl, ref strjson);
					}
					catch( Exception ex)
					{
						_lastE = ex;
						m_lastError = ex.Message; 
						// The status code is taken from the innermost exception when it is a
						// WebException carrying an HttpWebResponse; otherwise 0 is stored, as for
						// a failure before any response arrived.
						m_iLastHttpReturnCode = (ex.GetBaseException() as WebException)?.Response is HttpWebResponse response ? (int)response.StatusCode : 0;
						Log.PublishException(ExceptionType.Error, ex, "SearchChildCustomTableEntries");
						stopWatch.Stop();
						Log.TraceExit(string.Format("-1; requestUrl: {0}, time: {1} ms, op-id: {2}", strRequestUrl, stopWatch.ElapsedMilliseconds, m_strOpId));
						return -1;
					}
					

					JToken dataArray = null;
					if (pJsonValueReturned != null && pJsonValueReturned.HasValues)
					{
						dataArray = pJsonValueReturned[JSON_FIELD_LABEL_DATA];
					}

					if (dataArray != null && dataArray.HasValues)
					{
						if (bTotalFlag)
						{
							iTotalCount = pJsonValueReturned.Value<int>("total_count");
						}

						WCustomAttributes objWCustomAttributes = new WCustomAttributes();
						foreach (JToken docobj in dataArray.Children())
						{
							IWCustomAttribute CustomAtti = CreateCustomAttributeObjectFromJToken(docobj);

							if (CustomAtti != null)
							{
								objWCustomAttributes.AddItem(CustomAtti);
							}
						}

						cusAttrs = objWCustomAttributes;
					}

					stopWatch.Stop();
					Log.TraceExit(string.Format("0; requestUrl: {0}, time: {1} ms, op-id: {2}", strRequestUrl, stopWatch.ElapsedMilliseconds, m_strOpId));
					return 0;


				default:
					stopWatch.Stop();
					Log.TraceExit(string.Format("-1; incorrect type; wctype: {0}, limit: {1}, offset: {2}, bTotal: {3}, query: {4}, time: {5} ms, op-id: {6}", 
													customType, iLimit, iOffset, bTotalFlag, query, stopWatch.ElapsedMilliseconds, m_strOpId));
					return -1;
			}
		}

		/// <summary>
		/// Lists recently used entries of WD_CUSTOM1 or WD_CUSTOM29 within since_days, with paging
		/// and an optional total. Other types return -1 without a TraceExit. The query string is
		/// built before that type check, so in that case it is simply discarded.
		/// </summary>
		public int GetRecentCustomAttibutes(WCustomAttributType wctype, long since_days, long limit, long offset, bool bTotal, string database, out IWCustomAttributes cusAttrs, out int iTotal, ref string strjson)
		{
			Log.TraceEnter();
			DateTime dt = DateTime.Now;

			cusAttrs = null;
			iTotal = 0;

			if (!TokenExists())
			{
				Log.TraceExit(string.Format("no token found : wctype : {0}, since_days : {1}, limit : {2}, offset : {3}, bTotal : {4}", wctype, since_days, limit, offset, bTotal));
				return -1;
			}

			var strUrl = string.Empty;
			var bFirst = true;
			AddQueryStringItemLong(ref strUrl, ref bFirst, "since_days", since_days);
			AddQueryStringItemLong(ref strUrl, ref bFirst, "limit", limit);
			AddQueryStringItemLong(ref strUrl, ref bFirst, "offset", offset);
			AddQueryStringItemBool(ref strUrl, ref bFirst, "total", bTotal);

			if (string.IsNullOrEmpty(database))
			{
				database = m_strPreferredDatabase;
			}

			var strBaseURL = GetV2URL(database);
			JObject pJsonValueReturned;

			// The route takes the type's table number, 1 or 29.
			if (wctype == WCustomAttributType.WD_CUSTOM1)
			{
				pJsonValueReturned = ExecuteHttpGetRequest(strBaseURL + string.Format(REST_CUSTOM_RECENT, 1) + strUrl, ref strjson);
			}
			else if(wctype == WCustomAttributType.WD_CUSTOM29)
			{
				pJsonValueReturned = ExecuteHttpGetRequest(strBaseURL + string.Format(REST_CUSTOM_RECENT, 29) + strUrl, ref strjson);
			}
			else
				return -1;
			
			JToken dataArray = null;
			if (pJsonValueReturned != null && pJsonValueReturned.HasValues)
			{
				dataArray = pJsonValueReturned[JSON_FIELD_LABEL_DATA];
			}

			if (dataArray != null && dataArray.HasValues)
			{
				if (bTotal)
				{
					iTotal = pJsonValueReturned.Value<int>("total_count");
				}

				WCustomAttributes objWCustomAttributes = new WCustomAttributes();
				foreach (JToken docobj in dataArray.Children())
				{
					IWCustomAttribute CustomAtti = CreateCustomAttributeObjectFromJToken(docobj);

					if (CustomAtti != null)
					{
						objWCustomAttributes.AddItem(CustomAtti);
					}
				}

				cusAttrs = objWCustomAttributes;
			}

			// Only the two handled types reach this point, so the else branch covers WD_CUSTOM29.
			if (wctype == WCustomAttributType.WD_CUSTOM1)
				Log.TraceExit(string.Format("requestUrl : {0}, time : {1} ms, op-id : {2}.", strBaseURL + string.Format(REST_CUSTOM_RECENT, 1) + strUrl, (DateTime.Now - dt).TotalMilliseconds, m_strOpId));
			else
				Log.TraceExit(string.Format("requestUrl : {0}, time : {1} ms, op-id : {2}.", strBaseURL + string.Format(REST_CUSTOM_RECENT, 29) + strUrl, (DateTime.Now - dt).TotalMilliseconds, m_strOpId));

			return 0;
		}

		/// <summary>
		/// Creates a folder under the workspace object fld by posting a JSON profile, and stores
		/// the new folder's id in newfldid. The base URL comes from fld itself rather than a
		/// database name, and an empty one returns -1 with no TraceExit. newfldid is null on entry
		/// and stays null unless the reply's data field carries the id field.
		/// </summary>
		public int CreateFolderInWorkspace(IWObject fld, IWFolderProfile fldprof, ref string newfldid, ref string strjson)
		{
			Log.TraceEnter();
			DateTime dt = DateTime.Now;
			newfldid = null;

			if (!TokenExists()) // no connection made yet
			{
				Log.TraceExit("return : -1, reason : no connection");
				return -1;
			}

			string strBaseURL = GetV2URL(fld);
			if (string.IsNullOrEmpty(strBaseURL))
				return -1;


			string strJsonBody = "";

			StringBuilder jbBuilder = new StringBuilder();
			StringWriter w = new StringWriter(jbBuilder);
			JsonWriter writer = new JsonTextWriter(w);
			writer.Formatting = Formatting.None;

			writer.WriteStartObject();

			// Name, description, owner and default_security are each left out when null or empty;
			// edit_date is always sent.
			if (!string.IsNullOrEmpty(fldprof.Name) )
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
			writer.WriteValue(fldprof.EditDate.ToUTCFormat());

			writer.WriteEndObject();

			// The text is taken before the writer is closed, and the builder is cleared afterwards
			// because strJsonBody already holds its own string.
			strJsonBody = w.ToString();
			writer.Close();
			jbBuilder.Clear();

			JObject pJsonValueReturned = ExecuteHttpPostRequest(strBaseURL + string.Format(REST_CREATE_FOLDER_IN_WORKSPACE, fld.ID), strJsonBody, ref strjson);

			if (pJsonValueReturned != null && pJsonValueReturned.HasValues)
			{
				string sTemp = pJsonValueReturned[JSON_FIELD_LABEL_DATA] != null ? pJsonValueReturned[JSON_FIELD_LABEL_DATA][JSON_FIELD_LABEL_RELATED_DOCUMENTS_ID]?.ToString() : null;
				if( sTemp != null)
					newfldid = sTemp;
			}

			Log.TraceExit(string.Format("requestUrl : {0}, folder profile : {1}, time : {2} ms, op-id : {3}.", strBaseURL + string.Format(REST_CREATE_FOLDER_IN_WORKSPACE, fld.ID), strJsonBody, (DateTime.Now - dt).TotalMilliseconds, m_strOpId));

			return 0;
		}


		/// <summary>
		/// Splits an id of the form database!sid at the first '!'. For example, "DB1!345" gives
		/// "DB1" with sid "345", and "A!B!C" gives "A" with sid "B!C".
		/// </summary>
		private string ParseDatabaseNameFromID(string id, out string sid)
		{
			sid = string.Empty;
			var databaseName = string.Empty;

			if (string.IsNullOrEmpty(id))
				return databaseName;

			//if id contains an 'id./123'; then isolate the part before the '!'
			var indexSepartor = id.IndexOf("!");

			// No '!' (index -1) or a leading one as in "!345" (index 0) returns an empty name and
			// leaves sid empty.
			if (indexSepartor <= 0)
				return databaseName;


			databaseName = id.Substring(0, indexSepartor);

			//extract the sid part
			sid = id.Substring(indexSepartor + 1);

			return databaseName;
		}

		/// <summary>
		/// Builds a request for the given URL with the system proxy and user agent from
		/// imWebRequest. A string that Uri cannot parse is swallowed and null is returned, so
		/// callers get null instead of an exception. Being virtual, a derived class can replace how
		/// requests are made.
		/// </summary>
		protected virtual HttpWebRequest createHttpWebRequest(string requestString)
		{
			Uri requestUri = null;
			try
			{
				requestUri = new Uri(requestString);
			}
			catch
			{
			}

			if (requestUri != null)
			{
				HttpWebRequest httpWebRequest = (HttpWebRequest)System.Net.WebRequest.Create(requestUri);
				httpWebRequest.Proxy = imWebRequest.GetSystemWebProxy();
				httpWebRequest.UserAgent = imWebRequest.GetUserAgentInfo();
				return httpWebRequest;
			}

			return null;
		}

		/// <summary>
		/// Maps one JSON item to a WCustomAttribute. A null token, or one with no values, yields
		/// null before TraceExit is logged. Missing fields leave the matching properties at their
		/// defaults.
		/// </summary>
		private IWCustomAttribute CreateCustomAttributeObjectFromJToken(JToken docobj)
		{
			Log.TraceEnter();

			if (docobj == null || !docobj.HasValues)
			{
				return null;
			}

			DateTime dt = DateTime.Now;

			IWCustomAttribute cusAttri = new WCustomAttribute();

			if (docobj[JSON_FIELD_LABEL_RELATED_DOCUMENTS_ID] != null)
			{
				// The item's id field, keyed by JSON_FIELD_LABEL_RELATED_DOCUMENTS_ID, becomes
				// Name.
				cusAttri.Name = docobj[JSON_FIELD_LABEL_RELATED_DOCUMENTS_ID].ToString();
			}

			if (docobj["description"] != null)
			{
				cusAttri.Description = docobj["description"].ToString();
			}

			if (docobj["wstype"] != null)
			{
				// Only custom1 to custom12, custom29 and custom30 are recognised; any other wstype
				// string leaves WSType unset.
				switch (docobj["wstype"].ToString())
				{
					case "custom1":
						cusAttri.WSType = WCustomAttributType.WD_CUSTOM1;
						break;
					case "custom2":
						cusAttri.WSType = WCustomAttributType.WD_CUSTOM2;
						break;
					case "custom3":
						cusAttri.WSType = WCustomAttributType.WD_CUSTOM3;
						break;
					case "custom4":
						cusAttri.WSType = WCustomAttributType.WD_CUSTOM4;
						break;
					case "custom5":
						cusAttri.WSType = WCustomAttributType.WD_CUSTOM5;
						break;
					case "custom6":
						cusAttri.WSType = WCustomAttributType.WD_CUSTOM6;
						break;
					case "custom7":
						cusAttri.WSType = WCustomAttributType.WD_CUSTOM7;
						break;
					case "custom8":
						cusAttri.WSType = WCustomAttributType.WD_CUSTOM8;
						break;
					case "custom9":
						cusAttri.WSType = WCustomAttributType.WD_CUSTOM9;
						break;
					case "custom10":
						cusAttri.WSType = WCustomAttributType.WD_CUSTOM10;
						break;
					case "custom11":
						cusAttri.WSType = WCustomAttributType.WD_CUSTOM11;
						break;
					case "custom12":
						cusAttri.WSType = WCustomAttributType.WD_CUSTOM12;
						break;
					case "custom29":
						cusAttri.WSType = WCustomAttributType.WD_CUSTOM29;
						break;
					case "custom30":
						cusAttri.WSType = WCustomAttributType.WD_CUSTOM30;
						break;
				}
			}

			if (docobj["enabled"] != null)
			{
				// Convert.ToBoolean accepts "True" or "False" in any case, which is how a JSON
				// boolean token prints; other text such as "Y" throws FormatException here.
				cusAttri.Enabled = Convert.ToBoolean(docobj["enabled"].ToString());
			}

			Log.TraceExit(string.Format("time : {0} ms.", (DateTime.Now - dt).TotalMilliseconds));

			return cusAttri;
		}
	}
}
