/*
 * Fetches configuration files and document data from the REST service for the partial iClientV2
 * class, and downloads document content and checkouts to local paths. Most public methods first
 * check TokenExists, build a URL from GetV2URL or CustomerRestEndPoint, and then call
 * ExecuteHttpGetRequest for JSON or ExecuteHttpGetStreamRequest for file bodies, returning 0 or
 * -1. GetConfigFieldFiles gets the file list through GetConfigFilesInfo, downloads changed files
 * into a staging folder through GetConfigFile, and saves a manifest naming local files to delete.
 * The IWDocument overload of GetDocumentFile downloads to a temp file through the IWObject
 * overload, checks the size, copies it out and notifies plug-ins before and after.
 * CheckoutDocument posts JSON and streams the reply to a file, retrying once after Relogin when
 * the server answers 401.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using weldaVo.Work;
using weldaVo.Utilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Work.Tools;
using Com.weldaVo.iwCommandUtilities;


namespace WeldaVo.Server.Rest.Service
{
    public partial class iClientV2 : IiClientV2
    {
        /// <summary>
        /// Gets the config file.
        /// </summary>
        /// <param name="configFileURL">The config file URL.</param>
        /// <param name="filepath">The filepath.</param>
        /// <param name="database">The database.</param>
        /// <param name="strJson">The string json.</param>
        /// <returns></returns>
        public int GetConfigFile(string configFileURL, string filepath, string database, ref string strJson)
        {
            Log.TraceEnter(0);
            DateTime dtStart = DateTime.Now;

            // Return document contents
            if (TokenExists() == false || string.IsNullOrWhiteSpace(filepath))
            {
                // TokenExists is asked again only to choose which reason to log; either failure
                // returns -1 before any directory work or request.
                if (TokenExists() == false)
                {
                    Log.TraceExit($"return : -1, reason : no connection, detail : can't get document {configFileURL}.", 0);
                }
                else
                {
                    Log.TraceExit($"return : -1, reason : path for {configFileURL} is either null or empty.", 0);
                }

                return -1;
            }

            // The parent folder is created so the stream download can write the file; for
            // "C:\cfg\a.xml" the folder is "C:\cfg".
            String strDir = Directory.GetParent(filepath).FullName;
            if (!Directory.Exists(strDir))
            {
                Directory.CreateDirectory(strDir);
            }
            if (File.Exists(filepath))
            {
                // Resetting attributes on an existing file, such as read-only, lets the download
                // overwrite it.
                File.SetAttributes(filepath, FileAttributes.Normal);
            }

            // An empty database name falls back to the preferred database.
            if (String.IsNullOrEmpty(database))
            {
                database = m_strPreferredDatabase;
            }
            // baseUrl only gates the call and appears in the exit log; the request itself uses
            // configFileURL exactly as given.
            var baseUrl = GetV2URL(database);

            if (string.IsNullOrEmpty(baseUrl))
            {
                return -1;
            }

            HttpWebRequest webreq = createHttpWebRequest(configFileURL);
            webreq.Method = WebRequestMethods.Http.Get;

            // The response body is written to filepath, and the helper's bool becomes 0 on success
            // or -1 on failure.
            var success = ExecuteHttpGetStreamRequest(webreq, filepath);

            int rv = success ? 0 : -1;
            Log.TraceExit($"requestUrl : {baseUrl + configFileURL}, time : {(DateTime.Now - dtStart).TotalMilliseconds} ms, op-id : {m_strOpId}.", 0);
            return rv;
        }

        /// <summary>
        /// Gets the configuration fields.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="defaultConfigurationFolderPath">the default config folder path</param>
        /// <param name="specificConfigurationFolderPaths">mapping of file name to folder path, if no entry, use default path</param>
        /// <param name="stagingFilePath">the staging file path</param>
        /// <param name="database">The database.</param>
        /// <returns></returns>
        public int GetConfigFieldFiles(string fieldName, string defaultConfigurationFolderPath, Dictionary<string, string> specificConfigurationFolderPaths, string stagingFilePath, string database)
        {
            Log.TraceEnter(0);
            var startTime = DateTime.Now;


            // Return document contents
            if (TokenExists() == false)
            {
                Log.TraceExit(
                    $"return : -1, reason : no connection, detail : can't get files for field {fieldName} to place at path {stagingFilePath}.",
                    0);
                return -1;
            }

            if (string.IsNullOrWhiteSpace(stagingFilePath))
            {
                Log.TraceExit(
                    $"return : -1, reason : path {stagingFilePath} is either null or empty.",
                    0);
                return -1;
            }

            if (String.IsNullOrWhiteSpace(defaultConfigurationFolderPath))
            {
                Log.TraceExit(
                    $"return : -1, reason : path {defaultConfigurationFolderPath} is either null or empty.",
                    0);
                return -1;
            }

            IWConfigFileInfos cfgInfos = null;
            var strjson = string.Empty;
            // The return code of GetConfigFilesInfo is not checked; only a null cfgInfos matters,
            // and in that case nothing is downloaded, no manifest is written, and 0 is still
            // returned.
            GetConfigFilesInfo(fieldName, database, out cfgInfos, ref strjson);

            if (cfgInfos != null)
            {
                // handledFiles holds the bare name "typeMapping.config" plus the full destination
                // path of each listed file. The check in the deletion pass accepts a match on
                // either form, so a file with that bare name is never scheduled for deletion in
                // any folder.
                var handledFiles = new HashSet<string> { "typeMapping.config" };
                foreach (IWConfigFileInfo cfgInfo in cfgInfos)
                {
                    var strJson = string.Empty;
                    var fileNameWithExt = cfgInfo.filename + "." + cfgInfo.extension;
                    // The file is downloaded into the staging folder, but its timestamp is
                    // compared against the copy in the destination folder. For "a.xml", staging
                    // "S", default "D" and a map {"a.xml": "X"}, the download goes to S\a.xml and
                    // the comparison reads X\a.xml.
                    var fullPathFileName = Path.Combine(stagingFilePath, fileNameWithExt);
                    string specialConfigurationFolderPath;
                    // The dictionary key is the file name with its extension. A null map or a
                    // missing key selects the default folder.
                    var destinationStagingFilePath = Path.Combine(
                        // if specificConfigurationFolderPaths is not null and specific path exists for the file, use it
                        // otherwise use default configuration folder path for the attribute
                        specificConfigurationFolderPaths != null && specificConfigurationFolderPaths.TryGetValue(fileNameWithExt, out specialConfigurationFolderPath) ? specialConfigurationFolderPath : defaultConfigurationFolderPath,
                        fileNameWithExt);

                    handledFiles.Add(destinationStagingFilePath);

                    // For a file that does not exist, .NET returns a fixed placeholder time, so a
                    // missing destination file normally counts as changed.
                    var last_modified_utc = File.GetLastWriteTimeUtc(destinationStagingFilePath);
                    // SpecifyKind only relabels the server time as UTC without converting it, so
                    // the server value is taken to already be UTC.
                    var cfg_modified = DateTime.SpecifyKind(cfgInfo.last_modified, DateTimeKind.Utc);

                    // DateTime inequality compares ticks only. Equal times skip the download, and
                    // any difference, newer or older, fetches the file again.
                    if (cfg_modified != last_modified_utc)
                    {
                        var result = GetConfigFile(cfgInfo.uri, fullPathFileName, database, ref strJson);
                        if (result == 0)
                        {
                            // The downloaded staging copy is stamped with the server's
                            // last-modified time rather than the time of the download.
                            File.SetLastWriteTimeUtc(fullPathFileName, cfg_modified);
                        }
                        else
                        {
                            // After a failed download, the staging file is removed. The loop
                            // continues, and the method's return value is not affected.
                            FileUtil.DeleteFile(fullPathFileName);
                        }
                    }
                }

                var manifest = new WConfigurationManifest();
                // The set removes duplicates, so a folder shared by the default path and a
                // specific mapping is scanned once.
                var manifestFolderPaths = new HashSet<string>();
                manifestFolderPaths.Add(defaultConfigurationFolderPath);
                if (specificConfigurationFolderPaths != null)
                {
                    foreach (var specificFolderPath in specificConfigurationFolderPaths.Values)
                    {
                        manifestFolderPaths.Add(specificFolderPath);
                    }
                }
                foreach (var folderPath in manifestFolderPaths)
                {
                    // Folders that do not exist yet are skipped instead of causing an error.
                    if (Directory.Exists(folderPath))
                    {
                        var files = Directory.GetFiles(folderPath);

                        //here we will delete the non registry config file
                        foreach (var file in files)
                        {
                            // Directory.GetFiles returns full paths, and HashSet<string> uses
                            // case-sensitive ordinal comparison. A local file is kept only if its
                            // path string exactly equals a handled destination, or if its bare
                            // name equals a handled bare name. Every other file gets a Delete
                            // entry.
                            if (!handledFiles.Contains(file) && !handledFiles.Contains(Path.GetFileName(file)))
                            {
                                //if the file does not exist in Registry Global Settings, we delete it after generating the manifest.
                                manifest.AddEntry(WConfigurationManifestEntryTypes.Delete, file);
                            }
                        }
                    }
                }

                // The manifest is written into the staging folder, not into the configuration
                // folders it lists.
                manifest.SaveConfigurationManifest(stagingFilePath);
            }

            Log.TraceExit("", 0);
            // 0 is returned whenever the three guards pass, even if some downloads failed or no
            // file list came back.
            return 0;
        }

        /// <summary>
        /// Creates the config file information from token.
        /// </summary>
        /// <param name="tok">The tok.</param>
        /// <returns></returns>
        private IWConfigFileInfo CreateConfigFileInfoFromToken(JToken tok)
        {
            // A null or empty token produces null, and nothing is logged.
            if (tok == null || tok.HasValues == false)
            {
                return null;
            }

            // A missing property becomes null through the ?. operator. "lastupdated" is parsed
            // with Convert.ToDateTime under the current culture, and its absence gives
            // DateTime.MinValue.
            IWConfigFileInfo cfg = new WConfigFileInfo
            {
                content = tok.SelectToken("content")?.ToString(),
                filename = RemoveDupExtension(tok.SelectToken("filename")?.ToString()),
                type = tok.SelectToken("type")?.ToString(),
                uri = tok.SelectToken("uri")?.ToString(),
                extension = tok.SelectToken("extension")?.ToString(),
                last_modified = tok.SelectToken("lastupdated") != null
                    ? Convert.ToDateTime(tok.SelectToken("lastupdated").ToString())
                    : DateTime.MinValue
            };

            // Each rejection below logs an error and returns null, so callers get either a usable
            // entry or nothing.
            if (String.IsNullOrWhiteSpace(cfg.filename))
            {
                Log.Error("missing filename field in response, ignored");
                return null;
            }
            if (String.IsNullOrWhiteSpace(cfg.extension))
            {
                Log.Error("missing extension field in response, ignored");
                return null;
            }
            // The uri has to be a well-formed absolute URI; a relative path is rejected the same
            // way a missing one is.
            if (!Uri.IsWellFormedUriString(cfg.uri, UriKind.Absolute))
            {
                Log.Error("missing uri field in response, ignored");
                return null;
            }

            // Here a name that still ends with its own extension is trimmed, case-insensitively.
            // For example, filename "settings.xml" with extension "xml" becomes "settings".
            // Path.GetFileNameWithoutExtension also drops any folder part of the name.
            if (cfg.filename.EndsWith("." + cfg.extension, StringComparison.InvariantCultureIgnoreCase))
            {
                cfg.filename = Path.GetFileNameWithoutExtension(cfg.filename);
            }

            var fileNameWithExt = cfg.filename + "." + cfg.extension;
            // This rejects names containing characters that are invalid in file names, path
            // separators included. It also rejects names made only of dots and spaces: for
            // example, filename ".." with extension "." gives "....", which trims to an empty
            // string.
            if (fileNameWithExt.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                || fileNameWithExt.TrimEnd('.', ' ').Length == 0)
            {
                Log.Error("invalid filename or extension field in response, ignored");
                return null;
            }

            return cfg;
        }

        /// <summary>
        /// The file to remove duplicate extension out of it
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        protected string RemoveDupExtension(string fileName)
        {
            // Null, empty or whitespace input is returned as is.
            if (String.IsNullOrWhiteSpace(fileName))
            {
                return fileName;
            }

            // The extension includes its dot and is lower-cased, so ".XML" and ".xml" are treated
            // alike.
            var extension = Path.GetExtension(fileName).ToLowerInvariant();

            if (string.IsNullOrWhiteSpace(extension))
            {
                return fileName;
            }
            
            // Only a name whose stem ends with the same extension continues. For example,
            // "Setup.XML.xml" has the stem "setup.xml" after lower-casing, which ends with ".xml",
            // while "Setup.xml" stops here unchanged.
            if (!Path.GetFileNameWithoutExtension(fileName).ToLowerInvariant().EndsWith(extension))
            {
                return fileName;
            }

            // return right away if it is not related file
            if (Array.IndexOf(new[] { ".xml", ".config", ".ini", ".json", ".oft" }, extension) == -1)
            {
                return fileName;
            }

            // Exactly one trailing extension is removed, keeping the original casing.
            // "Setup.XML.xml" becomes "Setup.XML", and "a.xml.xml.xml" becomes "a.xml.xml".
            return fileName.Substring(0, fileName.Length - extension.Length);
        }

        /// <summary>
        /// Gets all checkout documents.
        /// </summary>
        /// <param name="limit">The limit.</param>
        /// <param name="bTotal">if set to <c>true</c> [b total].</param>
        /// <param name="fileTypes">The file types.</param>
        /// <param name="docs">The docs.</param>
        /// <param name="iTotalCount">The i total count.</param>
        /// <param name="strjson">The strjson.</param>
        /// <returns></returns>
        public int GetAllCheckoutDocuments(long limit, bool bTotal, List<String> fileTypes, out IWObjects docs, out int iTotalCount, ref String strjson)
        {
            Log.TraceEnter(0);
            var dtStart = DateTime.Now;
            // The out values are set before any return, so a caller gets null and 0 even on the
            // no-connection path.
            docs = null;
            iTotalCount = 0;

            if (TokenExists() == false)
            {
                Log.TraceExit("return : -1, reason : no connection", 0);
                return -1;
            }

            if (limit <= 0)
            {
                // A zero or negative limit is replaced by 500.
                limit = 500;
            }

            string operationsQueryString = string.Empty;
            bool firstQS = true;

            // The same string and first-item flag are passed through each helper, so the items are
            // appended in the order limit, total, type.
            AddQueryStringItemLong(ref operationsQueryString, ref firstQS, "limit", limit);
            AddQueryStringItemBool(ref operationsQueryString, ref firstQS, "total", bTotal);
            AddQueryStringItem(ref operationsQueryString, ref firstQS, "type", fileTypes);

            // The URL is built from CustomerRestEndPoint, not GetV2URL, so no database-specific
            // base is involved.
            string url = CustomerRestEndPoint + REST_DOCUMENTS_MY_CHECKOUT + operationsQueryString;

            JObject resultObj = ExecuteHttpGetRequest(url, ref strjson);

            // A null or data-less response converts to a null docs collection.
            docs = Convert2IWObjects(resultObj);
            if (bTotal)
            {
                // When a total is requested, the server's total_count is used, and a null response
                // gives 0. Otherwise the count is the number of objects parsed from this page.
                iTotalCount = resultObj?.Value<int>("total_count") ?? 0;
            }
            else
            {
                iTotalCount = docs?.Count ?? 0;
            }

            Log.TraceExit($"requestUrl : {url}, time : {(DateTime.Now - dtStart).TotalMilliseconds} ms, op-id : {m_strOpId}.", 0);

            // The error state is checked after conversion, so docs and the count may already be
            // filled when -1 is returned.
            if (LastErrorCode != 0 || LastHttpStatusCode != (int)HttpStatusCode.OK)
            {
                return -1;
            }

            return 0;
        }


        /// <summary>
        /// Converts to i w objects.
        /// </summary>
        /// <param name="jObj">The j object.</param>
        /// <returns></returns>
        private IWObjects Convert2IWObjects(JObject jObj)
        {
            Log.TraceEnter();
            IWObjects objs = null;
            JToken arrToks = null;
            if (jObj != null && jObj.HasValues)
            {
                // Only the data field is read. A missing or empty data field leaves arrToks null
                // or empty, and the method returns null rather than an empty collection.
                arrToks = jObj[JSON_FIELD_LABEL_DATA];
            }
            if (arrToks != null && arrToks.HasValues)
            {
                objs = new WObjects();
                // The data field may be either a list or an object wrapping the list under
                // "results"; when "results" is present, it is used.
                JToken arrResToks = arrToks.SelectToken("results");
                if (arrResToks != null)
                {
                    arrToks = arrResToks;
                }

                foreach (JToken tok2 in arrToks.Children())
                {
                    // Each item is dispatched on its "wstype". Documents are built from the item's
                    // JSON text, emails through CreateEmailObjectFromJToken, and every other type
                    // through the generic builder with the token.
                    if (tok2["wstype"].ToString() == "document")
                    {
                        objs.AddItem(WDocProfileManager.CreateDocumentObjectFromJToken(tok2.ToString(), m_strBaseUrl));
                    }
                    else if (tok2["wstype"].ToString() == "email")
                    {
                        objs.AddItem(CreateEmailObjectFromJToken(tok2));
                    }
                    else
                    {
                        objs.AddItem(WDocProfileManager.CreateWObjectFromJToken(tok2, m_strBaseUrl));
                    }
                }
            }

            Log.TraceExit();
            return objs;

        }

        /// <summary>
        ///   Gets the databases.
        /// </summary>
        /// <param name="dbs">The DBS.</param>
        /// <param name="strjson">The strjson.</param>
        /// <returns></returns>
        public int GetDatabases(out ArrayList dbs, out string strjson)
        {
            // The out values are set before the connection check, so a caller always receives a
            // list, which is empty on -1.
            strjson = String.Empty;

            Log.TraceEnter(0);
            DateTime dtStart = DateTime.Now;

            dbs = new ArrayList();

            if (TokenExists() == false)
            {
                Log.TraceExit("return : -1, reason: no connection", 0);
                return -1;
            }


            JObject arrToks = ExecuteHttpGetRequest(CustomerRestEndPoint + REST_LIBRARIES, ref strjson);

            // A null or empty response falls back to a single entry, the preferred database. A
            // response whose data is empty leaves the list empty.
            if (arrToks != null && arrToks.HasValues)
            {
                JToken jt = arrToks[JSON_FIELD_LABEL_DATA];
                if (jt != null && jt.HasValues)
                {
                    foreach (JToken tok in jt.Children())
                    {
                        // Each item is deserialized into WDatabase, and only its ID is collected.
                        WDatabase db = tok.ToObject<WDatabase>();
                        if (db != null)
                        {
                            dbs.Add(db.ID);
                        }
                    }

                } // if (jt != null && jt.HasValues)

            }
            else
            {
                dbs.Add(m_strPreferredDatabase);
            } // if (arrToks != null && arrToks.HasValues)

            Log.TraceExit($"requestUrl : {CustomerRestEndPoint + REST_LIBRARIES}, time : {(DateTime.Now - dtStart).TotalMilliseconds} ms, op-id : {m_strOpId}.", 0);
            // Once a connection exists, the result is 0 regardless of the HTTP outcome.
            return 0;
        }

        /// <summary>
        ///   Gets the databases for client, along with far datbases.
        /// </summary>
        /// <param name="dbs">The DBS.</param>
        /// <param name="farDbs">The far databases.</param>
        /// <param name="strjson">The strjson.</param>
        /// <returns></returns>
        public int GetDatabasesWithRegion(out ArrayList dbs, out ArrayList farDbs, out string strjson)
        {
            // The out lists are created before the connection check, so both are non-null even on
            // -1.
            strjson = String.Empty;

            Log.TraceEnter(0);
            DateTime dtStart = DateTime.Now;

            dbs = new ArrayList();
            farDbs = new ArrayList();

            if (TokenExists() == false)
            {
                Log.TraceExit("return : -1, reason: no connection", 0);
                return -1;
            }

            JObject arrToks = ExecuteHttpGetRequest(CustomerRestEndPoint + REST_LIBRARIES, ref strjson);

            if (arrToks != null && arrToks.HasValues)
            {
                JToken jt = arrToks[JSON_FIELD_LABEL_DATA];
                if (jt != null && jt.HasValues)
                {
                    foreach (JToken tok in jt.Children())
                    {
                        var db = tok.ToObject<WDatabase>();

                        if (db != null)
                        {
                            dbs.Add(db.ID);

                            // An ID goes into farDbs only for a standard database whose raw
                            // "region" value equals "far", ignoring case. A missing region
                            // compares as null and is excluded, and every far ID is also in dbs.
                            if (db.Type == IEnumDBType.DBType_Standard
                                && String.Compare(tok["region"]?.ToString(), "far", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                farDbs.Add(db.ID);
                            }
                        }

                    }

                } // if (jt != null && jt.HasValues)

            }
            else
            {
                // As in GetDatabases, an unusable response yields only the preferred database, and
                // farDbs stays empty.
                dbs.Add(m_strPreferredDatabase);
            } // if (arrToks != null && arrToks.HasValues)

            Log.TraceExit($"requestUrl : {CustomerRestEndPoint + REST_LIBRARIES}, time : {(DateTime.Now - dtStart).TotalMilliseconds} ms, op-id : {m_strOpId}.", 0);
            return 0;
        }

        /// <summary>
        /// Gets the document checkout information.
        /// </summary>
        /// <param name="idObj">The document id.</param>
        /// <param name="checkoutInfo">The checkout info.</param>
        /// <param name="strjson">The strjson.</param>
        /// <returns></returns>
        public int GetDocumentCheckoutInfo(IWObject idObj, out IWCheckoutInfo checkoutInfo, ref string strjson)
        {

            Log.TraceEnter(0);
            DateTime dtStart = DateTime.Now;
            checkoutInfo = null;

            // The id is validated before the connection check, so a missing id returns -1 even
            // without a token.
            if (idObj == null || String.IsNullOrEmpty(idObj.ID))
            {
                Log.TraceExit("return : -1, reason: no id.", 0);
                return -1;
            }


            if (TokenExists() == false)
            {
                Log.TraceExit("return : -1, reason: no connection", 0);
                return -1;
            }

            string baseUrl = GetV2URL(idObj);
            if (string.IsNullOrEmpty(baseUrl))
            {
                return -1;
            }

            JObject arrToks = ExecuteHttpGetRequest(baseUrl + string.Format(REST_DOCUMENT_CHECKOUTINFO, idObj.ID), ref strjson);

            if (arrToks != null && arrToks.HasValues)
            {
                JToken jt = arrToks[JSON_FIELD_LABEL_DATA];
                if (jt != null && jt.HasValues)
                {
                    // The id on the result is overwritten with the caller's id.
                    WCheckoutInfo ret = jt.ToObject<WCheckoutInfo>();
                    ret.id = idObj.ID;
                    checkoutInfo = ret;
                }
            }

            Log.TraceExit($"requestUrl : {baseUrl + string.Format(REST_DOCUMENT_CHECKOUTINFO, idObj.ID)}, time : {(DateTime.Now - dtStart).TotalMilliseconds} ms, op-id : {m_strOpId}.", 0);
            // -1 comes back for any non-OK status, even if checkoutInfo was filled from the body.
            if (m_iLastHttpReturnCode != (int)HttpStatusCode.OK)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Gets the document file.
        /// </summary>
        /// <param name="wDoc">The document ID.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="updateFilePath">if set to <c>true</c> [update file path].</param>
        /// <returns></returns>
        public int GetDocumentFile(IWDocument wDoc, string filePath = "", bool updateFilePath = false, IWDocumentHistoryType enumHistType = IWDocumentHistoryType.DocumentActivity_Export)
        {
            // A null document returns -1 before any tracing starts.
            if (wDoc == null)
            {
                return -1;
            }

            Log.TraceEnter(0);
            var startTime = DateTime.Now;

            WFileTransferNotificationArgs args = new WFileTransferNotificationArgs()
            {
                DocumentProfile = WDocumentProfile.Parse(wDoc),
                ServerName = wDoc.Server?.Display_name
            };

            // Mail documents always go to their MailFilePath, ignoring filePath. Other documents
            // use filePath when it is non-empty, or otherwise keep whatever FilePath the args
            // start with.
            if (wDoc is WMailDocument IWMailDoc)
            {
                args.FilePath = IWMailDoc.MailFilePath;
            }
            else if (!String.IsNullOrEmpty(filePath))
            {
                args.FilePath = filePath;
            }

            // The destination is read from args after this notification, so any change a handler
            // makes to args.FilePath decides where the copy goes.
            WPlugInHost.ThisHost?.OnNotify(WPlugInHost.SupportedNotifications.PreWeldaVoFileGet, args);
            // Downloading straight into a folder ending in "work\recent" only logs a warning; the
            // download still runs.
            if (Path.GetDirectoryName(args.FilePath).EndsWith("work\\recent", StringComparison.OrdinalIgnoreCase))
            {
                Log.Warn($"!!! download document to the root of work recent, doc id: {wDoc.ID}, workspace id: {wDoc.workspace_id}, workspace name: {wDoc.workspace_name}");
            }

            // The download goes to a temp file first, so the target is written only after the
            // checks pass.
            string tempFilePath = FileUtil.GetTempFileName();
            int rv = GetDocumentFile(wDoc, tempFilePath, enumHistType);
            // Success needs a zero result, no error code, and an HTTP status that is either OK or
            // 0.
            if (rv == 0 && LastErrorCode == 0 && (LastHttpStatusCode == 0 || LastHttpStatusCode == (int)HttpStatusCode.OK))
            {
                if (FileUtil.FileExists(tempFilePath) == 1)
                {
                    long fileSizeAtRstTemp = FileUtil.FileSize(tempFilePath);
                    // The size check runs only when both sizes are positive. A profile size of
                    // 1000 against 998 bytes downloaded deletes the temp file and returns -1,
                    // while a profile size of 0 skips the check.
                    if (fileSizeAtRstTemp != wDoc.Size && fileSizeAtRstTemp > 0 && wDoc.Size > 0)
                    {
                        Log.Error($"{wDoc.ID}'s actual size at {tempFilePath} is {fileSizeAtRstTemp} byte, it does not match the size ({wDoc.Size}) in its profile!");
                        FileUtil.DeleteFile(tempFilePath);
                        return -1;
                    }

                    // The copy overwrites an existing target file.
                    FileUtil.FileCopy(tempFilePath, args.FilePath, true);

                    if (updateFilePath)
                    {
                        // The stored path is the filePath argument as passed, not args.FilePath.
                        wDoc.FilePath = filePath;
                    }

                    // The post notification takes the server from WServerMgr and the path from
                    // wDoc.FilePath, which reflects the new location only when updateFilePath is
                    // set.
                    WFileTransferNotificationArgs args1 = new WFileTransferNotificationArgs()
                    {
                        DocumentProfile = WDocumentProfile.Parse(wDoc),
                        ServerName = WServerMgr.Instance.GetServer(wDoc)?.Display_name,
                        FilePath = wDoc.FilePath
                    };
                    WPlugInHost.ThisHost?.OnNotify(WPlugInHost.SupportedNotifications.PostWeldaVoFileGet, args1);
                }
            }
            // The temp file is removed on every path that reaches here. rv is the raw download
            // result, so 0 can be returned even when the status or existence check skipped the
            // copy.
            FileUtil.DeleteFile(tempFilePath);
            Log.TraceExit();
            return rv;
        }

        /// <summary>
        /// Gets the document file.
        /// </summary>
        /// <param name="wDoc">The document ID.</param>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public int GetDocumentFile(IWObject wDoc, string path, IWDocumentHistoryType hisoryType = IWDocumentHistoryType.DocumentActivity_Export)
        {
            Log.TraceEnter(0);
            DateTime dtStart = DateTime.Now;

            // Return document contents
            if (TokenExists() == false || string.IsNullOrWhiteSpace(path))
            {
                // As in GetConfigFile, the token check is repeated only to pick the logged reason.
                if (TokenExists() == false)
                {
                    Log.TraceExit($"return : -1, reason : no connection, detail : can't get document {wDoc.ID}.", 0);
                }
                else
                {
                    Log.TraceExit($"return : -1, reason : path for {wDoc.ID} is either null or empty.", 0);
                }

                return -1;
            }

            string baseUrl = GetV2URL(wDoc);
            if (string.IsNullOrEmpty(baseUrl))
            {
                return -1;
            }

            // The parent folder is created and any attributes on an existing file are cleared, so
            // the stream can write to path.
            String strDir = Directory.GetParent(path).FullName;
            if (!Directory.Exists(strDir))
            {
                Directory.CreateDirectory(strDir);
            }
            if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
            }
            // "activity=export" is appended only for the Export history type. Every other type
            // sends the download request with no activity parameter.
            string suffix = hisoryType == IWDocumentHistoryType.DocumentActivity_Export ? "?activity=export" : "";
            HttpWebRequest webreq = createHttpWebRequest(baseUrl + string.Format(REST_DOCUMENT_DOWNLOAD, wDoc.ID) + suffix) ;
            webreq.Method = WebRequestMethods.Http.Get;

            bool success = ExecuteHttpGetStreamRequest(webreq, path);

            int rv = success ? 0 : -1;
            // The logged URL leaves out the activity suffix.
            Log.TraceExit($"requestUrl : {baseUrl + string.Format(REST_DOCUMENT_DOWNLOAD, wDoc.ID)}, time : {(DateTime.Now - dtStart).TotalMilliseconds} ms, op-id : {m_strOpId}.", 0);
            return rv;
        }


        /// <summary>
        /// Gets the document operations.
        /// </summary>
        /// <param name="wDoc">The w document.</param>
        /// <param name="strjson">The strjson.</param>
        /// <returns></returns>
        public int GetDocumentOperations(ref IWDocument wDoc, out string strjson)
        {
            strjson = string.Empty;
            // Input is checked before tracing begins, so these early returns produce no trace.
            if (wDoc == null || String.IsNullOrEmpty(wDoc.ID))
            {
                return -1;
            }

            Log.TraceEnter(0);
            DateTime dtStart = DateTime.Now;


            if (TokenExists() == false)
            {
                Log.TraceExit("return : -1, reason: no connection", 0);
                return -1;
            }

            // rv stays -1 unless the response carries a non-empty data object.
            int rv = -1;

            string baseUrl = GetV2URL(wDoc);
            if (string.IsNullOrEmpty(baseUrl))
            {
                return rv;
            }

            JObject arrToks = ExecuteHttpGetRequest(baseUrl + string.Format(REST_DOCUMENT_OPERATIONS, wDoc.ID), ref strjson);

            if (arrToks != null && arrToks.HasValues)
            {
                JToken jt = arrToks[JSON_FIELD_LABEL_DATA];
                if (jt != null && jt.HasValues)
                {
                    rv = 0;
                    IWOptionKeys keys = new WOptionKeys();
                    // Each property of the data object becomes one option. Its name is lower-cased
                    // and its value is stored as text, so "Delete" is stored under "delete".
                    foreach (JProperty tok in jt)
                    {

                        if (tok != null)
                        {
                            keys.Add(tok.Name.ToLowerInvariant(), tok.Value.ToString());
                        }
                    }
                    // Operations are replaced as a whole only when data has values; otherwise the
                    // existing Operations are left untouched.
                    wDoc.Operations = keys;
                }

            }

            Log.TraceExit($"requestUrl : {baseUrl + string.Format(REST_DOCUMENT_OPERATIONS, wDoc.ID)}, time : {(DateTime.Now - dtStart).TotalMilliseconds} ms, op-id : {m_strOpId}.", 0);
            return rv;
        }

        /// <summary>
        /// Gets the document path.
        /// </summary>
        /// <param name="docIdObj">The document.</param>
        /// <param name="rootWorkspace">The root workspace.</param>
        /// <param name="parentFld">The parent folder.</param>
        /// <param name="path">The path.</param>
        /// <param name="strjson">The strjson.</param>
        /// <returns></returns>
        public int GetDocumentPath(IWObject docIdObj, out IWWorkspace rootWorkspace, out IWFolder parentFld, out string path, ref string strjson)
        {
            Log.TraceEnter(0);
            DateTime dtStart = DateTime.Now;
            // All three out values start as null and stay null when the response is empty.
            rootWorkspace = null;
            parentFld = null;
            path = null;

            if (TokenExists() == false)
            {
                Log.TraceExit($"return : -1, reason : no connection", 0);
                return -1;
            }

            // Unlike the other methods, an empty baseUrl is not checked here before the request.
            var baseUrl = GetV2URL(docIdObj);
            WFolder lastFolder = null;

            JObject arrToks = ExecuteHttpGetRequest(baseUrl + string.Format(REST_DOCUMENT_GETPATH, docIdObj.ID), ref strjson);

            if (arrToks != null && arrToks.HasValues)
            {
                JToken jt = arrToks[JSON_FIELD_LABEL_DATA];
                var retpath = "";
                // data is expected to be an array of arrays, where each inner array lists the path
                // elements from the top down.
                if (jt != null && jt.HasValues && jt.Type == JTokenType.Array)
                {
                    foreach (var child in jt.Children())
                    {
                        if (child != null && child.HasValues && child.Type == JTokenType.Array)
                        {
                            foreach (JToken tok in child.Children())
                            {
                                // The first element that is not an object ends the current inner
                                // array.
                                if (tok.Type != JTokenType.Object)
                                {
                                    break;
                                }

                                if (tok["wstype"] != null)
                                {
                                    if (tok["wstype"].ToString() == "workspace")
                                    {
                                        rootWorkspace = WDocProfileManager.CreateWorkspaceObjectFromJToken(tok?.ToString(), this.ServerUrl);
                                    }
                                    else if (tok["wstype"].ToString() == "folder" || tok["wstype"].ToString() == "folder_shortcut")
                                    {
                                        // parentFld is overwritten by every folder, so at the end
                                        // it holds the last folder seen.
                                        parentFld = CreateFolderObjectFromJToken(tok);
                                        if (rootWorkspace != null)
                                        {
                                            // lastFolder is assigned only once. The first folder
                                            // after the workspace goes under the workspace, and
                                            // every later folder goes under that first folder. For
                                            // workspace W and folders A, B, C this gives W→A and
                                            // A→B, C.
                                            if (lastFolder == null)
                                            {
                                                if (rootWorkspace.SubFolders == null)
                                                {
                                                    (rootWorkspace as WWorkspace).SubFolders = new WObjects();
                                                }
                                                rootWorkspace.SubFolders.AddItem(parentFld);
                                                lastFolder = parentFld as WFolder;
                                            }
                                            else
                                            {
                                                if (lastFolder.SubFolders == null)
                                                {
                                                    lastFolder.SubFolders = new WObjects();
                                                }
                                                lastFolder.SubFolders.AddItem(parentFld);
                                            }


                                        }
                                    }
                                }
                                // Every object element appends a backslash and its name, whatever
                                // its type. Workspace W and folders A, B give "\W\A\B", and a
                                // missing name adds an empty segment.
                                retpath = $"{retpath}\\{tok["name"]?.ToString()}";
                            } // foreach
                        } // if
                    } // foreach
                }

                // When data is not an array, the path is empty; when the response itself is empty,
                // the path stays null.
                path = retpath;
            }

            Log.TraceExit($"requestUrl : {baseUrl + string.Format(REST_DOCUMENT_GETPATH, docIdObj.ID)}, path, : {(string.IsNullOrEmpty(path) ? "" : path)}, parentID : {(parentFld != null ? parentFld.ID : "")}, time : {(DateTime.Now - dtStart).TotalMilliseconds} ms, op-id : {m_strOpId}.", 0);
            // 0 is returned whenever a token exists, even if nothing was found.
            return 0;
        }


        /// <summary>
        /// Gets the default email folder from workspace.
        /// </summary>
        /// <param name="ws">The ws.</param>
        /// <param name="fld">The fld.</param>
        /// <param name="strjson">The strjson.</param>
        /// <returns></returns>
        public int GetDefaultEmailFolderFromWorkspace(IWObject ws, out IWFolder fld, ref string strjson)
        {
            Log.TraceEnter(0);
            DateTime dtStart = DateTime.Now;
            fld = null;

            if (TokenExists() == false)
            {
                Log.TraceExit($"return : -1, reason : no connection", 0);
                return -1;
            }

            var baseUrl = GetV2URL(ws);
            if (string.IsNullOrEmpty(baseUrl))
            {
                return -1;
            }
            JObject arrToks = ExecuteHttpGetRequest(baseUrl + string.Format(REST_GET_DEFAULT_EMAIL_FOLDER, ws.ID), ref strjson);

            if (arrToks != null && arrToks.HasValues)
            {

                JToken jt = arrToks[JSON_FIELD_LABEL_DATA];
                // The data token is handed straight to the folder builder. fld may come back null
                // while the method still returns 0.
                fld = CreateFolderObjectFromJToken(jt);
            }

            Log.TraceExit($"requestUrl : {baseUrl + string.Format(REST_GET_DEFAULT_EMAIL_FOLDER, ws.ID)}, time : {(DateTime.Now - dtStart).TotalMilliseconds} ms, op-id : {m_strOpId}.", 0);
            return 0;
        }

        /// <summary>
        /// Checkout Document from Server
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="libraryId"></param>
        /// <param name="documentId"></param>
        /// <param name="jsonPost"></param>
        /// <param name="path"></param>
        public void CheckoutDocument(string customerId, string libraryId, string documentId, string jsonPost, string path)
        {
            // Only a WebException carrying a 401 response triggers one Relogin and a single second
            // attempt. Exceptions from that attempt and any other exceptions reach the caller.
            try
            {
                InternalCheckoutDocument(customerId, libraryId, documentId, jsonPost, path);
            }
            catch (WebException ex) when (((HttpWebResponse)ex.Response)?.StatusCode == HttpStatusCode.Unauthorized)
            {
                Relogin();
                InternalCheckoutDocument(customerId, libraryId, documentId, jsonPost, path);
            }
        }
        /// <summary>
        /// Throws rather than returning codes. Validation, request and file writing all run inside
        /// one try, so the finally always logs the exit.
        /// </summary>
        private void InternalCheckoutDocument(string customerId, string libraryId, string documentId, string jsonPost, string path)
        {

            Log.TraceEnter(0);
            String url = String.Empty;
            try
            {
                // Only null is rejected; empty strings pass through into the URL and file path.
                if (customerId is null)
                {
                    throw new System.ArgumentNullException(nameof(customerId));
                }

                if (libraryId is null)
                {
                    throw new System.ArgumentNullException(nameof(libraryId));
                }

                if (documentId is null)
                {
                    throw new System.ArgumentNullException(nameof(documentId));
                }

                if (jsonPost is null)
                {
                    throw new System.ArgumentNullException(nameof(jsonPost));
                }

                if (path is null)
                {
                    throw new System.ArgumentNullException(nameof(path));
                }

                if (m_strToken == null)
                {
                    throw new ArgumentNullException(nameof(m_strToken));
                }

                if (m_strBaseUrl == null)
                {
                    throw new ArgumentNullException(nameof(m_strBaseUrl));
                }

                // Stored error information is cleared before the request is built.
                ClearErrorInfo();

                // The URL is built from m_strBaseUrl and the three ids directly, not through
                // GetV2URL.
                url = m_strBaseUrl + string.Format(REST_DOCUMENT_CHECKOUT, customerId, libraryId, documentId);
                HttpWebRequest webreq = (HttpWebRequest)WebRequest.Create(url);
                // The session token is sent as a cookie, and the operation id as an OP-ID header.
                AddCookie(webreq, new Cookie(REST_X_AUTH_TOKEN, m_strToken.ToString()));
                webreq.ContentType = CONTENT_TYPE_APPLICATION_JSON;
                webreq.Method = WebRequestMethods.Http.Post;
                webreq.Proxy = imWebRequest.GetSystemWebProxy();
                webreq.UserAgent = imWebRequest.GetUserAgentInfo();
                webreq.Headers.Add("OP-ID: " + m_strOpId);

                UTF8Encoding encoding = new UTF8Encoding();
                // UTF8Encoding.GetBytes writes no byte-order mark. ContentLength counts bytes, not
                // characters, and has to be set before the request stream is opened.
                byte[] postBytes = encoding.GetBytes(jsonPost);
                webreq.ContentLength = postBytes.Length;

                using (var reqStream = webreq.GetRequestStream())
                {
                    reqStream.Write(postBytes, 0, postBytes.Length);
                }

                // GetResponse throws WebException for error statuses, which is how a 401 reaches
                // the retry in CheckoutDocument.
                using (var response = (HttpWebResponse)webreq.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        // The target file is opened only after a successful response, so a failed
                        // request leaves an existing file untouched. FileMode.Create truncates an
                        // existing file, and FileShare.None locks it while writing.
                        using (FileStream targetStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            byte[] buffer = new byte[BUFFER_SIZE];
                            int bytesRead;
                            // The body is copied in BUFFER_SIZE chunks until Read returns 0.
                            while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) != 0)
                            {
                                targetStream.Write(buffer, 0, bytesRead);
                            }
                        }
                    }
                }
            }
            finally
            {
                // This runs on success and on exceptions alike; url is still empty if validation
                // threw before it was built.
                Log.TraceExit("url : " + url + ", op-id : " + m_strOpId, 0);
            }
        }

    }






}
