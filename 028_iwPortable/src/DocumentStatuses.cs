/*
 * Turns a JSON array of document descriptions into a JSON status report. Each array element
 * becomes a WDocument. Elements with a non-empty ID are resolved through WDocumentManager to the
 * object at their full local path. Each distinct ID yields one DocumentStatus, which is known when
 * the resolved object has an ID and unknown otherwise. The list is serialized with Json.NET and
 * spliced into a fixed wrapper string.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using Com.weldaVo.iwCommandUtilities;

namespace iwPortable
{
	public class DocumentStatuses
	{
		/// <summary>
		/// The placeholder is filled by plain text substitution, so an empty input array yields {
		/// "data": { "statuses": [] } }.
		/// </summary>
		const string DATA_WRAPPER = "{ \"data\": { \"statuses\": %statuses% } }";

		static WDocument GetWDocumentFromJson(string json)
		{
			return new WDocument(json, serverUrl: null, localDoc: null);
		}

		static List<WDocument> GetWDocumentListFromJson(string json)
		{
			List<WDocument> list = new List<WDocument>();
			// JArray.Parse throws on input that is not a JSON array; each element is re-serialized
			// and handed to WDocument as its own JSON string.
			foreach (JToken element in JArray.Parse(json))
			{
				list.Add(GetWDocumentFromJson(element.ToString()));
			}
			return list;
		}

		static Dictionary<string, DocPair> GetWDocumentsFromPaths(List<WDocument> inputDocs)
		{
			IWOptions iWOptions = WServerMgr.Instance.Options;
			Dictionary<string, DocPair> dictionary = new Dictionary<string, DocPair>();
			foreach (WDocument item in inputDocs)
			{
				// Items without an ID are dropped here and never get a status entry. When two
				// items share an ID only the first pair is kept, though the path lookup still runs
				// for the later ones.
				if (!string.IsNullOrEmpty(item.ID))
				{
					IWDocument wObjectFromPath = WDocumentManager.GetWObjectFromPath(WDocumentManager.GetDocumentFullPath(item, iWOptions, fromNRTClientUpload: false, isWorkspace: false));
					DocPair value = new DocPair(item, wObjectFromPath);
					if (!dictionary.ContainsKey(item.ID))
					{
						dictionary.Add(item.ID, value);
					}
				}
			}
			return dictionary;
		}

		static List<DocumentStatus> GetStatusesFromDocs(Dictionary<string, DocPair> wDocs)
		{
			List<DocumentStatus> list = new List<DocumentStatus>();
			foreach (KeyValuePair<string, DocPair> wDoc in wDocs)
			{
				DocumentStatus item = new DocumentStatus(wDoc.Key, wDoc.Value);
				list.Add(item);
			}
			return list;
		}

		public static string GetDocumentStatuses(string jsonDocsArray)
		{
			JsonSerializerSettings settings = new JsonSerializerSettings();
			List<DocumentStatus> statusesFromDocs = GetStatusesFromDocs(GetWDocumentsFromPaths(GetWDocumentListFromJson(jsonDocsArray)));
			return DATA_WRAPPER.Replace("%statuses%", JsonConvert.SerializeObject(statusesFromDocs, settings));
		}
	}

	public class DocumentStatus
	{
		public string database;

		public string id;

		public object status;

		public string wstype = "";

		public DocumentStatus(string docid, DocPair docPair)
		{
			IWDocument newDocument = docPair.NewDocument;
			// A resolved document with an ID supplies every field. Otherwise the requested ID is
			// echoed back with the input document's database and type, and an unknown status whose
			// is_status_known stays false.
			if (newDocument != null && !string.IsNullOrEmpty(newDocument.ID))
			{
				database = newDocument.Database;
				id = newDocument.ID;
				wstype = WSTypeToString(newDocument.WSType);
				status = new StatusKnown(newDocument.IsCheckedOut, newDocument.InUse);
				return;
			}
			id = docid;
			newDocument = docPair.InputDocument;
			database = ((newDocument != null) ? newDocument.Database : string.Empty);
			wstype = ((newDocument != null) ? WSTypeToString(newDocument.WSType) : string.Empty);
			status = new StatusUnknown();
		}

		string WSTypeToString(WSTypes type)
		{
			// Only WST_Email maps to "email"; every other workspace type is reported as
			// "document".
			if (type != WSTypes.WST_Email)
			{
				return "document";
			}
			return "email";
		}
	}

	public class StatusUnknown
	{
		public bool is_status_known;
	}

	public class StatusKnown : StatusUnknown
	{
		public bool is_checked_out;

		public bool in_use;

		public StatusKnown(bool checked_out, bool locked)
		{
			is_checked_out = checked_out;
			in_use = locked;
			is_status_known = true;
		}
	}

	public class DocPair
	{
		public WDocument InputDocument { get; private set; }

		public IWDocument NewDocument { get; private set; }

		public DocPair(WDocument InputDoc, IWDocument NewDoc)
		{
			InputDocument = InputDoc;
			NewDocument = NewDoc;
		}
	}
}
